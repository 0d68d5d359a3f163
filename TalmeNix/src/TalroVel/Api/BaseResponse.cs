/*
 * Common reply shape: a status that defaults to "OK", optional error fields, and the call's url,
 * method and data.
 */
using System;

namespace TalroVel.Api
{
	public class BaseResponse
	{
        public string responsestatus = "OK";
        public Int32?		errorcode;
		public string		errormessage;
        public string       errorlink;

        public string url;
        public string method;
        public object data;
	}
}
