/*
 * A serializable copy of an exception's type name, message and stack trace, nesting inner
 * exceptions to any depth.
 */
using System;

namespace TalroVel.Logging.Elasticsearch.Models
{
    public class LogEventException
    {
        public string Type { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
        public LogEventException InnerException { get; set; }
    }
}
