/*
 * Signs in with Azure by posting the access token, the ID token and the source name to the Azure
 * login method's URL, then parses the reply as LoginSsoResponse. Unlike the other connectors, it
 * always passes true for logReqResp, and callers cannot turn this off.
 */
using System;
using System.Collections.Specialized;
using static TalroVel.PublicCommonConst;
using TalroVel.Communication;
using TalroVel.Api.Dto.ResponseObjects;
using TalroVel;

namespace TalroVel.Connector
{
    public static class ApiAuthenticationLoginAzure
    {
        public static LoginSsoResponse Invoke(string accessToken, String idToken, Sources source = Sources.Web, DorvelixEnvironment env = DorvelixEnvironment.Production)
        {
            var url = GetUrl(DorvelixApiMethod.ApiAuthenticationLoginAzure, env);

            var postData = new NameValueCollection()
            {
                {"azureAccessToken", accessToken},
                {"azureIdToken", idToken},
                {"source", source.ToString()}
            };
            var result = Http.Post(
                url: url,
                nvc: postData,
                logReqResp: true);

            return PublicCommonUtil.DeserializeJson<LoginSsoResponse>(result);

        }
    }
}
