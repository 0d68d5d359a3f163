/*
 * API response listing received transfers; the readonly field keeps its list, though items can be
 * added.
 */
using TalmeNix.Api.Dto.Entities;
using System.Collections.Generic;

namespace TalmeNix.Api.Dto.ResponseObjects
{
    public class TransferReceivedGetResponse : BaseResponse
    {
        public readonly List<Transfer> transfers = new List<Transfer>();
    }
}
