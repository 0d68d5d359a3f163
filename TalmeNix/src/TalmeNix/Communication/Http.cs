using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using TalmeNix.Api;
using BaseResponse = TalmeNix.Api.BaseResponse;
using TalroVel;
using TalroVel.Api;
using log4net;

namespace TalmeNix.Communication
{
    /// <summary>
    /// Static HTTP helpers with retries. An API error body is turned into a DorvelixApiException,
    /// which is thrown at once instead of being retried.
    /// </summary>
    public abstract class Http
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Upload single file using POST.
        /// </summary>
        /// <param name="filePath">FilePath to file.</param>
        /// <param name="url">URL to upload file to.</param>
        /// <param name="parameters">Parameters to include in URL</param>
        public static void UploadFile(string filePath, string url, NameValueCollection parameters = null)
        {
            // Appends parameters without URL-encoding them. With url "x" and a=1, b=2 the result
            // is "x?a=1&b=2".
            if (parameters != null && parameters.AllKeys.Any())
            {
                if (!url.Contains("?"))
                {
                    url += "?";
                }
                foreach (var key in parameters.AllKeys)
                {
                    // The first parameter follows "?" directly, and every later one gets a
                    // preceding "&".
                    if (!url.EndsWith("?"))
                    {
                        url += "&";
                    }
                    url += key + "=" + parameters[key];
                }
            }
            using (WebClient webClient = new WebClient())
            {
                webClient.UploadFile(url, filePath);
            }
        }

        /// <summary>
        /// Post parameters to URL
        /// </summary>
        /// <param name="url">URL to POST to</param>
        /// <param name="form">Collection of parameters</param>
        /// <param name="iTimeout">Timeout</param>
        /// <param name="encoding">Text encoding</param>
        /// <param name="credentials">Optional credentials</param>
        /// <param name="cookieContainer">Optional cookie / session</param>
        /// <param name="maxRetryAttempts">If connection fails, how many retries?</param>
        /// <param name="waitTimeBetween">Milliseconds to wait between retries</param>
        /// <param name="logReqResp">Log request and response?</param>
        /// <returns></returns>
        public static string Post(string url, NameValueCollection form, int iTimeout = 30000, Encoding encoding = null, ICredentials credentials = null, CookieContainer cookieContainer = null, int maxRetryAttempts = 3, int waitTimeBetween = 2000, bool logReqResp = true)
        {
            // Only the masked URL is logged or put into exception text.
            string maskedUrl = MaskPassword(url);
            StringBuilder strParam = new StringBuilder();
            if (form != null)
            {
                for (int i = 0; i < form.Count; i++)
                {
                    // Only the first value of each key is sent, and keys are not encoded. A
                    // trailing "&" is left at the end.
                    strParam.Append(form.GetKey(i) + "=" + HttpUtility.UrlEncode(form.GetValues(form.GetKey(i))[0]) + "&");
                }
            }
            Exception lastException = null;
            // The loop runs maxRetryAttempts+1 times, so the default of 3 makes up to 4 attempts
            // and sleeps after each failure.
            for (int retry = 0; retry <= maxRetryAttempts; retry++)
            {
                try
                {
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                    req.Method = "POST";
                    if (cookieContainer != null)
                    {
                        req.CookieContainer = cookieContainer;
                    }
                    if (credentials != null)
                    {
                        req.Credentials = credentials;
                    }
                    if (encoding == null)
                    {
                        encoding = Encoding.UTF8;
                    }
                    req.Timeout = iTimeout;
                    // Redirects are not followed, so a 3xx reply is returned or fails as it is.
                    req.AllowAutoRedirect = false;
                    // The charset in the header must match the bytes written below, because the
                    // encoding is reused for both.
                    req.ContentType = "application/x-www-form-urlencoded; charset=" + encoding.BodyName;

                    // Add form parameters in the request body
                    byte[] bytes = encoding.GetBytes(strParam.ToString());
                    using (Stream postData = req.GetRequestStream())
                    {
                        postData.Write(bytes, 0, bytes.Length);
                    }

                    // Read the response and return it
                    using (WebResponse response = req.GetResponse())
                    {
                        using (Stream responseStream = response.GetResponseStream())
                        {
                            var reader = new StreamReader(responseStream, encoding);
                            string res = reader.ReadToEnd();
                            if (logReqResp)
                            {
                                log.Info("HTTP POST " + maskedUrl + " | Result: " + res);
                            }
                            return res;
                        }
                    }
                }
                catch (WebException x)
                {
                    // Throws a DorvelixApiException out of the loop when the body is an API error,
                    // so no further retries happen.
                    CheckIfDorvelixException(x, maskedUrl);
                    log.Debug("WebException occured when trying to access '" + maskedUrl + "'. Will try again " + (maxRetryAttempts - retry) + " times.", x);
                    lastException = x;
                    Thread.Sleep(waitTimeBetween);
                    continue;
                }
            }
            // The message counts maxRetryAttempts, although one more attempt was actually made.
            log.Warn("HTTP POST : '" + maskedUrl + "' failed after " + maxRetryAttempts + " attempts.", lastException);
            throw new WebException("Invoking '" + maskedUrl + "' failed after " + maxRetryAttempts + " attempts.", lastException);
        }

