/*
 * Fetches the user account tied to a login token by posting the token to the ApiUserGet URL and
 * reading the reply as a UserGetResponse.
 */
using System.Collections.Specialized;
using TalmeNix.Api.Dto.ResponseObjects;
using TalmeNix.Communication;
using TalroVel;
using static TalroVel.PublicCommonConst;

namespace TalmeNix.Connector
{
    /// <summary>
    /// Gets the current user
    /// </summary>
    public class ApiUserGet
    {
        public static UserGetResponse Invoke(string logintoken, bool logReqResp = false, DorvelixEnvironment env = DorvelixEnvironment.Production)
        {
            var url = PublicCommonConst.GetUrl(DorvelixApiMethod.ApiUserGet, env);
            var parameters = new NameValueCollection { { "logintoken", logintoken } };
            // API errors throw DorvelixApiException from Http.Post instead of coming back in the
            // response.
            return Http.Post(url, parameters, logReqResp: logReqResp).DeserializeJson<UserGetResponse>();
        }
    }
}
