/*
 * Calls the API connector classes of both the TalroVel and TalmeNix namespaces against the local
 * service that StandIn starts, then checks what the service sends back. Each test instance calls
 * StandIn.Start, but the service itself starts only once, in StandIn's static constructor. Every
 * test shares that one service, so contacts and transfers written by one test can be seen by the
 * others. Tests that expect exact lists use a user and recipients for which no other test in these
 * files writes that kind of data. The Local constant, the user constants and Login are public so
 * HttpTests and UploadTests can reach them through a static using.
 */
using System;
using System.Diagnostics;
using System.Linq;
using TalroVel.Api;
using Xunit;
using static TalroVel.PublicCommonConst;
using Talme = TalmeNix.Connector;
using Talro = TalroVel.Connector;

namespace Tests
{
    /// <summary>
    /// The API connectors of both namespaces against the stand-in service.
    /// </summary>
    public class ConnectorTests
    {
        /// <summary>
        /// The Local environment is the one whose URLs point at the service started by StandIn.
        /// </summary>
        public const DorvelixEnvironment Local = DorvelixEnvironment.Local;
        public const string Anna = "anna.berg@example.com", AnnaPassword = "Anna-Secret-1";
        private const string Ola = "ola.nordmann@example.com", OlaPassword = "Ola-Secret-2";

        public ConnectorTests()
        {
            StandIn.Start();
        }

        /// <summary>
        /// Logs in with a password through the TalroVel connector and returns only the login token.
        /// </summary>
        public static string Login(string user, string password)
        {
            return Talro.ApiAuthenticationLogin.Invoke(user, password, env: Local).logintoken;
        }

        [Fact]
        public void LogsInByPasswordOrTokenAndGetsTheUser()
        {
            var token = Login(Anna, AnnaPassword);
            // Logging in again with only the token returns that same token.
            Assert.Equal(token, Talro.ApiAuthenticationLogin.Invoke(token, env: Local).logintoken);
            // The TalmeNix login takes the environment as a positional argument, not as a named
            // one.
            var talmeToken = Talme.ApiAuthenticationLogin.Invoke(Anna, AnnaPassword, Local).logintoken;
            Assert.Equal(talmeToken, Talme.ApiAuthenticationLogin.Invoke(talmeToken, Local).logintoken);

            Assert.Equal("Anna Berg", Talro.ApiUserGet.Invoke(token, env: Local).user.name);
            var user = Talme.ApiUserGet.Invoke(talmeToken, env: Local).user;
            Assert.Equal(Anna, user.email);
            // The maxdays value of 30 is the one the service holds for this user.
            Assert.Equal(30, user.maxdays);
        }

        [Fact]
        public void LogsInThroughAzureAndGoogle()
        {
            // Both external sign-in calls take this user's address and return a token for the same
            // user, as the name checks below show.
            var azure = Talro.ApiAuthenticationLoginAzure.Invoke("access-token", Ola, env: Local).logintoken;
            var google = Talro.ApiAuthenticationLoginGoogle.Invoke(Ola, "http://localhost/", env: Local).logintoken;
            Assert.Equal("Ola Nordmann", Talro.ApiUserGet.Invoke(azure, env: Local).user.name);
            Assert.Equal("Ola Nordmann", Talro.ApiUserGet.Invoke(google, env: Local).user.name);
        }

        [Fact]
        public void AddsListsAndUpdatesContacts()
        {
            var token = Login(Ola, OlaPassword);
            // The added contact is kept so it can be updated by its contactid.
            var kari = Talro.ApiContactsAdd.Invoke(token, "kari@example.com", "Kari", env: Local).contact;
            // The fourth argument adds a phone number.
            Talro.ApiContactsAdd.Invoke(token, "per@example.com", "Per", "+4799999999", env: Local);
            Talro.ApiContactsUpdate.Invoke(token, kari.contactid, "kari.n@example.com", "Kari N", env: Local);

            var contacts = Talro.ApiContactsGet.Invoke(token, env: Local).contacts;
            // The order follows the adds, and the update changed the first contact in place
            // instead of adding a third.
            Assert.Equal(new[] { "Kari N", "Per" }, contacts.Select(c => c.name));
            // The TalmeNix connector reads the same contacts with a token from the TalroVel login.
            Assert.Equal(new[] { "kari.n@example.com", "per@example.com" }, Talme.ApiContactsGet.Invoke(token, env: Local).contacts.Select(c => c.email));
        }

        [Fact]
        public void StartsCompletesAndCancelsTransfers()
        {
            var token = Login(Anna, AnnaPassword);
            var sent = Talro.ApiTransferInitialize.Invoke(token, Anna, "kari@example.com", "Plans", env: Local);
            // A null token starts a transfer without a login, using the given sender address.
            var guest = Talme.ApiTransferInitialize.Invoke(null, "guest@example.com", "kari@example.com", "Guest", env: Local);

            // Completing returns a download URL that ends with the transfer's id.
            Assert.EndsWith("/" + sent.transferid, Talro.ApiTransferComplete.Invoke(sent.transferid, sent.transferkey, env: Local).downloadurl);
            Assert.EndsWith("/" + guest.transferid, Talme.ApiTransferComplete.Invoke(guest.transferid, guest.transferkey, env: Local).downloadurl);
            // A transfer started through TalroVel can be read through TalmeNix.
            Assert.Equal("Complete", Talme.ApiTransferGet.Invoke(sent.transferid, env: Local).transfer.status);

            Assert.Equal("OK", Talro.ApiTransferCancel.Invoke(sent.transferid, sent.transferkey, env: Local).responsestatus);
            Talme.ApiTransferCancel.Invoke(guest.transferid, guest.transferkey, env: Local);
            // Cancelling moves even a completed transfer to Cancelled.
            Assert.Equal("Cancelled", Talme.ApiTransferGet.Invoke(sent.transferid, env: Local).transfer.status);
            Assert.Equal("Cancelled", Talme.ApiTransferGet.Invoke(guest.transferid, env: Local).transfer.status);
        }

