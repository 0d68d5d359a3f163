/*
 * API response listing the user's contacts, empty by default.
 */
using System.Collections.Generic;
using TalmeNix.Api.Dto.Entities;

namespace TalmeNix.Api.Dto.ResponseObjects
{
	public class ContactGetResponse : BaseResponse
	{
		public List<Contact> contacts = new List<Contact>();
	}
}
