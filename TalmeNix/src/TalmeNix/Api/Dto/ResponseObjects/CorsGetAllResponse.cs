/*
 * API response listing every CORS domain and key pair, empty by default.
 */
using System.Collections.Generic;
using TalmeNix.Api.Dto.Entities;

namespace TalmeNix.Api.Dto.ResponseObjects
{
    public class CorsGetAllResponse : BaseResponse
    {
        public List<Cors> domainsAndKeys = new List<Cors>();
    }
}
