/*
 * Records one download of a file: time, IP and location, email, speed and file size.
 */
namespace TalmeNix.Api.Dto.Entities
{
    public class Download
    {
        public long downloaddate;
        public string ip;
        public string email;
        public string location;
        public string locationurl;
        public int? kBps;
        public string filename;
        public long? filesize;
    }
}
