using TalroVel.Communication;
using System.Collections.Specialized;

namespace TalroVel.Connector
{
    /// <summary>
    /// Edits an existing transfer; the call returns nothing, so any reply body is discarded.
    /// </summary>
    public class ApiTransferUpdate
    {
        /// <summary>
        /// Edits the details of an existing transfer.
        /// Accessible from the web interface by clicking on icons in Transfer view and View transfer dialog.
        /// </summary>
        /// <param name="loginToken">An authenticated user's logintoken.</param>
        /// <param name="transferId">The ID of a transfer the user is allowed access to.</param>
        /// <param name="subject">The new subject.</param>
        /// <param name="message">The new message.</param>
        /// <param name="days">The number of days a transfer should stay valid.</param>
        /// <param name="notify">Indicates whether Dorvelix should notify the recipient of changes.</param>
        /// <param name="compressedFileStatus">Delete temp ZIP file.</param>
        /// <param name="torrentStatus">Delete torrent file.</param>
        /// <param name="env">Environment</param>
        public static void Invoke(string loginToken
                                  , string transferId
                                  , string subject = null
                                  , string message = null
                                  , int? days = null
                                  , bool? notify = true
                                  , long? compressedFileStatus = null
                                  , long? torrentStatus = null
                                  , bool logReqResp = false
                                  , PublicCommonConst.DorvelixEnvironment env = PublicCommonConst.DorvelixEnvironment.Production)
        {
            var url = PublicCommonConst.GetUrl(PublicCommonConst.DorvelixApiMethod.ApiTransferUpdate, env);
            var additionalParams = new NameValueCollection();

            // The token and transfer ID are always written, even when null, unlike the optional
            // fields below.
            additionalParams["logintoken"] = loginToken;
            additionalParams["transferid"] = transferId;
            // These checks test for null only, so an empty subject or message is still sent and
            // can clear the value on the server.
            if (subject != null)
            {
                additionalParams["subject"] = subject;
            }
            if (message != null)
            {
                additionalParams["message"] = message;
            }
            if (days != null)
            {
                additionalParams["days"] = days.Value.ToString();
            }
            // Because notify defaults to true, the field is sent unless the caller passes null
            // explicitly.
            if (notify != null)
            {
                additionalParams["notify"] = notify.Value.ToString();
            }
            if (compressedFileStatus != null)
            {
                additionalParams["compressedfilestatus"] = compressedFileStatus.Value.ToString();
            }
            if (torrentStatus != null)
            {
                additionalParams["torrentstatus"] = torrentStatus.Value.ToString();
            }

            // No timeout is passed, so whatever default the HTTP helper uses applies.
            Http.Post(url, additionalParams, logReqResp: logReqResp);
        }
    }
}
