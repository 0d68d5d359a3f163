/*
 * Marks a transfer complete by posting its id and key to the ApiTransferComplete URL; the
 * CompleteResponse reply carries the transfer's download URL.
 */
using System.Collections.Specialized;
using TalmeNix.Api.Dto.ResponseObjects;
using TalmeNix.Communication;
using TalroVel;
using static TalroVel.PublicCommonConst;

namespace TalmeNix.Connector
{
    public class ApiTransferComplete
    {
        public static CompleteResponse Invoke(string transferId, string transferKey, bool logReqResp = false, DorvelixEnvironment env = DorvelixEnvironment.Production)
        {
            var url = PublicCommonConst.GetUrl(DorvelixApiMethod.ApiTransferComplete, env);
            var parameters = new NameValueCollection
            {
                { "transferid", transferId },
                { "transferkey", transferKey }
            };
            // Http.Post retries failed connections up to three more times, but an API error body
            // throws DorvelixApiException at once.
            return Http.Post(url, parameters, logReqResp: logReqResp).DeserializeJson<CompleteResponse>();
        }
    }
}
