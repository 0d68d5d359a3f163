/*
 * API response carrying the contact group just added.
 */
using TalmeNix.Api.Dto.Entities;

namespace TalmeNix.Api.Dto.ResponseObjects
{
	public class ContactGroupAddResponse : BaseResponse
	{
		public ContactGroup group { get; set; }
	}
}
