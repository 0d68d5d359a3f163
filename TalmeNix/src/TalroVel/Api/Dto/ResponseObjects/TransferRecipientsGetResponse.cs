using System.Collections.Generic;

namespace TalroVel.Api.Dto.ResponseObjects
{
    /// <summary>
    /// Reply listing each recipient of a transfer with the recipient's own download link.
    /// </summary>
    public class TransferRecipientsGetResponse : BaseResponse
    {
        public List<TransferRecipient> recipients = new List<TransferRecipient>();
    }

    public class TransferRecipient
    {
        public string email;
        public string downloadlink;
    }
}
