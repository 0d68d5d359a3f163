/*
 * Fetches the contact list for a session. The login token is the only form field in a POST to the
 * contacts-get address for the chosen environment, and the reply body is parsed as JSON into a
 * ContactGetResponse.
 */
using System.Collections.Specialized;
using static TalroVel.PublicCommonConst;
using TalroVel.Communication;
using TalroVel.Api.Dto.ResponseObjects;
using TalmeNix.Api.Dto.ResponseObjects;
using TalroVel;

namespace TalroVel.Connector
{
    public class ApiContactsGet
    {
        /// <summary>
        /// Lists the contacts for the session given by the login token.
        /// </summary>
        public static ContactGetResponse Invoke(string logintoken, bool logReqResp = false, DorvelixEnvironment env = DorvelixEnvironment.Production)
        {
            var url = GetUrl(DorvelixApiMethod.ApiContactsGet, env);

            var nvc = new NameValueCollection()
                {
                    {"logintoken", logintoken }
                };
            var result = Http.Post(
                url: url,
                nvc: nvc,
                logReqResp: logReqResp);

            // The body is parsed without any status check.
            return PublicCommonUtil.DeserializeJson<ContactGetResponse>(result);
        }
    }
}
