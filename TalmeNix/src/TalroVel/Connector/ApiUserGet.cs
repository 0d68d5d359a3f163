using TalroVel.Api.Dto.ResponseObjects;
using TalmeNix.Api.Dto.ResponseObjects;
using TalroVel.Communication;
using System.Collections.Specialized;

namespace TalroVel.Connector
{
    /// <summary>
    /// Looks up the account that owns the login token.
    /// </summary>
    public class ApiUserGet
    {
        /// <summary>
        /// Fetches user data about the owner of provided logintoken.
        /// </summary>
        /// <param name="logintoken">An authenticated user's logintoken.</param>
        /// <param name="logReqResp">Log request and response</param>
        /// <param name="env">Environment</param>
        /// <returns>An object that contains a  user's account details.</returns>
        public static UserGetResponse Invoke(string logintoken
                                             , bool logReqResp = false
                                             , PublicCommonConst.DorvelixEnvironment env = PublicCommonConst.DorvelixEnvironment.Production )
        {
            var url = PublicCommonConst.GetUrl(PublicCommonConst.DorvelixApiMethod.ApiUserGet, env);

            // The token is posted as given, with no null or empty check.
            var keyValues = new NameValueCollection
                            {
                                { "logintoken", logintoken }
                            };
            
            var res = Http.Post( url, keyValues, logReqResp: logReqResp );
            // The reply is decoded as JSON into the user response type.
            return PublicCommonUtil.DeserializeJson<UserGetResponse>( res );
        }
    }
}
