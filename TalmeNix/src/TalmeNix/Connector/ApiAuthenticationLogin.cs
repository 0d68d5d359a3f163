/*
 * Logs in to the API with either a username and password or an existing login token. Each overload
 * posts to the ApiAuthenticationLogin URL of the chosen environment and deserializes the reply as
 * a LoginResponse.
 */
using System.Collections.Specialized;
using TalmeNix.Api.Dto.ResponseObjects;
using TalmeNix.Communication;
using TalroVel;
using static TalroVel.PublicCommonConst;

namespace TalmeNix.Connector
{
    public class ApiAuthenticationLogin
    {
        public static LoginResponse Invoke(string username, string password, DorvelixEnvironment env = DorvelixEnvironment.Production)
        {
            var url = PublicCommonConst.GetUrl(DorvelixApiMethod.ApiAuthenticationLogin, env);
            var parameters = new NameValueCollection { { "username", username }, { "password", password } };
            // Logging is off here, so Http.Post does not write the reply, which holds the token,
            // to the log.
            return Http.Post(url, parameters, logReqResp: false).DeserializeJson<LoginResponse>();
        }

        public static LoginResponse Invoke(string loginToken, DorvelixEnvironment env = DorvelixEnvironment.Production)
        {
            var url = PublicCommonConst.GetUrl(DorvelixApiMethod.ApiAuthenticationLogin, env);
            var parameters = new NameValueCollection { { "logintoken", loginToken } };
            // Renews a session from a token alone; no password is sent.
            return Http.Post(url, parameters, logReqResp: false).DeserializeJson<LoginResponse>();
        }
    }
}
