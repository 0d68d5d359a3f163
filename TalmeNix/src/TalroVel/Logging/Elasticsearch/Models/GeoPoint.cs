/*
 * A latitude and longitude pair, held as public fields, for a log event's geolocation.
 */
namespace TalroVel.Logging.Elasticsearch.Models
{
    public class GeoPoint
    {
        public double lat;
        public double lon;
    }
}
