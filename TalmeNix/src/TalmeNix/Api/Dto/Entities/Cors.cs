namespace TalmeNix.Api.Dto.Entities
{
    /// <summary>
    /// A single CORS key and associated domain
    /// </summary>
    public class Cors
    {
        public string domain;
        public string key;
    }
}
