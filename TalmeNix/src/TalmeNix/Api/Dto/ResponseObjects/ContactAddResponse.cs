/*
 * API response carrying the contact just added; null until set.
 */
using TalmeNix.Api.Dto.Entities;

namespace TalmeNix.Api.Dto.ResponseObjects
{
	public class ContactAddResponse : BaseResponse
	{
		public Contact contact { get; set; }
	}
}
