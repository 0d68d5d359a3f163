/*
 * Describes a membership plan: name, billing interval, currency, price, licence count and licence
 * price.
 */
namespace TalmeNix.Api.Dto.Entities
{
    public class Subscription
    {
        public string currency;
        public string interval;
        public string membershipname;
        public decimal price;
        public int licencecount;
        public decimal licenseprice;
    }
}
