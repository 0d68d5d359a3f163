/*
 * API response to completing a transfer, carrying its download URL.
 */
namespace TalmeNix.Api.Dto.ResponseObjects
{
    public class CompleteResponse : BaseResponse
    {
        public string downloadurl;
    }
}
