/*
 * API response giving how many contacts one call added.
 */
namespace TalmeNix.Api.Dto.ResponseObjects
{
    public class ContactAddMultipleResponse : BaseResponse
    {
        public int count { get; set; }
    }
}
