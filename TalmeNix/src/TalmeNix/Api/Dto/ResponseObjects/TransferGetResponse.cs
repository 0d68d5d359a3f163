using TalmeNix.Api.Dto.Entities;

namespace TalmeNix.Api.Dto.ResponseObjects
{
    /// <summary>
    /// Response wrapping one transfer, which may be null.
    /// </summary>
    public class TransferGetResponse : BaseResponse
    {
        /// <summary>
        /// Holds the complete transfer returned from the API
        /// </summary>
		public Transfer transfer;
    }
}
