/*
 * Static HTTP helpers for POST and GET in sync and async forms, plus one-shot file upload and byte
 * download through WebClient. Each POST or GET masks password-like query values for logging,
 * builds a fresh request on every attempt, and retries on WebException with a fixed pause.
 * BuildPostRequest and PrepareGetRequest apply the user agent (CommonUserAgent when none is
 * passed), optional basic auth and a Source header from CommonSource. When a failed request's
 * error body looks like a service status reply, CheckIfDorvelixException throws it as
 * DorvelixApiException, which ends the retry loop at once.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using TalroVel.Api;
using TalroVel.Api.Dto;
using log4net;
using Newtonsoft.Json;

namespace TalroVel.Communication
{
    /// <summary>
    /// Abstract although every member is static, so it serves only as a holder for the helpers and
    /// is never instantiated.
    /// </summary>
    public abstract class Http
    {
        /// <summary>
        /// Class-wide logger, used whenever a call passes no altLogger.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// When set, every POST and GET request carries it as a "Source" header; null leaves the
        /// header off.
        /// </summary>
        public static PublicCommonConst.Sources? CommonSource { get; set; }

        // Set this variable to a string that identifies your app
        public static string CommonUserAgent { get; set; }

        /// <summary>
        /// Appends parameters to the url as raw key=value pairs and uploads the file in one
        /// WebClient call, with no retry, user agent, Source header or logging. Example: "x/up"
        /// with a=1 and b=2 becomes "x/up?a=1&amp;b=2", and "x/up?q=1" with a=1 becomes
        /// "x/up?q=1&amp;a=1".
        /// </summary>
        public static void UploadFile(string filePath, string url, NameValueCollection parameters = null)
        {
            // A null or empty collection leaves the url untouched.
            if ((parameters != null) && (parameters.AllKeys.Any()))
            {
                // build final url with parameters
                if (!url.Contains("?"))
                    url += "?";
                foreach (var key in parameters.AllKeys)
                {
                    // Right after a fresh "?" the first pair gets no "&".
                    if (!url.EndsWith("?"))
                        url += "&";
                    // Keys and values are added as given, without URL encoding.
                    url += key + "=" + parameters[key];
                }
            }

            using (var wc = new WebClient())
            {
                wc.UploadFile(url, filePath);
            }
        }

        /// <summary>
        /// Single GET with the whole body held in memory; errors propagate to the caller with no
        /// retry or logging.
        /// </summary>
        public static byte[] DownloadBytes(string url)
        {
            using (var client = new WebClient())
            {
                return client.DownloadData(url);
            }
        }

        /// <summary>
        /// Sends a POST with up to maxRetryAttempts + 1 tries, e.g. 3 gives 4 attempts with 2000 ms
        /// between them. Only WebException is retried; a DorvelixApiException raised from an error
        /// reply ends the loop at once.
        /// </summary>
        public static string Post(string url, NameValueCollection nvc = null, string json = null, int timeout = 30000,
            string encodingStr = null, ICredentials credentials = null, CookieContainer cookieContainer = null,
            int maxRetryAttempts = 3, int waitTimeBetween = 2000, string username = null, string password = null,
            bool logReqResp = true, bool gzip = false, bool throwOnDifferentThanSuccessStatusCode = false, string userAgent = null,
            NameValueCollection headers = null, ILog altLogger = null)
        {
            // altLogger replaces the class logger for every message of this call.
            var logger = altLogger != null ? altLogger : _log;

            // Masked once, then used in every log line and exception message so pw, password and
            // logintoken values are not written out.
            var maskedUrl = MaskPassword(url);
            // Built once and reused for every attempt; a non-null form takes precedence over json.
            var payload = BuildPostPayload(nvc, json);
            Exception lastError = null;

            // Runs maxRetryAttempts + 1 times, so 0 means a single try.
            for (int i = 0; i <= maxRetryAttempts; i++)
            {
                try
                {
                    // prepare request and headers
                    HttpWebRequest wr; Encoding encoding;
                    // A new HttpWebRequest is needed on every attempt because one instance can be
                    // sent only once. Exceptions other than WebException raised here, such as an
                    // unknown encoding name or a malformed url, escape without retry.
                    BuildPostRequest(url, json, timeout, encodingStr, credentials, cookieContainer, username, password, userAgent, headers, out wr, out encoding);

                    byte[] requestBuffer = encoding.GetBytes(payload.ToString());
                    // The header has to be set before the request stream opens, because the
                    // headers are sent then.
                    if (gzip)
                        wr.Headers.Add(HttpRequestHeader.ContentEncoding, "gzip");
                    // write request
                    using (var requestStream = wr.GetRequestStream())
                    {
                        if (gzip)
                        {
                            // Disposing the GZipStream writes the gzip trailer before the outer
                            // using closes the request stream, so the nesting order matters.
                            using (var gzipStream = new System.IO.Compression.GZipStream(requestStream, System.IO.Compression.CompressionMode.Compress))
                            {
                                gzipStream.Write(requestBuffer, 0, requestBuffer.Length);
                            }
                        }
                        else
                        {
                            requestStream.Write(requestBuffer, 0, requestBuffer.Length);
                        }
                    }
                    // read response
                    using (var response = wr.GetResponse())
                    {
                        // The cast holds only for http and https URLs.
                        var httpResp = (HttpWebResponse) response;
                        // AllowAutoRedirect is off, so 301 (Moved) and 302 (Redirect) arrive here.
                        // Other 3xx codes fall through and their body is read as the result. 4xx
                        // and 5xx surface from GetResponse as WebException.
                        if (httpResp.StatusCode == HttpStatusCode.Redirect || httpResp.StatusCode == HttpStatusCode.Moved)
                        {
                            // If the response is a 301 or 302, post again on the redirect until the POST is successful.
                            // Note that the spec will not post again on a 301 or 302 when not first getting a 401.
                            // Since we leave out 1 step, the POST will be sent again immediately.
                            return Post(httpResp.Headers["Location"], nvc, json, timeout, encodingStr, credentials, cookieContainer, maxRetryAttempts, waitTimeBetween, username, password, logReqResp, gzip, throwOnDifferentThanSuccessStatusCode, userAgent, headers, altLogger);
                        }

                        // The WebException thrown here is caught by the catch below in this same
                        // loop, so a non-2xx status is retried like a network error. Its Response
                        // is null, so it never becomes a DorvelixApiException.
                        if (throwOnDifferentThanSuccessStatusCode && !IsSuccessStatusCode(httpResp.StatusCode))
                        {
                            throw new WebException(string.Format("Throwing on different than success status code as requested by the caller. Status code was {0} [{1}]", httpResp.StatusDescription, httpResp.StatusCode));
                        }

                        using (var respStream = response.GetResponseStream())
                        {
                            // Decodes with the request's encoding (UTF-8 by default), not the
                            // charset the response declares.
                            var resultData = new StreamReader(respStream, encoding).ReadToEnd();
                            // The url is masked but the body is logged in full at Info.
                            if(logReqResp)
                                logger.Info("HTTP POST " + maskedUrl + " | Result: " + resultData);
                            return resultData;
                        }
                    }
                }
                catch (WebException ex)
                {
                    // Throws DorvelixApiException, with no retry, when the error body is a service
                    // status reply; otherwise it returns the raw body for logging.
                    var webResp = CheckIfDorvelixException(ex, maskedUrl, logger);
                    // The remaining count is maxRetryAttempts - i: with 3, the first failure says
                    // 3 and the last says 0.
                    logger.Debug(string.Format("WebException occured when trying to access '{0}'\nResponse:\n{1}\nWill try again {2} times.", maskedUrl, webResp, maxRetryAttempts - i), ex);
                    lastError = ex;
                    // No pause after the last attempt; with 3 retries and 2000 ms this gives at
                    // most three 6000 ms of waiting.
                    if (waitTimeBetween > 0 && i < maxRetryAttempts)
                        Thread.Sleep(waitTimeBetween);
                }
            }

            // Reached only when every attempt ended in WebException; the last one is kept as the
            // inner exception.
            logger.Warn("HTTP POST : '" + maskedUrl + "' failed after " + maxRetryAttempts + " attempts.", lastError);
            throw new WebException("Invoking '" + maskedUrl + "' failed after " + maxRetryAttempts + " attempts.", lastError);
        }

        /// <summary>
        /// Same flow as Post, but awaits the stream and response calls and pauses with Task.Delay.
        /// Here the form parameter is named form and the timeout iTimeout, both still in
        /// milliseconds. There is no cancellation token.
        /// </summary>
        public static async Task<string> PostAsync(string url, NameValueCollection form = null, string json = null, int iTimeout = 30000,
            string encodingStr = null, ICredentials credentials = null, CookieContainer cookieContainer = null,
            int maxRetryAttempts = 3, int waitTimeBetween = 2000, string username = null, string password = null,
            bool logReqResp = true, bool gzip = false, bool throwOnDifferentThanSuccessStatusCode = false, string userAgent = null,
            NameValueCollection headers = null, ILog altLogger = null)
        {
            var logger = altLogger != null ? altLogger : _log;

            var maskedUrl = MaskPassword(url);
            var payload = BuildPostPayload(form, json);
            Exception lastError = null;

            for (int i = 0; i <= maxRetryAttempts; i++)
            {
                try
                {
                    // prepare request and headers
                    HttpWebRequest wr; Encoding encoding;
                    BuildPostRequest(url, json, iTimeout, encodingStr, credentials, cookieContainer, username, password, userAgent, headers, out wr, out encoding);

                    byte[] requestBuffer = encoding.GetBytes(payload.ToString());
                    if (gzip)
                        wr.Headers.Add(HttpRequestHeader.ContentEncoding, "gzip");
                    // write request
                    using (var requestStream = await wr.GetRequestStreamAsync())
                    {
                        if (gzip)
                        {
                            using (var gzipStream = new System.IO.Compression.GZipStream(requestStream, System.IO.Compression.CompressionMode.Compress))
                            {
                                await gzipStream.WriteAsync(requestBuffer, 0, requestBuffer.Length);
                            }
                        }
                        else
                        {
                            await requestStream.WriteAsync(requestBuffer, 0, requestBuffer.Length);
                        }
                    }
                    // read response
                    using (var response = await wr.GetResponseAsync())
                    {
                        var httpResp = (HttpWebResponse) response;
                        if (httpResp.StatusCode == HttpStatusCode.Redirect || httpResp.StatusCode == HttpStatusCode.Moved)
                        {
                            // If the response is a 301 or 302, post again on the redirect until the POST is successful.
                            // Note that the spec will not post again on a 301 or 302 when not first getting a 401.
                            // Since we leave out 1 step, the POST will be sent again immediately.
                            return await PostAsync(httpResp.Headers["Location"], form, json, iTimeout, encodingStr, 
                                credentials, cookieContainer, maxRetryAttempts, waitTimeBetween, username, password, logReqResp, gzip, throwOnDifferentThanSuccessStatusCode, userAgent, headers, altLogger);
                        }

                        if (throwOnDifferentThanSuccessStatusCode && !IsSuccessStatusCode(httpResp.StatusCode))
                        {
                            throw new WebException(string.Format("Throwing on different than success status code as requested by the caller. Status code was {0} [{1}]", httpResp.StatusDescription, httpResp.StatusCode));
                        }

                        using (var respStream = response.GetResponseStream())
                        {
                            var resultData = await new StreamReader(respStream, encoding).ReadToEndAsync();
                            if(logReqResp)
                                logger.Info("HTTP POST " + maskedUrl + " | Result: " + resultData);
                            return resultData;
                        }
                    }
                }
                catch (WebException ex)
                {
                    // A service status reply throws DorvelixApiException from here and skips any
                    // further attempts.
                    var webResp = CheckIfDorvelixException(ex, maskedUrl, logger);
                    logger.Debug(string.Format("WebException occured when trying to access '{0}'\nResponse:\n{1}\nWill try again {2} times.", maskedUrl, webResp, maxRetryAttempts - i), ex);
                    lastError = ex;
                    if (waitTimeBetween > 0 && i < maxRetryAttempts)
                        await Task.Delay(waitTimeBetween);
                }
            }

            logger.Warn("HTTP POST : '" + maskedUrl + "' failed after " + maxRetryAttempts + " attempts.", lastError);
            throw new WebException("Invoking '" + maskedUrl + "' failed after " + maxRetryAttempts + " attempts.", lastError);
        }

        /// <summary>
        /// Unlike Post, the timeout is in seconds and PrepareGetRequest converts it to
        /// milliseconds. Redirects are left to HttpWebRequest's default automatic following.
        /// </summary>
        public static string Get(string strUrl, int maxRetryAttempts = 3, int timeoutSecs = 30, int waitTimeBetween = 2000,
            string encodingStr = null, bool logRespReq = true, CookieContainer cookieContainer = null, string username = null,
            string password = null, ILog altLogger = null, bool throwOnDifferentThanSuccessStatusCode = false, string userAgent = null,
            bool acceptGzip = false)
        {
            var logger = altLogger != null ? altLogger : _log;

            // Resolved before the loop, so an unknown encoding name throws before any request is
            // made.
            var encoding = string.IsNullOrWhiteSpace(encodingStr) ? Encoding.UTF8 : Encoding.GetEncoding(encodingStr);

            var strMaskedUrl = MaskPassword(strUrl);
            Exception lastException = null;

            for (int i = 0; i <= maxRetryAttempts; i++)
            {
                try
                {
                    // Rebuilt on each attempt, for the same reason as in Post.
                    var req = PrepareGetRequest(strUrl, timeoutSecs, cookieContainer, username, password, userAgent, acceptGzip);

                    using (var resp = req.GetResponse())
                    {
                        // A WebException thrown here is caught by this loop's own catch, so a
                        // non-2xx status is retried.
                        if (throwOnDifferentThanSuccessStatusCode)
                        {
                            // The "as" cast means a non-HTTP response skips the status check
                            // instead of failing.
                            var respHttpWebResponse = resp as HttpWebResponse;
                            if (respHttpWebResponse != null && (!IsSuccessStatusCode(respHttpWebResponse.StatusCode)))
                            {
                                throw new WebException(string.Format("Throwing on different than success status code as requested by the caller. Status code was {0} [{1}]", respHttpWebResponse.StatusDescription, respHttpWebResponse.StatusCode));
                            }
                        }

                        using (var respStream = resp.GetResponseStream())
                        {
                            string result;
                            // Only the response's Content-Encoding header decides here; acceptGzip
                            // merely asks the server for gzip.
                            if (IsResponseGzipped(resp))
                            {
                                using (var unzipped = new System.IO.Compression.GZipStream(respStream, System.IO.Compression.CompressionMode.Decompress))
                                {
                                    result = ReadResponseStream(unzipped, encoding);
                                }
                            }
                            else
                            {
                                result = ReadResponseStream(respStream, encoding);
                            }

                            if (logRespReq)
                                logger.Info("HTTP GET " + strMaskedUrl + " | Result: " + result);

                            return result;
                        }
                    }
                }
                catch (WebException ex)
                {
                    // The error body is read here. A status reply becomes DorvelixApiException;
                    // any other body is returned only for the debug line.
                    var webResp = CheckIfDorvelixException(ex, strMaskedUrl, logger);
                    logger.Debug(string.Format("WebException occured when trying to access '{0}'\nResponse:\n{1}\nWill try again {2} times.", strMaskedUrl, webResp, maxRetryAttempts - i), ex);
                    lastException = ex;
                    // Same pause rule as Post: no sleep after the final attempt.
                    if (waitTimeBetween > 0 && i < maxRetryAttempts)
                        Thread.Sleep(waitTimeBetween);
                }
            }

            logger.Warn("HTTP GET : '" + strMaskedUrl + "' failed after " + maxRetryAttempts + " attempts.", lastException);
            throw new WebException("Invoking '" + strMaskedUrl + "' failed after " + maxRetryAttempts + " attempts.", lastException);
        }

        /// <summary>
        /// Same flow as Get, plus an optional token. Cancelling stops the retries and returns null
        /// rather than throwing, so callers must handle a null result.
        /// </summary>
        public static async Task<string> GetAsync(string strUrl, int maxRetryAttempts = 3, int timeoutSecs = 30, int waitTimeBetween = 2000,
            string encodingStr = null, bool logRespReq = true, CookieContainer cookieContainer = null, string username = null,
            string password = null, ILog altLogger = null, bool throwOnDifferentThanSuccessStatusCode = false, CancellationToken? cancelToken = null, string userAgent = null,
            bool acceptGzip = false)
        {
            var logger = altLogger != null ? altLogger : _log;

            var encoding = string.IsNullOrWhiteSpace(encodingStr) ? Encoding.UTF8: Encoding.GetEncoding(encodingStr);

            var strMaskedUrl = MaskPassword(strUrl);
            Exception lastException = null;

            for (int i = 0; i <= maxRetryAttempts; i++)
            {
                try
                {
                    var req = PrepareGetRequest(strUrl, timeoutSecs, cookieContainer, username, password, userAgent, acceptGzip);

                    // add support for cancelation
                    var respTask = req.GetResponseAsync();
                    if (cancelToken.HasValue)
                    {
                        // Only the wait for the response is tied to the token; reading the body
                        // afterwards is not covered.
                        respTask = respTask.WithCancellation(cancelToken.Value, req.Abort, true);
                    }
                    
                    using (var resp = await respTask)
                    {
                        if (throwOnDifferentThanSuccessStatusCode)
                        {
                            var respHttpWebResponse = resp as HttpWebResponse;
                            if (respHttpWebResponse != null && (!IsSuccessStatusCode(respHttpWebResponse.StatusCode)))
                            {
                                throw new WebException(string.Format("Throwing on different than success status code as requested by the caller. Status code was {0} [{1}]", respHttpWebResponse.StatusDescription, respHttpWebResponse.StatusCode));
                            }
                        }

                        using (var respStream = resp.GetResponseStream())
                        {
                            string result;
                            if (IsResponseGzipped(resp))
                            {
                                using (var unzipped = new System.IO.Compression.GZipStream(respStream, System.IO.Compression.CompressionMode.Decompress))
                                {
                                    result = await ReadResponseStreamAsync(unzipped, encoding);
                                }
                            }
                            else
                            {
                                result = await ReadResponseStreamAsync(respStream, encoding);
                            }

                            if(logRespReq)
                                logger.Info("HTTP GET " + strMaskedUrl + " | Result: " + result);

                            return result;
                        }
                    }
                }
                catch (OperationCanceledException ex)
                {
                    // TaskCanceledException derives from OperationCanceledException and lands here
                    // too. The loop ends with no pause and no further attempts.
                    lastException = ex;
                    break;
                }
                catch (WebException ex)
                {
                    var webResp = CheckIfDorvelixException(ex, strMaskedUrl, logger);
                    logger.Debug(string.Format("WebException occured when trying to access '{0}'\nResponse:\n{1}\nWill try again {2} times.", strMaskedUrl, webResp, maxRetryAttempts - i), ex);
                    lastException = ex;
                    if (waitTimeBetween > 0 && i < maxRetryAttempts)
                        await Task.Delay(waitTimeBetween);
                }
            }

            // After the loop, lastException can be something other than a WebException only when
            // the call was cancelled.
            if (lastException is WebException)
            {
                logger.Warn("HTTP GET : '" + strMaskedUrl + "' failed after " + maxRetryAttempts + " attempts.", lastException);
                throw new WebException("Invoking '" + strMaskedUrl + "' failed after " + maxRetryAttempts + " attempts.", lastException);
            }
            // The cancellation path logs a warning and hands null back instead of a body.
            logger.Warn(lastException.GetType().Name + " when trying to access '" + strMaskedUrl + "'. Stopping retries and returning null to caller.", lastException);
            return null;
        }

        /// <summary>
        /// Fills a new POST request and picks the encoding, returning both through out parameters.
        /// </summary>
        private static void BuildPostRequest(string url, string json, int iTimeout, string encodingStr, ICredentials credentials, 
            CookieContainer cookieContainer, string username, string password, string userAgent, NameValueCollection headers,
            out HttpWebRequest wr, out Encoding encoding)
        {
            wr = (HttpWebRequest)WebRequest.Create(url);
            wr.Method = "POST";
            // Only null falls back to CommonUserAgent. An explicit "" is not null, fails the next
            // whitespace check, and so sends no User-Agent at all.
            if(userAgent == null) // check not only for title but for whether the value is set at all
                userAgent = CommonUserAgent;
            if(!string.IsNullOrWhiteSpace(userAgent))
                wr.UserAgent = userAgent;

            if (cookieContainer != null)
                wr.CookieContainer = cookieContainer;
            if (credentials != null)
                wr.Credentials = credentials;

            // A blank username skips basic auth. credentials, set above, can apply alongside it.
            if (!string.IsNullOrWhiteSpace(username))
                SetBasicAuthHeader(wr, username, password);

            SetSourceHeaderInRequest(wr);

            if (headers != null)
            {
                // Caller headers are added after the Source and Authorization headers.
                wr.Headers.Add(headers);
            }

            encoding = string.IsNullOrWhiteSpace(encodingStr) ? Encoding.UTF8 : Encoding.GetEncoding(encodingStr);

            wr.Timeout = iTimeout;
            // Must stay off so Post itself sees a 301 or 302 and posts the body again to the new
            // location.
            wr.AllowAutoRedirect = false;
            // A non-null json selects application/json; anything else selects form-urlencoded.
            // With the default encoding the value is "application/json; charset=utf-8".
            wr.ContentType = string.Format(@"application/{0}; charset={1}", json != null ? "json" : "x-www-form-urlencoded", encoding.BodyName);
        }

        /// <summary>
        /// Form values are URL-encoded but keys are not. Example: a="x y", b="1" gives
        /// "a=x+y&amp;b=1". If both form and json are null, the body is empty.
        /// </summary>
        private static StringBuilder BuildPostPayload(NameValueCollection form, string json)
        {
            var payload = new StringBuilder();

            if (form != null)
            {
                // build the payload
                for (var i = 0; i < form.Count; i++)
                {
                    // The separator is added before the null check, so a null value between others
                    // leaves a doubled "&": a=1, b=null, c=3 gives "a=1&&c=3".
                    if (payload.Length > 0)
                        payload.Append("&");
                    // A key holding several values yields them comma-joined by the indexer, so a
                    // with 1 and 2 is sent as "a=1%2C2".
                    if (form.GetKey(i) != null && form[form.GetKey(i)] != null)
                        payload.Append(form.GetKey(i) + "=" + WebUtility.UrlEncode(form[form.GetKey(i)]));
                }
            }
            else if (json != null)
            {
                payload.Append(json);
            }
            return payload;
        }

        /// <summary>
        /// Reads the error body of a failed request. If it contains "responsestatus", in any case,
        /// it is parsed as a BaseResponse and thrown as DorvelixApiException.
        /// </summary>
        private static string CheckIfDorvelixException(WebException ex, string url, ILog logger)
        {
            if (ex.Response != null)
            {
                // The error stream is consumed here, so its body can't be read from ex.Response
                // again afterwards.
                using (var resp = ex.Response.GetResponseStream())
                {
                    if (resp != null)
                    {
                        using (StreamReader streamReader = new StreamReader(resp))
                        {
                            string webResp = streamReader.ReadToEnd();
                            // Any body containing the word in any letter case counts. If such a
                            // body isn't valid JSON, DeserializeObject throws, and that exception
                            // escapes the retry loop.
                            if (webResp.ToLower().Contains("responsestatus")) // Check that it is a valid RESTResponse
                            {
                                BaseResponse obj = JsonConvert.DeserializeObject<BaseResponse>(webResp); // Parse RESTResponse

                                // url is the masked url passed in by the caller.
                                obj.url = url; // fall back to url as the data element may not be set
                                // Callers that read data still get the error text when the reply
                                // set only errormessage.
                                if (obj.data == null)
                                    obj.data = obj.errormessage;

                                logger.Error("Error invoking " + url + ". Response: " + webResp, ex);
                                // Thrown from inside the caller's catch block, so it propagates
                                // straight out of Post or Get and ends all retries.
                                throw new DorvelixApiException(obj); // Return RESTResponse in an exception to the caller
                            }
                            else
                            {
                                // A body that isn't a status reply is returned for logging only.
                                return webResp;
                            }
                        }
                    }
                }
            }
            // null when the failure carried no response, as with timeouts or name-resolution
            // errors.
            return null;
        }

        private static bool IsSuccessStatusCode(HttpStatusCode statusCode)
        {
            var code = (int) statusCode;
            // Inclusive 200 to 299: 204 passes, 302 does not.
            return code >= (int) HttpStatusCode.OK && code <= 299;
        }

        /// <summary>
        /// Unlike BuildPostRequest, this checks username only for null, so "" still sends basic
        /// auth: "" with a null password encodes ":" as "Basic Og==". Redirect following is left at
        /// its default.
        /// </summary>
        private static HttpWebRequest PrepareGetRequest(string strUrl, int timeoutSecs, CookieContainer cookieContainer, string username, string password, string userAgent, bool acceptGzip = false)
        {
            var req = (HttpWebRequest)WebRequest.Create(strUrl);

            if (userAgent == null) // check not only for title but for whether the value is set at all
                userAgent = CommonUserAgent;
            if (!string.IsNullOrWhiteSpace(userAgent))
                req.UserAgent = userAgent;

            if (username != null)
                SetBasicAuthHeader(req, username, password);

            SetSourceHeaderInRequest(req);

            if (acceptGzip)
            {
                req.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip");
            }
            if (cookieContainer != null)
            {
                req.CookieContainer = cookieContainer;
            }
            // Converts seconds to milliseconds: 30 becomes 30000.
            req.Timeout = timeoutSecs * 1000;
            
            return req;
        }

        private static void SetSourceHeaderInRequest(HttpWebRequest request)
        {
            if (request != null)
            {
                if (CommonSource.HasValue)
                {
                    // Sends the enum member's name as the header value.
                    request.Headers["Source"] = CommonSource.ToString();
                }
            }
        }

        /// <summary>
        /// Builds "user:password" and Base64-encodes it: "u" and "p" give "Basic dTpw", and a null
        /// password gives "u:". Encoding.Default is the ANSI code page on .NET Framework and UTF-8
        /// on .NET Core, so non-ASCII credentials encode differently between them.
        /// </summary>
        public static void SetBasicAuthHeader(WebRequest request, String userName, String userPassword)
        {
            string authInfo = userName + ":" + userPassword;
            authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
            request.Headers["Authorization"] = "Basic " + authInfo;
        }

        private static string MaskPasswordSingleKey(string url, string key)
        {
            // Case-sensitive, and masks only the first occurrence. The match can also sit inside a
            // longer name, as "newpw=" matches "pw=".
            int index = url.IndexOf(key + "=");
            if (index == -1)
                return url;
            int andIndex = url.IndexOf("&", index);
            // Keeps everything from the next "&" onward: "a?user=x&pw=s&y=1" becomes
            // "a?user=x&pw=******&y=1", and "a?pw=s" becomes "a?pw=******".
            return url.Substring(0, index) + key + "=******" + (andIndex > -1 ? url.Substring(andIndex) : string.Empty);
        }
        
        public static string MaskPassword(string url)
        {
            // A null or whitespace url is returned as is.
            if (!string.IsNullOrWhiteSpace(url)) // don't bother otherwise
            {
                url = MaskPasswordSingleKey(url, "pw");
                url = MaskPasswordSingleKey(url, "password");
                url = MaskPasswordSingleKey(url, "logintoken");
            }
            return url;
        }

        private static bool IsResponseGzipped(WebResponse resp)
        {
            return resp != null && resp.Headers[HttpResponseHeader.ContentEncoding].EqualsIgnoreCase("gzip");
        }

        private static string ReadResponseStream(Stream respStream, Encoding encoding)
        {
            // Disposing the reader also disposes the stream it wraps; the callers' outer usings
            // then dispose it again, which streams allow.
            using (var sr = new StreamReader(respStream, encoding))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// Async twin of ReadResponseStream, used by GetAsync, with the same disposal behaviour.
        /// </summary>
        private static async Task<string> ReadResponseStreamAsync(Stream respStream, Encoding encoding)
        {
            using (var sr = new StreamReader(respStream, encoding))
            {
                return await sr.ReadToEndAsync();
            }
        }
    }
}
