/*
 * Fetches the contacts of the user who owns a login token by posting the token to the
 * ApiContactsGet URL and reading the reply as a ContactGetResponse.
 */
using System.Collections.Specialized;
using TalmeNix.Api.Dto.ResponseObjects;
using TalmeNix.Communication;
using TalroVel;
using static TalroVel.PublicCommonConst;

namespace TalmeNix.Connector
{
    public class ApiContactsGet
    {
        public static ContactGetResponse Invoke(string logintoken, bool logReqResp = false, DorvelixEnvironment env = DorvelixEnvironment.Production)
        {
            var url = PublicCommonConst.GetUrl(DorvelixApiMethod.ApiContactsGet, env);
            var parameters = new NameValueCollection {{"logintoken", logintoken}};
            // Request and reply are logged only when the caller asks.
            return Http.Post(url, parameters, logReqResp: logReqResp).DeserializeJson<ContactGetResponse>();
        }
    }
}
