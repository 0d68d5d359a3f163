/*
 * Cancels a transfer by posting its id and key to the cancel URL of the chosen environment. The
 * reply is read as the plain BaseResponse, so callers get only the generic response fields.
 */
using System.Collections.Specialized;
using static TalroVel.PublicCommonConst;
using TalroVel.Communication;
using TalroVel.Api.Dto.ResponseObjects;
using TalroVel.Api.Dto;
using TalroVel.Api; using BaseResponse = TalroVel.Api.BaseResponse;
using TalroVel;

namespace TalroVel.Connector
{
    public class ApiTransferCancel
    {
        /// <summary>
        /// The alias pins BaseResponse to the TalroVel.Api type, even though several other imported
        /// namespaces are also in scope.
        /// </summary>
        public static BaseResponse Invoke(string transferId, string transferKey, bool logReqResp = false, DorvelixEnvironment env = DorvelixEnvironment.Production) 
        {
            var url = GetUrl(DorvelixApiMethod.ApiTransferCancel, env);

            var nvc = new NameValueCollection() { { "transferid", transferId }, { "transferkey", transferKey } };
            var result = Http.Post(
                url: url,
                nvc: nvc,
                logReqResp: logReqResp);

            return PublicCommonUtil.DeserializeJson<BaseResponse>(result);
        }
    }
}
