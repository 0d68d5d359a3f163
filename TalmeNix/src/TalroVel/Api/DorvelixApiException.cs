using System;

namespace TalroVel.Api
{
    /// <summary>
    /// An error reply of the Dorvelix API, or an error raised in its name.
    /// </summary>
    public class DorvelixApiException : Exception
    {
        public DorvelixStatusEnum Status { get; private set; }
        public string DorvelixErrorMessage { get; private set; }

        /// <summary>
        /// The reply that TalroVel's Http parsed, with its url and data set; null otherwise.
        /// </summary>
        public BaseResponse Response { get; private set; }

        public DorvelixApiException(DorvelixStatusEnum status, string message) : base(message)
        {
            Status = status;
            DorvelixErrorMessage = message;
        }

        public DorvelixApiException(BaseResponse response) : this(ParseStatus(response.responsestatus), response.errormessage)
        {
            Response = response;
        }

        public DorvelixApiException(TalmeNix.Api.BaseResponse response) : this(ParseStatus(response.responsestatus), response.errormessage)
        {
        }

        private static DorvelixStatusEnum ParseStatus(string responsestatus)
        {
            DorvelixStatusEnum status;
            return Enum.TryParse(responsestatus, true, out status) ? status : DorvelixStatusEnum.UnknownError;
        }
    }
}
