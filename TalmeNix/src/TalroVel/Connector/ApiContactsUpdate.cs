/*
 * Sends a change to one contact, picked out by contactid, as a form POST to the contacts-update
 * address for the chosen environment, carrying the login token and the new name, email and mobile.
 */
using System.Collections.Specialized;
using static TalroVel.PublicCommonConst;
using TalroVel.Communication;
using TalroVel.Api.Dto.ResponseObjects;
using TalroVel;

namespace TalroVel.Connector
{
    public class ApiContactsUpdate
    {
       /// <summary>
       /// The response is not parsed, so failures are visible only as Http.Post exceptions.
       /// </summary>
       public static void Invoke(string logintoken, string contactid, string email, string displayName, string mobile = null, bool logReqResp = false, DorvelixEnvironment env = DorvelixEnvironment.Production)
       {
			var url = GetUrl(DorvelixApiMethod.ApiContactsUpdate, env);

			// A null mobile is still put in the collection under "mobile".
			var nvc = new NameValueCollection()
			{
				{"logintoken", logintoken},
				{"contactid", contactid},
				{"name", displayName},
				{"email", email},
				{"mobile", mobile}
			};
			Http.Post(
				url: url,
				nvc: nvc,
				logReqResp: logReqResp);
		}
    }
}
