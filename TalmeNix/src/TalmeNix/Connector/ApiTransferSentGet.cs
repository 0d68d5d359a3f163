/*
 * Lists transfers sent by the token's user, optionally for all users and including expired ones,
 * by posting to the ApiTransferSentGet URL and reading a TransferSentGetResponse.
 */
using System.Collections.Specialized;
using TalmeNix.Api.Dto.ResponseObjects;
using TalmeNix.Communication;
using TalroVel;
using static TalroVel.PublicCommonConst;

namespace TalmeNix.Connector
{
    public class ApiTransferSentGet
    {
        public static TransferSentGetResponse Invoke(string logintoken, bool getForAllUsers = false, bool getExpired = false, bool logReqResp = false, DorvelixEnvironment env = DorvelixEnvironment.Production)
        {
            var url = PublicCommonConst.GetUrl(DorvelixApiMethod.ApiTransferSentGet, env);
            // Both flags are always sent as "True" or "False", even when left at their false
            // defaults.
            var parameters = new NameValueCollection { { "logintoken", logintoken }, { "getforallusers", getForAllUsers.ToString() }, { "getexpired", getExpired.ToString() } };
            return Http.Post(url, parameters, logReqResp: logReqResp).DeserializeJson<TransferSentGetResponse>();
        }
    }
}
