/*
 * Lists transfers received by the token's user, optionally for all users and only from a given
 * time on, by posting to the ApiTransferReceivedGet URL and reading a TransferReceivedGetResponse.
 */
using System;
using System.Collections.Specialized;
using TalmeNix.Api.Dto.ResponseObjects;
using TalmeNix.Communication;
using TalroVel;
using static TalroVel.PublicCommonConst;

namespace TalmeNix.Connector
{
    public class ApiTransferReceivedGet
    {
        public static TransferReceivedGetResponse Invoke(string logintoken, bool getForAllUsers = false, DateTime? from = null, bool logReqResp = false, DorvelixEnvironment env = DorvelixEnvironment.Production)
        {
            var url = PublicCommonConst.GetUrl(DorvelixApiMethod.ApiTransferReceivedGet, env);
            var parameters = new NameValueCollection
            {
                { "logintoken", logintoken },
                { "getforallusers", getForAllUsers.ToString() }
            };
            if (from.HasValue)
            {
                // Sent as milliseconds since the Unix epoch; a time one day after it becomes
                // 86400000. An Unspecified-kind value is treated as local by ToUniversalTime.
                parameters["from"] = (from.Value.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalMilliseconds.ToString();
            }
            return Http.Post(url, parameters, logReqResp: logReqResp).DeserializeJson<TransferReceivedGetResponse>();
        }
    }
}
