/*
 * Caller file, class, method and line as log4net reports them. The line is kept as text.
 */
namespace TalroVel.Logging.Elasticsearch.Models
{
    public class LogEventLocationInCode
    {
        public string FileName { get; set; }
        public string ClassName { get; set; }
        public string MethodName { get; set; }
        public string LineNumber { get; set; }
    }
}
