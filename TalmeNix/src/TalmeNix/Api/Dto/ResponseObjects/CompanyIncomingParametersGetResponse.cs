/*
 * API response with what an incoming-transfer page needs: page text, company name, logo URL,
 * default receiver email, confirmation page, recipients and custom fields.
 */
using System.Collections.Generic;
using TalmeNix.Api.Dto.Entities;

namespace TalmeNix.Api.Dto.ResponseObjects
{
    public class CompanyIncomingParametersGetResponse : BaseResponse
    {
        public string textonincomingpage;
        public string name;
        public string logourl;
        public string defaultreceiveremail;
        public string customconfirmationpage;
        public List<Person> recipients = new List<Person>();
        public List<CustomField> customfields = new List<CustomField>();
    }

    /// <summary>
    /// A recipient as name and email.
    /// </summary>
    public class Person
    {
        public string name;
        public string email;
    }
}
