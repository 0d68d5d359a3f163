/*
 * Exercises the static Http helpers of TalroVel.Communication and TalmeNix.Communication against
 * two servers. The service started by StandIn answers real API calls, and a TestListener owned by
 * each test instance runs Answer, which picks a fixed behaviour by request path. A new listener on
 * a free port is made for each test and disposed afterwards, so its Requests counter counts only
 * that test's calls. Together the tests cover form and JSON posts, gzip in both directions,
 * redirects, basic auth, cancellation, retry counts, error replies raised as DorvelixApiException,
 * status code handling and the masking of secrets in URLs.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TalroVel;
using TalroVel.Api;
using Xunit;
using static Tests.ConnectorTests;
using TalmeHttp = TalmeNix.Communication.Http;
using TalroHttp = TalroVel.Communication.Http;

namespace Tests
{
    /// <summary>
    /// The HTTP helpers of both namespaces, against the stand-in and against a listener of the test's own.
    /// </summary>
    public class HttpTests : IDisposable
    {
        /// <summary>
        /// Computed once from the login method and the Local environment; the redirect paths point
        /// here so a redirected post reaches a real login.
        /// </summary>
        private static readonly string LoginUrl = PublicCommonConst.GetUrl(PublicCommonConst.DorvelixApiMethod.ApiAuthenticationLogin, Local);
        private static readonly NameValueCollection Credentials = new NameValueCollection { { "username", Anna }, { "password", AnnaPassword } };
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own listener and
        /// request count.
        /// </summary>
        private readonly TestListener _listener = new TestListener(Answer);

        public HttpTests()
        {
            StandIn.Start();
        }

        public void Dispose()
        {
            _listener.Dispose();
        }

        /// <summary>
        /// /echo gives back the content type and the (gunzipped) body; /moved and /found send to the
        /// stand-in's login; /see-other answers 303; /slow after a second; /auth gives back the
        /// Authorization and Accept-Encoding headers; /api-error an error reply; anything else fails with 500.
        /// </summary>
        private static void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            string reply;
            switch (request.Url.AbsolutePath)
            {
                case "/echo":
                    // The body is unzipped when the post says it is gzip, so /echo returns the
                    // same text for plain and packed posts.
                    var body = request.Headers["Content-Encoding"] == "gzip" ? new GZipStream(request.InputStream, CompressionMode.Decompress) : request.InputStream;
                    reply = request.ContentType + "|" + new StreamReader(body).ReadToEnd();
                    break;
                case "/moved":
                case "/found":
                    // Only a status and a Location header are set, and the listener thread closes
                    // the response after this handler returns.
                    response.StatusCode = request.Url.AbsolutePath == "/moved" ? 301 : 302;
                    response.AddHeader("Location", LoginUrl);
                    return;
                case "/see-other":
                    response.StatusCode = 303;
                    reply = "elsewhere";
                    break;
                case "/slow":
                    Thread.Sleep(1000);
                    reply = "late";
                    break;
                case "/auth":
                    reply = request.Headers["Authorization"] + "|" + request.Headers["Accept-Encoding"];
                    break;
                case "/api-error":
                    response.StatusCode = 400;
                    // The body has the API's error shape, with responsestatus and errormessage,
                    // sent with status 400.
                    reply = "{\"responsestatus\":\"InputParameterMissing\",\"errormessage\":\"Give it\"}";
                    break;
                default:
                    // Any other path, such as /fail and /pwfail, gets a 500 with a plain text
                    // body.
                    response.StatusCode = 500;
                    reply = "broken";
                    break;
            }
            var bytes = Encoding.UTF8.GetBytes(reply);
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reads the reply as a TalmeNix login response, so a null token means the reply was not a
        /// successful login.
        /// </summary>
        private static string TokenIn(string loginReply)
        {
            return loginReply.DeserializeJson<TalmeNix.Api.Dto.ResponseObjects.LoginResponse>().logintoken;
        }

        [Fact]
        public async Task PostsFormsAndJsonPlainOrGzippedAndFollowsRedirects()
        {
            // The service accepts a gzip-packed form post, because a token still comes back.
            Assert.NotNull(TokenIn(TalroHttp.Post(LoginUrl, Credentials, gzip: true)));
            Assert.NotNull(TokenIn(await TalroHttp.PostAsync(LoginUrl, Credentials)));
            Assert.NotNull(TokenIn(TalmeHttp.Post(LoginUrl, Credentials)));
            // Passing json sends the text as is, with the JSON content type and UTF-8 charset.
            Assert.Equal("application/json; charset=utf-8|{\"a\":1}", TalroHttp.Post(_listener.Url + "echo", json: "{\"a\":1}"));
            Assert.Equal("application/json; charset=utf-8|{\"a\":2}", await TalroHttp.PostAsync(_listener.Url + "echo", json: "{\"a\":2}", gzip: true));
            // Form values are URL-encoded: the space becomes "+", "&" becomes "%26", and the empty
            // value is kept as "b=".
            Assert.Equal("application/x-www-form-urlencoded; charset=utf-8|a=1+%26&b=", TalroHttp.Post(_listener.Url + "echo", new NameValueCollection { { "a", "1 &" }, { "b", "" } }));

            // A 301 and a 302 are followed and the credentials still reach the login, because a
            // token comes back.
            Assert.NotNull(TokenIn(TalroHttp.Post(_listener.Url + "moved", Credentials)));
            Assert.NotNull(TokenIn(await TalroHttp.PostAsync(_listener.Url + "found", Credentials)));
        }

        [Fact]
        public async Task GetsWithBasicAuthGzipAndCancellation()
        {
            // The Authorization header uses the Basic scheme built from "u" and "p", and
            // acceptGzip adds gzip to Accept-Encoding.
            Assert.Equal("Basic dTpw|gzip", TalroHttp.Get(_listener.Url + "auth", username: "u", password: "p", acceptGzip: true));
            // The stand-in packs its reply when asked to.
            var userGet = PublicCommonConst.GetUrl(PublicCommonConst.DorvelixApiMethod.ApiUserGet, Local) + "?logintoken=" + Login(Anna, AnnaPassword);
            Assert.Contains(Anna, TalroHttp.Get(userGet, acceptGzip: true));
            // Without acceptGzip no Accept-Encoding value is sent, so only the part before "|" is
            // filled in.
            Assert.Equal("Basic dTpw|", TalmeHttp.Get(_listener.Url + "auth", username: "u", password: "p"));
            var init = TalroVel.Connector.ApiTransferInitialize.Invoke(null, "guest@example.com", "kari@example.com", "Blåbær", env: Local);
            // The non-ASCII subject comes back unchanged, so the reply is read as UTF-8.
            Assert.Contains("Blåbær", TalmeHttp.Get(PublicCommonConst.GetUrl(PublicCommonConst.DorvelixApiMethod.ApiTransferGet, Local) + "?transferid=" + init.transferid));
            Assert.Equal("|gzip", await TalroHttp.GetAsync(_listener.Url + "auth", acceptGzip: true, cancelToken: CancellationToken.None));
            // A token that is already cancelled makes GetAsync return null without throwing.
            Assert.Null(await TalroHttp.GetAsync(_listener.Url + "slow", cancelToken: new CancellationToken(true)));
        }

        [Fact]
        public async Task RetriesFailuresWithoutAnApiReplyThenThrows()
        {
            // A 500 without an API error body is retried and ends in a WebException; a wait of 0
            // keeps the retries fast.
            Assert.Throws<WebException>(() => TalroHttp.Post(_listener.Url + "fail", Credentials, maxRetryAttempts: 2, waitTimeBetween: 0));
            await Assert.ThrowsAsync<WebException>(() => TalroHttp.GetAsync(_listener.Url + "fail", 2, waitTimeBetween: 0));
            var talme = Assert.Throws<WebException>(() => TalmeHttp.Get(_listener.Url + "pwfail?a=1&pw=secret", 2, waitTimeBetween: 0));
            // 9 is the total number of requests made by the three failing calls, so any change in
            // retry counting shows up here.
            Assert.Equal(9, _listener.Requests);
            // The TalmeNix message shows the pw value in square brackets, not replaced with
            // asterisks.
            Assert.Equal("Invoking '" + _listener.Url + "pwfail?a=1&pw=[secret]' failed after 2 attempts.", talme.Message);
        }

        [Fact]
        public void ApiErrorRepliesThrowAtOnceWithTheMaskedUrl()
        {
            // An API error body makes the helper throw at once, with logintoken masked in the
            // recorded URL and the error message in data.
            var error = Assert.Throws<DorvelixApiException>(() => TalroHttp.Get(_listener.Url + "api-error?logintoken=t&b=1", waitTimeBetween: 0));
            Assert.Equal(DorvelixStatusEnum.InputParameterMissing, error.Status);
            Assert.Equal(_listener.Url + "api-error?logintoken=******&b=1", error.Response.url);
            Assert.Equal("Give it", error.Response.data);
            Assert.Equal("Give it", Assert.Throws<DorvelixApiException>(() => TalmeHttp.Post(_listener.Url + "api-error", null, waitTimeBetween: 0)).DorvelixErrorMessage);
            // Two requests for two calls shows that API errors are never retried.
            Assert.Equal(2, _listener.Requests);
        }

        [Fact]
        public void ThrowsOnOtherThanSuccessOnlyWhenAsked()
        {
            // A 303 is not followed, and by default its body is returned like a success.
            Assert.Equal("elsewhere", TalroHttp.Post(_listener.Url + "see-other", Credentials));
            // With no retries and throwOnDifferentThanSuccessStatusCode set, the 303 becomes a
            // WebException wrapping the status error.
            var error = Assert.Throws<WebException>(() => TalroHttp.Post(_listener.Url + "see-other", Credentials, maxRetryAttempts: 0, throwOnDifferentThanSuccessStatusCode: true));
            Assert.StartsWith("Throwing on different than success status code", error.InnerException.Message);
        }

        [Fact]
        public void UploadsWholeFilesThatDownloadBytesReadsBack()
        {
            // A guest transfer, started without a login, gives the transfer URL, id and key that
            // the uploads need.
            var init = TalroVel.Connector.ApiTransferInitialize.Invoke(null, "guest@example.com", "kari@example.com", env: Local);
            var contents = new[] { "first file", "second file" };
            for (var i = 0; i < 2; i++)
            {
                var path = Path.GetTempFileName();
                File.WriteAllText(path, contents[i]);
                var query = new NameValueCollection
                {
                    { "thefilename", "file" + i }, { "totalsize", contents[i].Length.ToString() }, { "fileid", "whole" + i },
                    { "transferid", init.transferid }, { "transferkey", init.transferkey },
                    { "md5", WebUtility.UrlEncode(PublicCommonUtil.MD5(Encoding.UTF8.GetBytes(contents[i]))) }
                };
                // The first file goes through TalroVel and the second through TalmeNix, so both
                // UploadFile helpers are checked.
                if (i == 0)
                    TalroHttp.UploadFile(path, init.transferurl, query);
                else
                    TalmeHttp.UploadFile(path, init.transferurl, query);
                File.Delete(path);
            }
            // Sorting by file name puts file0 before file1, matching the order of contents.
            var files = TalroVel.Connector.ApiTransferGet.Invoke(init.transferid, env: Local).transfer.files.OrderBy(f => f.filename);
            Assert.Equal(contents, files.Select(f => Encoding.UTF8.GetString(TalroHttp.DownloadBytes(f.downloadurl))));
        }

        [Fact]
        public void MasksPasswordsAndTokensInUrls()
        {
            // Every pw, password and logintoken value is replaced with six asterisks, and the
            // other parameters stay as they were.
            Assert.Equal("https://x/a?user=u&pw=******&password=******&logintoken=******&b=1",
                TalroHttp.MaskPassword("https://x/a?user=u&pw=one&password=two&logintoken=three&b=1"));
            // A URL with nothing to mask comes back unchanged.
            Assert.Equal("https://x/a?user=u", TalroHttp.MaskPassword("https://x/a?user=u"));
        }
    }
}
