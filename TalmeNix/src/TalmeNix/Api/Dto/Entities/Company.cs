/*
 * Carries a company's profile as exchanged with the API: contact details, postal and invoice data,
 * branding colors and texts, licence count, expiry and custom fields.
 */
using System.Collections.Generic;

namespace TalmeNix.Api.Dto.Entities
{
    public class Company
    {
        public string id;
        public string name;
        public string website;
        public string contactemail;
        public string contactperson;
        public string contactphone;
        public string defaultreceiveremail;
        public string textonincomingtransferpage;
        public string customemailtemplate;
        public string customconfirmationpage;
        public string postaddress;
        public string streetaddress;
        public string domain;
        public string postnumber;
        public string country;
        public string invoicename;
        public string invoiceemail;
        public bool sendInvoiceByEmail;
        public string invoicereferenceperson;
        public string footertext;
        public string color1;
        public string color2;
        public int numberofuserlicences;
        public long expiredate;
        /// <summary>
        /// Starts as an empty list rather than null on a new Company.
        /// </summary>
        public List<CustomField> customfields = new List<CustomField>();
    }
}
