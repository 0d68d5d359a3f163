namespace TalroVel.Api.Dto.ResponseObjects
{
    /// <summary>
    /// Reply to a sign-in through Azure or Google, carrying the token used by later calls.
    /// </summary>
    public class LoginSsoResponse : BaseResponse
    {
        public string logintoken;
    }
}
