/*
 * API response listing contact groups, starting as an empty list.
 */
using System.Collections.Generic;
using TalmeNix.Api.Dto.Entities;

namespace TalmeNix.Api.Dto.ResponseObjects
{
	public class ContactGroupGetResponse : BaseResponse
	{
        public List<ContactGroup> groups = new List<ContactGroup>();
	}
}
