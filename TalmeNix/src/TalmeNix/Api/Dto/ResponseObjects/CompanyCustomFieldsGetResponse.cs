/*
 * API response listing a company's custom fields, starting as an empty list.
 */
using System.Collections.Generic;
using TalmeNix.Api.Dto.Entities;

namespace TalmeNix.Api.Dto.ResponseObjects
{
    public class CompanyCustomFieldsGetResponse : BaseResponse
    {
        public List<CustomField> customfields = new List<CustomField>();
    }
}
