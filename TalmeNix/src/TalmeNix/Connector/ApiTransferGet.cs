/*
 * Fetches one transfer by posting its id to the ApiTransferGet URL and reading the reply as a
 * TransferGetResponse.
 */
using System.Collections.Specialized;
using TalmeNix.Api.Dto.ResponseObjects;
using TalmeNix.Communication;
using TalroVel;
using static TalroVel.PublicCommonConst;

namespace TalmeNix.Connector
{
    public class ApiTransferGet
    {
        public static TransferGetResponse Invoke(string transferId, bool logReqResp = false, DorvelixEnvironment env = DorvelixEnvironment.Production)
        {
            var url = PublicCommonConst.GetUrl(DorvelixApiMethod.ApiTransferGet, env);
			// Only the transfer id is sent, with no login token or key.
			var parameters = new NameValueCollection {{ "transferid", transferId }};
            return Http.Post(url, parameters, logReqResp: logReqResp).DeserializeJson<TransferGetResponse>();
        }

    }
}
