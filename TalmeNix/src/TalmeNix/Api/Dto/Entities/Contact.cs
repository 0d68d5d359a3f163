/*
 * Holds one address-book contact with its id, name, email and the groups it belongs to.
 */
using System.Collections.Generic;

namespace TalmeNix.Api.Dto.Entities
{
	public class Contact
	{
		public string contactid { get; set; }
        public string name { get; set; }
		public string email { get; set; }
        public List<ContactGroup> groups = new List<ContactGroup>();
	}
}
