/*
 * A snapshot of the HTTP request for a log event. Url, RawUrl, Path and Referrer arrive already
 * masked. Headers, QueryString, Form and Cookies are length-capped "key: value" lines and stay
 * null below the detail level.
 */
using System.Collections.Generic;

namespace TalroVel.Logging.Elasticsearch.Models
{
    public class LogEventHttpRequest
    {
        public string HttpMethod { get; set; }
        public string Url { get; set; }
        public string RawUrl { get; set; }
        public string Path { get; set; }
        public string PathInfo { get; set; }
        public long TotalBytes { get; set; }
        public string ContentType { get; set; }
        public string ContentEncoding { get; set; }
        public string CurrentExecutionFilePath { get; set; }
        public string Referrer { get; set; }

        public string Headers { get; set; }
        public string QueryString { get; set; }
        public string Form { get; set; }
        public string Cookies { get; set; }

        public string UserId { get; set; }
        /// <summary>
        /// The browser's language list as given by the request. It can be null.
        /// </summary>
        public IEnumerable<string> UserLanguages { get; set; }
        public string UserHostAddress { get; set; }
        public string UserAgent { get; set; }
    }
}
