/*
 * API response telling whether a user with the checked email exists.
 */
namespace TalmeNix.Api.Dto.ResponseObjects
{
    public class CheckEmailResponse : BaseResponse
    {
        public bool userexists;
    }
}
