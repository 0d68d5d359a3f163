/*
 * API response to a subscription upgrade, carrying a redirect URL.
 */
namespace TalmeNix.Api.Dto.ResponseObjects
{
    public class SubscriptionUpgradeResponse : BaseResponse
    {
        public string redirecturl;
    }
}
