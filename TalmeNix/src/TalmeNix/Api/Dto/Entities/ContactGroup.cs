/*
 * Holds a named contact group, its contact count and its contacts; it and Contact refer to each
 * other.
 */
using System.Collections.Generic;

namespace TalmeNix.Api.Dto.Entities
{
	public class ContactGroup
	{
	    public string contactgroupid { get; set; }
		public string contactgroupname { get; set; }
		public int numberofcontacts { get; set; }
        public List<Contact> contacts = new List<Contact>();
	}
}
