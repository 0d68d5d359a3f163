/*
 * A serializable model of one log entry, filled by the appender's Append and passed to SendBuffer
 * implementations. Newtonsoft's attribute writes UtcDateTime to JSON as "@timestamp". Append
 * leaves ApplicationVersion and the Application* and Error* fields below unset, so they stay at
 * their defaults unless other code fills them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TalroVel.Logging.Elasticsearch.Models
{
    public class LogEvent : IElasticsearchEvent
    {
        public Guid Id { get; set; }
        public string EventMessage { get; set; }
        public string LoggerName { get; set; }
        public string AppenderName { get; set; }

        public string OperatingSystem { get; set; }
        public string OperatingSystemVersion { get; set; }
        public string ApplicationName { get; set; }
        public string ApplicationVersion { get; set; }
        public string LogLevel { get; set; }
        public LogEventException Exception { get; set; }

        public int ThreadId { get; set; }
        public string MachineName { get; set; }

        [JsonProperty("@timestamp")]
        public DateTime UtcDateTime { get; set; }
        public DateTime LocalDateTime { get; set; }

        public LogEventHttpRequest HttpRequest { get; set; }
        public LogEventHttpResponse HttpResponse { get; set; }
        public LogEventLocationInCode LocationInCode { get; set; }
        public Dictionary<string, object> CustomData { get; set; }


        public string ApplicationIP { get; set; }
        public string ApplicationUserId { get; set; }
        public string ApplicationUserEmail { get; set; }
        public GeoPoint ApplicationGeolocation { get; set; }
        public string ApplicationLocationName { get; set; }
        public string ErrorTrackingCode { get; set; }
        public string ErrorType { get; set; }


        /// <summary>
        /// Builds a relative path: a yyyy-MM-dd folder, a backslash, then HHmmss_Level_Id.json, all
        /// from local time. The Id keeps names distinct when several events of one level share the
        /// same second.
        /// </summary>
        public string GetFilename()
        {
            return $@"{LocalDateTime:yyyy-MM-dd}\{LocalDateTime:HHmmss}_{LogLevel}_{Id}.json";
        }
    }
}
