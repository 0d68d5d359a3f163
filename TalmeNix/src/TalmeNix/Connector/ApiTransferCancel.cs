/*
 * Cancels a transfer named by its id and key, posting both to the ApiTransferCancel URL and
 * reading the reply as a plain BaseResponse.
 */
using System.Collections.Specialized;
using TalmeNix.Api;
using TalmeNix.Communication;
using TalroVel;
using static TalroVel.PublicCommonConst;

namespace TalmeNix.Connector
{
    public class ApiTransferCancel
    {
        public static BaseResponse Invoke(string transferId, string transferKey, bool logReqResp = false, DorvelixEnvironment env = DorvelixEnvironment.Production)
        {
            // The URL depends on env, which defaults to Production.
            var url = PublicCommonConst.GetUrl(DorvelixApiMethod.ApiTransferCancel, env);
            // Both id and key are sent as given; neither is checked for null here.
            var parameters = new NameValueCollection
            {
                { "transferid", transferId },
                { "transferkey", transferKey }
            };
            // An API error throws DorvelixApiException from inside Http.Post instead of returning
            // an error response.
            return Http.Post(url, parameters, logReqResp: logReqResp).DeserializeJson<BaseResponse>();
        }
    }
}
