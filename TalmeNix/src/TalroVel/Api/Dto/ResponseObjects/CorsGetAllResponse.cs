/*
 * Response whose list of domain and key pairs starts empty, not null.
 */
using TalroVel.Api.Dto.Entities;
using System.Collections.Generic;

namespace TalroVel.Api.Dto.ResponseObjects
{
    public class CorsGetAllResponse : BaseResponse
    {
        public List<Cors> domainsAndKeys = new List<Cors>();
    }
}
