/*
 * Holds one user's account: limits on downloads, days and transfer size, default send settings,
 * profile details, company link, credits, rights and subscription.
 */
namespace TalmeNix.Api.Dto.Entities
{
    public class User
    {
        public int maxdownloads;
        public int maxdays;
        public long maxtransfersize;
        public string membershipname;
        public string name;
        public string email;
        public bool defaultnotify;
        public int defaultdays;
        public string mobilephone;
        public string signature;
        public bool defaultconfirmation;
        public string defaultsubject;
        public string country;
        public int defaultdownloads;
        public bool? newsletter;
        public long created;
        public bool cansend;
        public int? remainingcredits;
        public bool expired;
        public string companyname;
        public string companyid;
        public bool? admin;
        public bool? forcepasswordonincoming;
        public bool? canreceivefiles;
        /// <summary>
        /// Unlike the list fields in other entities, this is not initialized and stays null until
        /// set.
        /// </summary>
        public Subscription subscription;
    }
}
