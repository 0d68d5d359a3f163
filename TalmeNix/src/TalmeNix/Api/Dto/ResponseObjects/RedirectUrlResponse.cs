/*
 * API response carrying a single URL to redirect to.
 */
namespace TalmeNix.Api.Dto.ResponseObjects
{
    public class RedirectUrlResponse : BaseResponse
    {
        public string redirecturl;
    }
}
