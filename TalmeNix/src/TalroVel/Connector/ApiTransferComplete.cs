/*
 * Posts a transfer's id and key as form fields to the transfer-complete address for the chosen
 * environment and parses the reply body as JSON into a CompleteResponse. No login token is sent.
 */
using System.Collections.Specialized;
using static TalroVel.PublicCommonConst;
using TalroVel.Communication;
using TalroVel.Api.Dto.ResponseObjects;
using TalmeNix.Api.Dto.ResponseObjects;
using TalroVel;

namespace TalroVel.Connector
{
    public class ApiTransferComplete
    {
        /// <summary>
        /// Same fields as cancel, but sent to the complete endpoint.
        /// </summary>
        public static CompleteResponse Invoke(string transferId, string transferKey, bool logReqResp = false, DorvelixEnvironment env = DorvelixEnvironment.Production)
        {
            var url = GetUrl(DorvelixApiMethod.ApiTransferComplete, env);

            var nvc = new NameValueCollection() { { "transferid", transferId }, { "transferkey", transferKey } };
            var result = Http.Post(
                url: url,
                nvc: nvc,
                logReqResp: logReqResp);

            // The parsed result is returned as it is, with no check that the transfer completed.
            return PublicCommonUtil.DeserializeJson<CompleteResponse>(result);
        }
    }
}
