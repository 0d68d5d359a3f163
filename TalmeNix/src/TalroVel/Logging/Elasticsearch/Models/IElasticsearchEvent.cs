namespace TalroVel.Logging.Elasticsearch.Models
{
    /// <summary>
    /// Marks a document that the appender hands on for the search store.
    /// </summary>
    public interface IElasticsearchEvent
    {
    }
}
