/*
 * Result of starting a transfer: its id, key, URL, IP and UDP port.
 */
namespace TalmeNix.Api.Dto.ResponseObjects
{
    public class InitializeResponse : BaseResponse
    {
        public string transferid;
        public string transferkey;
        public string transferurl;
        public string transferip;
        public int udpport;
    }
}
