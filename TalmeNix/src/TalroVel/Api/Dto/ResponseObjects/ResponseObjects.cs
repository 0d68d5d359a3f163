/*
 * Reply types for the service API, each adding the fields one call returns. Most derive from
 * BaseResponse directly, AddLicensesResponse builds on RedirectUrlResponse, and CompanyStatsUser
 * is a plain row used inside CompanyStatsResponse. Warning 1591 is disabled, so these public
 * members compile without XML doc comments. Collection fields created with new lists come out
 * empty rather than null when nothing fills them; fields without an initializer stay null.
 */
#pragma warning disable 1591

using System.Collections.Generic;
using System.Collections.Concurrent;

namespace TalroVel.Api.Dto.ResponseObjects
{
    public class AddLicensesResponse : RedirectUrlResponse
    {
        public string message;
    }

    public class AppAccountActivtaionResponse : BaseResponse
    {
        public object applerespdebug;
        public string logintoken;
    }

    public class AppSignupResponse : BaseResponse
    {
        public string subscriptionId;
    }

    public class AppStoreReceiptVerificationResponse : BaseResponse
    {
        public bool ownerMatches;
        public object appleResponse;
    }

    public class CancelAccountResponse : BaseResponse
    {
        public string cancelmessage;
        public bool asktodeletepermanent;
    }

    public class CaptchaAlternativesResponse : BaseResponse
    {
        public List<Entities.CaptchaAlternative> captchaalternatives = new List<Entities.CaptchaAlternative>();
    }

    public class CheckEmailResponse : BaseResponse
    {
        public bool userexists;
    }

    public class CompanyCustomFieldsAddResponse : BaseResponse
    {
        public Entities.CustomField customfield { get; set; }
    }

    public class CompanyCustomFieldsGetResponse : BaseResponse
    {
        public List<Entities.CustomField> customfields = new List<Entities.CustomField>();
    }

    public class CompanyGetResponse : BaseResponse
    {
        public Entities.Company company = new Entities.Company();
    }

    public class CompanyIncomingPageAddResult : BaseResponse
    {
        public Entities.IncomingPage incomingPage;
    }

    public class CompanyIncomingParametersGetResponse : BaseResponse
    {
        public string textonincomingpage;
        public string name;
        public string logourl;
        public string defaultreceiveremail;
        /// <summary>
        /// Unlike recipients and customfields below, this list has no initializer and stays null
        /// unless it is filled.
        /// </summary>
        public List<string> defaultreceiveremaillist;
        public string customconfirmationpage;
        public List<Person> recipients = new List<Person>();
        public List<Entities.CustomField> customfields = new List<Entities.CustomField>();
    }

    public class CompanyStatsResponse : BaseResponse
    {
        /// <summary>
        /// Nullable counters let a reply leave a figure unset rather than report zero.
        /// </summary>
        public long? receivedbytes;
        public long? receivedtransfers;
        public long? sentbytes;
        public long? senttransfers;
        public decimal? uploadspeed_Bps;
        public decimal? downloadspeed_Bps;

        /// <summary>
        /// None of these four lists is initialized, so each is null until the stats code assigns
        /// it.
        /// </summary>
        public List<CompanyStatsUser> top5senders;
        public List<CompanyStatsUser> top5receivers;
        public List<CompanyStatsUser> activeusers;
        public List<CompanyStatsUser> inactiveusers;
    }

    /// <summary>
    /// Not a BaseResponse, so a row carries no status or error fields of its own.
    /// </summary>
    public class CompanyStatsUser
    {
        public string id;
        public string email;
        public int sentcount;
        public int receivedcount;
        public bool active;
    }

    public class CompanyUpdateResponse : BaseResponse
    {
        public bool IntegratedDownloadScriptMissing { get; set; }

    }
}