        /// <summary>
        /// Timeout is given in seconds and multiplied by 1000 for HttpWebRequest. Response text is
        /// decoded as UTF-8 unless an encoding is given.
        /// </summary>
        public static string Get(string strUrl, int maxRetryAttempts = 3, int timeoutSecs = 30, int waitTimeBetween = 2000, Encoding encoding = null, bool logRespReq = true, CookieContainer cookieContainer = null, string username = null, string password = null)
        {
            if (encoding == null)
                encoding = Encoding.UTF8;

            // Don't include credentials in logging / errors
            string maskedStrUrl = MaskPassword(strUrl);
            Exception lastException = null;
            for (int retry = 0; retry <= maxRetryAttempts; retry++)
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strUrl);
                    if (username != null)
                    {
                        // Basic auth is set only when a username is given. A null password becomes
                        // an empty string when concatenated.
                        SetBasicAuthHeader(request, username, password);
                    }
                    if (cookieContainer != null)
                    {
                        request.CookieContainer = cookieContainer;
                    }
                    request.Timeout = timeoutSecs * 1000;

                    // execute the request
                    using (WebResponse response = request.GetResponse())
                    {
                        // we will read data via the response stream
                        using (Stream resStream = response.GetResponseStream())
                        {
                            using (var tReader = new StreamReader(resStream, encoding))
                            {
                                string result = tReader.ReadToEnd();
                                if (logRespReq)
                                {
                                    log.Info("HTTP GET " + maskedStrUrl + " | Result: " + result);
                                }
                                return result;
                            }
                        }
                    }
                }
                catch (WebException x)
                {
                    // API error bodies end the retries by throwing. Network failures and non-API
                    // errors are retried.
                    CheckIfDorvelixException(x, maskedStrUrl);
                    log.Debug("Exception when trying to access '" + maskedStrUrl + "'. Will try again " + (maxRetryAttempts - retry) + " times.", x);
                    lastException = x;
                    Thread.Sleep(waitTimeBetween);
                    continue; // Attempt failed - retry
                }
            }
            log.Warn("HTTP GET : '" + maskedStrUrl + "' failed after " + maxRetryAttempts + " attempts.", lastException);
            throw new WebException("Invoking '" + maskedStrUrl + "' failed after " + maxRetryAttempts + " attempts.", lastException);
        }

        /// <summary>
        /// Builds the Basic header as base64 of "user:password" encoded with Encoding.Default.
        /// </summary>
        public static void SetBasicAuthHeader(WebRequest request, String userName, String userPassword)
        {
            string authInfo = userName + ":" + userPassword;
            authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
            request.Headers["Authorization"] = "Basic " + authInfo;
        }

        /// <summary>
        /// If the request results in a DorvelixApi error, convert it to a correct exception type
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        private static void CheckIfDorvelixException(WebException ex, string url)
        {
            if (ex.Response != null)
            {
                using (var responseStream = ex.Response.GetResponseStream())
                {
                    if (responseStream != null)
                    {
                        using (var reader = new StreamReader(responseStream))
                        {
                            string errorStr = reader.ReadToEnd();
                            // Any body mentioning "responsestatus", in any letter case, is treated
                            // as an API error response.
                            if (errorStr.ToLower().Contains("responsestatus"))
                            {
                                // Error was from API, it's okay
                                var errorResponse = errorStr.DeserializeJson<BaseResponse>();
                                log.Debug("Error invoking " + url + ". Response: " + errorStr, ex);
                                throw new DorvelixApiException(errorResponse);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When passwords are used in HTTP, we need to mask the plain text value
        /// </summary>
        /// <param name="strUrl"></param>
        /// <returns></returns>
        private static string MaskPassword(string strUrl)
        {
            // Looks in the query only, so a host or path holding "pw" is not taken for the parameter.
            int pwIndex = strUrl.IndexOf("pw=", Math.Max(strUrl.IndexOf('?'), 0));
            if (pwIndex == -1)
            {
                return strUrl;
            }
            int ampIndex = strUrl.IndexOf("&", pwIndex);
            // Maximum part of URL to mask is until &
            if (ampIndex == -1)
            {
                // With no "&" after it, the rest of the URL is dropped.
                return strUrl.Substring(0, pwIndex) + "pw=[secret]";
            }
            return strUrl.Substring(0, pwIndex) + "pw=[secret]" + strUrl.Substring(ampIndex);
        }
    }
}
