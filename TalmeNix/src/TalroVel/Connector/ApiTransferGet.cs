using TalroVel.Api.Dto.ResponseObjects;
using TalmeNix.Api.Dto.ResponseObjects;
using TalroVel.Communication;
using System.Collections.Specialized;

namespace TalroVel.Connector
{
    /// <summary>
    /// Thin wrapper over the transfer-get endpoint; every argument is optional, so the caller picks
    /// which identifiers the server should match on.
    /// </summary>
    public class ApiTransferGet
    {
        /// <summary>
        /// An object that contains a lot of details about the transfer, including details on the files.
        /// </summary>
        /// <param name="transferId">The ID of a transfer the user is allowed access to.</param>
        /// <param name="trackId">The trackId assigned when the transfer was created.</param>
        /// <param name="loginToken">An authenticated user's logintoken.</param>
        /// <param name="password">
        /// Transfers can have a download password. This is to download or view the transfer, as well as access its details.
        /// </param>
        /// <param name="withDetails">A boolean flag if the transfer details should be gathered</param>
        /// <param name="referer">
        /// Provides referer to the request.
        /// </param>
        /// <param name="env">Environment</param>
        /// <param name="timeout">The maximum amount of time the request may take before timing out.</param>
        /// <returns>
        /// An object that contains a lot of details about the transfer, including details on the files.
        /// </returns>
        public static TransferGetResponse Invoke(string transferId = null
                                                   , string trackId = null
                                                   , string password = null
                                                   , string loginToken = null
                                                   , bool logReqResp = false
                                                   , PublicCommonConst.DorvelixEnvironment env = PublicCommonConst.DorvelixEnvironment.Production
                                                   , int? timeout = null
                                                   , bool? withDetails = null
                                                   , string referer = null
        )
        {
            var additionalParams = new NameValueCollection();
            // Null or empty identifiers are left out of the form entirely rather than sent as
            // blank fields.
            if (!string.IsNullOrEmpty(transferId) )
            {
                additionalParams["transferid"] = transferId;
            }
            if (!string.IsNullOrEmpty(trackId) )
            {
                additionalParams["trackid"] = trackId;
            }
            if (!string.IsNullOrEmpty(loginToken) )
            {
                additionalParams["logintoken"] = loginToken;
            }
            if (!string.IsNullOrEmpty(password) )
            {
                additionalParams["password"] = password;
            }
            // Only sent when the caller chose a value, so the server's own default applies
            // otherwise; the text is the .NET rendering "True" or "False".
            if (withDetails.HasValue)
            {
                additionalParams["withDetails"] = withDetails.Value.ToString();
            }
            if (!string.IsNullOrEmpty(referer) )
            {
                additionalParams["referer"] = referer;
            }
            // The environment selects which server address receives the request.
            var url = PublicCommonConst.GetUrl(PublicCommonConst.DorvelixApiMethod.ApiTransferGet, env);
            // An unset timeout falls back to 30000, which is 30 seconds if the value is read as
            // milliseconds.
            var res = Http.Post(url, additionalParams, timeout: timeout.GetValueOrDefault(30000), logReqResp: logReqResp);
            // The reply body is decoded as JSON into the response type without any status check
            // here.
            return PublicCommonUtil.DeserializeJson<TransferGetResponse>(res);
        }
    }
}
