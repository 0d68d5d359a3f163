/*
 * Asks the Dorvelix API for a transfer's recipients: GetUrl gives the address, the login token and
 * transfer id go as form fields through Http.Post, and the JSON reply is read into a
 * TransferRecipientsGetResponse.
 */
using System.Collections.Specialized;
using static TalroVel.PublicCommonConst;
using TalroVel.Communication;
using TalroVel.Api.Dto.ResponseObjects;

namespace TalroVel.Connector
{
    public class ApiTransferRecipientsGet
    {
        /// <summary>
        /// Lists the recipients of a transfer with each one's download link.
        /// </summary>
        public static TransferRecipientsGetResponse Invoke(string logintoken, string transferid, bool logReqResp = false, DorvelixEnvironment env = DorvelixEnvironment.Production)
        {
            var url = GetUrl(DorvelixApiMethod.ApiTransferRecipientsGet, env);

            var nvc = new NameValueCollection()
                {
                    {"logintoken", logintoken},
                    {"transferid", transferid}
                };
            var result = Http.Post(
                url: url,
                nvc: nvc,
                logReqResp: logReqResp);

            return PublicCommonUtil.DeserializeJson<TransferRecipientsGetResponse>(result);
        }
    }
}
