/*
 * A snapshot of the HTTP response. Headers and cookies are length-capped "key: value" lines,
 * filled only at or above the detail level.
 */
namespace TalroVel.Logging.Elasticsearch.Models
{
    public class LogEventHttpResponse
    {
        public int StatusCode { get; set; }
        public string StatusDescription { get; set; }
        public string ContentType { get; set; }
        public string ContentEncoding { get; set; }
        public string HttpResponseHeaders { get; set; }
        public string HttpResponseCookies { get; set; }
    }
}
