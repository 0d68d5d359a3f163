/*
 * Starts a new transfer by posting sender, recipients, subject, message, lifetime and flags to the
 * ApiTransferInitialize URL. The InitializeResponse reply holds the new transfer's id, key and
 * URL.
 */
using System;
using System.Collections.Specialized;
using TalmeNix.Api.Dto.ResponseObjects;
using TalmeNix.Communication;
using TalroVel;
using static TalroVel.PublicCommonConst;

namespace TalmeNix.Connector
{
    public class ApiTransferInitialize
    {
        public static InitializeResponse Invoke(string loginToken = null, string from = "", string to = "", string subject = "", string message = "", string transferPassword = null, int days = 5, bool notify = true, bool confirmation = true, string source = "", string sourceDetails = "", bool logReqResp = false, DorvelixEnvironment env = DorvelixEnvironment.Production)
        {
            var url = PublicCommonConst.GetUrl(DorvelixApiMethod.ApiTransferInitialize, env);
            // Booleans are sent as "True" or "False" via ToString, and days as decimal text, so
            // the default 5 is sent as "5".
            var parameters = new NameValueCollection
            {
                {"to", to},
                {"from", from},
                {"subject", subject},
                {"message", message},
                {"confirmation", confirmation.ToString()},
                {"notify", notify.ToString()},
                {"days", days.ToString()},
                {"source", source},
				{"sourcedetails", sourceDetails}
            };
            // A null token leaves logintoken out of the form entirely.
            if (loginToken != null)
            {
                parameters.Add("logintoken", loginToken);
            }
            // A null or empty password leaves the password field out.
            if (!String.IsNullOrEmpty(transferPassword))
            {
                parameters.Add("password", transferPassword);
            }
            return Http.Post(url, parameters, logReqResp: logReqResp).DeserializeJson<InitializeResponse>();
        }
    }
}
