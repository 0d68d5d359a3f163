using System;
using System.Web;
using TalroVel.Api;

namespace TalmeNix.Api
{
    /// <summary>
    /// Basic class for holding response information from Dorvelix API
    /// </summary>
    public class BaseResponse
    {
        public int? errorcode = null; // When 0, then OK
        public string errormessage; // Error message in case of error - null if no error
        public string errorlink; // A web link to an error page - optional - in case error should not be displayed directly in application
        public string method; // The API method called, if relevant
        public string responsestatus = DorvelixStatusEnum.OK.ToString();

        public BaseResponse() {}

        /// <summary>
        /// Convert an exception into an error response
        /// </summary>
        /// <param name="exception"></param>
        public BaseResponse(Exception exception)
        {
            // An API exception keeps the service's own status, both as the numeric error code and
            // as its name.
            if (exception is DorvelixApiException e)
            {
                errorcode = (int)e.Status;
                responsestatus = e.Status.ToString();
                errormessage = e.DorvelixErrorMessage;
                // The method name is read from the current request's "apiurl" parameter and stays
                // null outside a web request.
                method = GetStringParameter("apiurl");
            }
            else if (HttpContext.Current == null || !HttpContext.Current.Request.Url.Host.ToLowerInvariant().Contains("www.dorvelix.com"))
            {
                errormessage = exception.ToString();
                errorcode = (int)DorvelixStatusEnum.UnknownError;
                responsestatus = DorvelixStatusEnum.UnknownError.ToString();
            }
            else
            {
                // Exception details are not exposed on the public site
                errorcode = (int)DorvelixStatusEnum.UnknownError;
                responsestatus = DorvelixStatusEnum.UnknownError.ToString();
            }
        }

        /// <summary>
        /// Lookup order is query string, then request params, then headers, and the first non-null
        /// match wins. Query and header keys are compared in lower case.
        /// </summary>
        private static string GetStringParameter(string parameter, string defaultValue = null, bool throwExceptionWhenMissing = false)
        {
            if (HttpContext.Current == null)
            {
                return defaultValue;
            }
            var queryParams = HttpUtility.ParseQueryString(HttpContext.Current.Request.Url.Query);
            // Check query string parameters
            if (queryParams[parameter.ToLower()] != null)
            {
                return queryParams[parameter.ToLower()];
            }
            // Check post parameters
            if (HttpContext.Current.Request.Params[parameter] != null)
            {
                return HttpContext.Current.Request.Params[parameter];
            }
            // Check headers
            foreach (var key in HttpContext.Current.Request.Headers.AllKeys)
            {
                if (key != null && key.ToLower() == parameter.ToLower())
                {
                    return HttpContext.Current.Request.Headers[key];
                }
            }
            // When the parameter is not found anywhere, the default is returned unless throwing
            // was requested.
            if (throwExceptionWhenMissing)
            {
                throw new DorvelixApiException(DorvelixStatusEnum.InputParameterMissing, "Required parameter missing: '" + parameter + "'");
            }
            return defaultValue;
        }
    }
}
