/*
 * Exchanges a Google authorization code for a login result by posting it, with the redirect URI
 * and source, to the selected environment's login endpoint and parsing the JSON reply.
 */
using System.Collections.Specialized;
using TalroVel.Api.Dto.ResponseObjects;
using TalroVel.Communication;

namespace TalroVel.Connector
{
    public static class ApiAuthenticationLoginGoogle
    {
        public static LoginSsoResponse Invoke(string googleAuthorizationCode, string redirectUri,
            PublicCommonConst.Sources source = PublicCommonConst.Sources.Web,
            PublicCommonConst.DorvelixEnvironment env = PublicCommonConst.DorvelixEnvironment.Production)
        {
            var url = PublicCommonConst.GetUrl(
                PublicCommonConst.DorvelixApiMethod.ApiAuthenticationLoginGoogle, env);

            // The source value is sent as its enum member name, so the default sends "Web".
            var nvcPostFields = new NameValueCollection
            {
                {"code", googleAuthorizationCode},
                {"redirect_uri", redirectUri},
                {"source", source.ToString()}
            };

            var jsonResponse = Http.Post(url, nvcPostFields);

            // The parsed response is returned directly, with no checks on it here.
            return PublicCommonUtil.DeserializeJson<LoginSsoResponse>(jsonResponse);
        }
    }
}
