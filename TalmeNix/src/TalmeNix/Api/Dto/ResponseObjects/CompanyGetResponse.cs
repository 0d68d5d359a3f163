using TalmeNix.Api.Dto.Entities;

namespace TalmeNix.Api.Dto.ResponseObjects
{
    /// <summary>
    /// Response wrapping one company, created empty by default.
    /// </summary>
    public class CompanyGetResponse : BaseResponse
    {
        /// <summary>
        /// Holds the complete Company returned from the API
        /// </summary>
        public Company company = new Company();
    }
}
