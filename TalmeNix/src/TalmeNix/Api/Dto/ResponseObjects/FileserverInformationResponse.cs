/*
 * API response with a fileserver's used, total and free bytes and disk queue.
 */
namespace TalmeNix.Api.Dto.ResponseObjects
{
    public class FileserverInformationResponse : BaseResponse
    {
        public ulong usedbytes;
        public ulong totalbytes;
        public ulong freebytes;
        public float diskqueue;
    }

}
