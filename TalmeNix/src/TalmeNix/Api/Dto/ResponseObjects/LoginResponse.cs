/*
 * API response carrying the login token that later calls send as logintoken.
 */
namespace TalmeNix.Api.Dto.ResponseObjects
{
    public class LoginResponse : BaseResponse
    {
        public string logintoken;
    }
}
