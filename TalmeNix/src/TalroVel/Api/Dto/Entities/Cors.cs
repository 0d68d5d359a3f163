/*
 * Holds one domain paired with a key, both public string fields.
 */
namespace TalroVel.Api.Dto.Entities
{
    public class Cors
    {
        public string domain;
        public string key;
    }
}
