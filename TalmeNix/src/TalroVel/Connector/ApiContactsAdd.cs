/*
 * Adds a contact for the user identified by a login token. It posts the token, name, email and
 * optional mobile number to the contacts-add URL of the chosen environment and parses the JSON
 * reply as ContactAddResponse.
 */
using System.Collections.Specialized;
using static TalroVel.PublicCommonConst;
using TalroVel.Communication;
using TalroVel.Api.Dto.ResponseObjects;
using TalmeNix.Api.Dto.ResponseObjects;
using TalroVel;

namespace TalroVel.Connector
{
    public class ApiContactsAdd
    {
        /// <summary>
        /// displayName is sent under the field name "name". When mobile is left at its default of
        /// null, the key is still added to the collection.
        /// </summary>
        public static ContactAddResponse Invoke(string logintoken, string email, string displayName, string mobile = null, bool logReqResp = false, DorvelixEnvironment env = DorvelixEnvironment.Production)
        {
            var url = GetUrl(DorvelixApiMethod.ApiContactsAdd, env);

            var nvc = new NameValueCollection()
                {
                    {"logintoken", logintoken},
                    {"name", displayName},
                    {"email", email},
                    {"mobile", mobile}
                };
            var result = Http.Post(
                url: url,
                nvc: nvc,
                logReqResp: logReqResp);

            return PublicCommonUtil.DeserializeJson<ContactAddResponse>(result);
        }
    }
}