        [Fact]
        public void ReadsATransferWithItsPasswordAndEditsIt()
        {
            var token = Login(Anna, AnnaPassword);
            // The recipients are one string split on the semicolon, and "s3cret" is the password
            // that reads need from now on.
            var init = Talro.ApiTransferInitialize.Invoke(token, Anna, "kari@example.com;per@example.com", "Draft", "Text", "s3cret", 3, env: Local);
            // A read without the password fails with the service's message and is not retried.
            var refused = Assert.Throws<DorvelixApiException>(() => Talme.ApiTransferGet.Invoke(init.transferid, env: Local));
            Assert.Equal("The transfer asks for its password", refused.DorvelixErrorMessage);

            // The update changes the subject, days, notify flag and compressed file status, and
            // leaves message and recipients as they were.
            Talro.ApiTransferUpdate.Invoke(token, init.transferid, "Final", days: 10, notify: false, compressedFileStatus: 2, env: Local);
            var transfer = Talro.ApiTransferGet.Invoke(init.transferid, password: "s3cret", env: Local).transfer;
            // compressedfilestatus comes back as the string "2".
            Assert.Equal(new[] { "Final", "Text", "2" }, new[] { transfer.subject, transfer.message, transfer.compressedfilestatus });
            Assert.Equal(new[] { "kari@example.com", "per@example.com" }, transfer.to);
            Assert.False(transfer.notify);
            // Dates are in milliseconds, so 10 days is 10 × 86,400,000 = 864,000,000 between
            // sending and expiry.
            Assert.Equal(10 * 86400000L, transfer.expiredate - transfer.sentdate);
        }

        [Fact]
        public void ListsSentAndReceivedTransfers()
        {
            var ola = Login(Ola, OlaPassword);
            var anna = Login(Anna, AnnaPassword);
            // Taking the time before both sends lets the received query below include both
            // transfers.
            var before = DateTime.Now;
            // A transfer with 0 days has already expired, so it is listed only when getExpired is
            // set.
            Talro.ApiTransferInitialize.Invoke(ola, Ola, Anna, "Old", days: 0, env: Local);
            Talro.ApiTransferInitialize.Invoke(ola, Ola, Anna, "New", days: 5, env: Local);

            Assert.Equal(new[] { "New" }, Talme.ApiTransferSentGet.Invoke(ola, env: Local).transfers.Select(t => t.subject));
            Assert.Equal(new[] { "Old", "New" }, Talme.ApiTransferSentGet.Invoke(ola, getExpired: true, env: Local).transfers.Select(t => t.subject));
            // getForAllUsers lets this user see transfers that another user sent.
            Assert.Contains("New", Talme.ApiTransferSentGet.Invoke(anna, getForAllUsers: true, env: Local).transfers.Select(t => t.subject));
            // Without getForAllUsers, even with expired ones included, only this user's own sent
            // transfers are listed.
            Assert.DoesNotContain(Talme.ApiTransferSentGet.Invoke(anna, getExpired: true, env: Local).transfers, t => t.from == Ola);

            Assert.Equal(new[] { "Old", "New" }, Talme.ApiTransferReceivedGet.Invoke(anna, from: before, env: Local).transfers.Select(t => t.subject));
            // A start time one minute ahead matches nothing.
            Assert.Empty(Talme.ApiTransferReceivedGet.Invoke(anna, from: DateTime.Now.AddMinutes(1), env: Local).transfers);
            Assert.NotEmpty(Talme.ApiTransferReceivedGet.Invoke(ola, true, DateTime.Now.AddMinutes(-1), env: Local).transfers);
        }

        [Fact]
        public void ApiErrorsRaiseDorvelixApiExceptionAtOnceFromBothHttpClasses()
        {
            // The elapsed time shows that no call below waited before a retry.
            var watch = Stopwatch.StartNew();
            var wrong = Assert.Throws<DorvelixApiException>(() => Talro.ApiAuthenticationLogin.Invoke(Anna, "wrong", env: Local));
            // Response keeps the raw responsestatus text, while Status for this reply is
            // UnknownError.
            Assert.Equal("InvalidLogin", wrong.Response.responsestatus);
            Assert.Equal("Wrong user name or password", wrong.DorvelixErrorMessage);
            Assert.Equal(DorvelixStatusEnum.UnknownError, wrong.Status);
            Assert.Equal("Wrong user name or password", Assert.Throws<DorvelixApiException>(() => Talme.ApiAuthenticationLogin.Invoke(Anna, "wrong", Local)).DorvelixErrorMessage);

            // An empty password counts as a missing parameter, and the message names it.
            var missing = Assert.Throws<DorvelixApiException>(() => Talme.ApiAuthenticationLogin.Invoke(Anna, "", Local));
            Assert.Equal(DorvelixStatusEnum.InputParameterMissing, missing.Status);
            Assert.Equal("Required parameter missing: 'password'", missing.DorvelixErrorMessage);
            // A null login token counts as a missing parameter as well.
            Assert.Equal(DorvelixStatusEnum.InputParameterMissing, Assert.Throws<DorvelixApiException>(() => Talro.ApiUserGet.Invoke(null, env: Local)).Status);
            // Each retry would wait two seconds first.
            Assert.True(watch.ElapsedMilliseconds < 2000);
        }
    }
}
