/*
 * API response holding language key and value pairs, empty by default.
 */
using System.Collections.Generic;
using TalmeNix.Api.Dto.Entities;

namespace TalmeNix.Api.Dto.ResponseObjects
{
    public class LanguageGetResponse : BaseResponse
    {
        public List<LanguageItem> language = new List<LanguageItem>();
    }
}
