/*
 * API response carrying the captcha choices, plus the status fields from BaseResponse.
 */
using System.Collections.Generic;
using TalmeNix.Api.Dto.Entities;

namespace TalmeNix.Api.Dto.ResponseObjects
{
    public class CaptchaAlternativesResponse : BaseResponse
    {
        public List<CaptchaAlternative> captchaalternatives = new List<CaptchaAlternative>();
    }
}
