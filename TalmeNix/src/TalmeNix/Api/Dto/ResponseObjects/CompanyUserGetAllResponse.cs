/*
 * API response listing all users of a company, empty by default.
 */
using System.Collections.Generic;
using TalmeNix.Api.Dto.Entities;

namespace TalmeNix.Api.Dto.ResponseObjects
{
    public class CompanyUserGetAllResponse : BaseResponse
    {
        public List<User> users = new List<User>();
    }
}
