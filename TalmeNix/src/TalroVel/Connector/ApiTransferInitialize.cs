using TalroVel.Api.Dto.ResponseObjects;
using TalmeNix.Api.Dto.ResponseObjects;
using TalroVel.Communication;
using System.Collections.Specialized;

namespace TalroVel.Connector
{
    /// <summary>
    /// Starts a new transfer and returns the IDs the server generated for it.
    /// </summary>
    public class ApiTransferInitialize
    {
        /// <summary>
        /// Marks the beginning of a transfer.
        /// </summary>
        /// <param name="loginToken">An authenticated user's logintoken.</param>
        /// <param name="from">The senders email address.</param>
        /// <param name="to">The recipients email address.</param>
        /// <param name="subject">The subject of the transfer.</param>
        /// <param name="message">The message of the transfer.</param>
        /// <param name="transferPassword">Transfers can have a download password. </param>
        /// <param name="days">
        /// Number of days before the transfer expires. Maximum number available for guests is defined by ServerSetting variable: guestTransferMaxLifetime
        /// </param>
        /// <param name="notify">Whether or not to send a notification on completion.</param>
        /// <param name="confirmation">Whether or not to send a confirmation.</param>
        /// <param name="source">This identifies the source.</param>
        /// <param name="sourceDetails">This identifies the name of the plugin or client etc.</param>
        /// <param name="env">Environment</param>
        /// <returns>
        /// An Initialize.Response object that indicates the server generated transfer Id and Track ID, and contains additional information
        /// like the file IDs for the file upload process.
        /// </returns>
        public static InitializeResponse Invoke(string loginToken = null
                                                , string from = ""
                                                , string to = ""
                                                , string subject = ""
                                                , string message = ""
                                                , string transferPassword = null
                                                , int days = 5
                                                , bool notify = true
                                                , bool confirmation = true
                                                , string source = ""
                                                , string sourceDetails = ""
                                                , bool logReqResp = false
                                                , PublicCommonConst.DorvelixEnvironment env = PublicCommonConst.DorvelixEnvironment.Production)
        {
            var url = PublicCommonConst.GetUrl(PublicCommonConst.DorvelixApiMethod.ApiTransferInitialize, env);

            // These fields are always posted, with empty strings for unset text and a default
            // lifetime of 5 days; booleans go as "True" or "False".
            var keyValues = new NameValueCollection
                            {
                                { "to", to },
                                { "from", from },
                                { "subject", subject },
                                { "message", message },
                                { "confirmation", confirmation.ToString() },
                                { "notify", notify.ToString() },
                                { "days", days.ToString() },
                                { "source", source },
                                { "sourcedetails", sourceDetails },
                            };

            // The token is left out only when null, so an empty token is still posted; leaving it
            // out sends the request without a login token.
            if (loginToken != null) 
                keyValues.Add("logintoken", loginToken);
            
            // An empty password is treated as no password and never sent, unlike the token check
            // above.
            if (!string.IsNullOrEmpty(transferPassword)) 
                keyValues.Add("password", transferPassword);

            // No timeout is passed here, so the HTTP helper's default applies.
            var res = Http.Post( url, keyValues, logReqResp: logReqResp );
            
            // The reply is decoded as JSON into the initialize response type.
            return PublicCommonUtil.DeserializeJson<InitializeResponse>( res );
        }
    }
}
