/*
 * Logs in to the Dorvelix API by posting form fields to the login method's URL for the chosen
 * environment, then turns the JSON reply into a LoginResponse. One overload sends username and
 * password. The other sends an existing login token. Both add the source as its enum name and pass
 * the logging flag on to Http.Post.
 */
using System.Collections.Specialized;
using static TalroVel.PublicCommonConst;
using TalroVel.Communication;
using TalroVel.Api.Dto.ResponseObjects;
using TalmeNix.Api.Dto.ResponseObjects;
using TalroVel;

namespace TalroVel.Connector
{
    public class ApiAuthenticationLogin
    {
        public static LoginResponse Invoke(string username, string password, bool logReqResp = false, Sources source = Sources.Web, DorvelixEnvironment env = DorvelixEnvironment.Production)
        {
            var url = GetUrl(DorvelixApiMethod.ApiAuthenticationLogin, env);

            var nvc = new NameValueCollection()
                {
                    {"username", username},
                    {"password", password},
                    {"source", source.ToString()}
                };
            var result = Http.Post(
                url: url,
                nvc: nvc,
                logReqResp: logReqResp);

            return PublicCommonUtil.DeserializeJson<LoginResponse>(result);
        }

        /// <summary>
        /// Posts to the same URL as the password overload. The two calls differ only in which
        /// fields they send: logintoken here, username and password there.
        /// </summary>
        public static LoginResponse Invoke(string loginToken, bool logReqResp = false, Sources source = Sources.Web, DorvelixEnvironment env = DorvelixEnvironment.Production)
        {
            var url = GetUrl(DorvelixApiMethod.ApiAuthenticationLogin, env);

            var nvc = new NameValueCollection()
                {
                    {"logintoken", loginToken},
                    {"source", source.ToString()}
                };
            var result = Http.Post(
                url: url,
                nvc: nvc,
                logReqResp: logReqResp);

            return PublicCommonUtil.DeserializeJson<LoginResponse>(result);
        }
    }
}
