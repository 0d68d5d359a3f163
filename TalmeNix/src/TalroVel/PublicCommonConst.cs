/*
 * Holds the enums that choose the Dorvelix host and name each API call, and builds a call's URL
 * from them: the environment picks the base address, and the method's name, split at its capitals,
 * becomes the path.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace TalroVel
{
    /// <summary>
    /// Where the Dorvelix service is, and the names shared by its callers.
    /// </summary>
    public static class PublicCommonConst
    {
        public enum DorvelixEnvironment
        {
            Production,
            Release,
            Local
        }

        public enum Sources
        {
            Web,
            NET
        }

        public enum UploaderFileType
        {
            Normal
        }

        public enum DorvelixApiMethod
        {
            ApiAuthenticationLogin,
            ApiAuthenticationLoginAzure,
            ApiAuthenticationLoginGoogle,
            ApiContactsAdd,
            ApiContactsGet,
            ApiContactsUpdate,
            ApiTransferCancel,
            ApiTransferComplete,
            ApiTransferGet,
            ApiTransferInitialize,
            ApiTransferRecipientsGet,
            ApiTransferReceivedGet,
            ApiTransferSentGet,
            ApiTransferUpdate,
            ApiUserGet
        }

        /// <summary>
        /// The environment's base URL, then one path part for each word of the method's name:
        /// ApiTransferReceivedGet gives "/api/transfer/received/get".
        /// </summary>
        public static string GetUrl(DorvelixApiMethod method, DorvelixEnvironment env)
        {
            string baseUrl;
            // Production, and any value outside the enum, falls to the default branch, so only
            // Release and Local change the host.
            switch (env)
            {
                case DorvelixEnvironment.Release:
                    baseUrl = "https://release.dorvelix.com";
                    break;
                case DorvelixEnvironment.Local:
                    baseUrl = "http://localhost:5080";
                    break;
                default:
                    baseUrl = "https://www.dorvelix.com";
                    break;
            }
            // Each match is one capital and the lower-case letters after it, so
            // ApiAuthenticationLoginAzure gives api, authentication, login and azure. A digit in a
            // method name would be dropped, and two capitals in a row would become two path parts.
            var words = Regex.Matches(method.ToString(), "[A-Z][a-z]*").Cast<Match>().Select(m => m.Value.ToLowerInvariant());
            return baseUrl + "/" + string.Join("/", words);
        }
    }
}
