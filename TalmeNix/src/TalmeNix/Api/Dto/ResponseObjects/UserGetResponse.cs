using TalmeNix.Api.Dto.Entities;

namespace TalmeNix.Api.Dto.ResponseObjects
{
    /// <summary>
    /// Holds an user
    /// </summary>
    public class UserGetResponse : BaseResponse
    {
        public User user = new User();
    }
}
