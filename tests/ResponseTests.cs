/*
 * Checks the TalmeNix BaseResponse built from an exception, along with the Contains helpers of
 * both DtoExtensions classes. BaseResponse reads the current HTTP context, which the tests set
 * through TestWorkerRequest.Enter and which Dispose clears.
 */
using System;
using System.Collections.Generic;
using System.Web;
using BaseResponse = TalmeNix.Api.BaseResponse;
using TalroVel.Api;
using Xunit;
using TalmeExtensions = TalmeNix.Api.Dto.DtoExtensions;
using TalroExtensions = TalroVel.Api.Dto.DtoExtensions;

namespace Tests
{
    /// <summary>
    /// The error reply built from an exception, and the case-aware Contains helpers.
    /// </summary>
    public class ResponseTests : IDisposable
    {
        public void Dispose()
        {
            HttpContext.Current = null;
        }

        [Fact]
        public void ErrorReplyFromAnApiExceptionKeepsItsStatusAndNamesTheCalledMethod()
        {
            // The query parameter apiurl and the ApiUrl header are both set, so the assertion
            // shows that the query value wins.
            TestWorkerRequest.Enter("localhost", "apiurl=transfer/get", null, new[] { "ApiUrl", "from-header" });
            var reply = new BaseResponse(new DorvelixApiException(DorvelixStatusEnum.InputParameterMissing, "Give it"));
            // An API exception keeps its status, which is error code 1002 for
            // InputParameterMissing, along with its message.
            Assert.Equal(new object[] { 1002, "InputParameterMissing", "Give it", "transfer/get" }, new object[] { reply.errorcode, reply.responsestatus, reply.errormessage, reply.method });

            TestWorkerRequest.Enter("localhost", "", null, new[] { "ApiUrl", "from-header" });
            // With no apiurl in the query, the method is taken from the ApiUrl header.
            Assert.Equal("from-header", new BaseResponse(new DorvelixApiException(DorvelixStatusEnum.UnknownError, "")).method);
            HttpContext.Current = null;
            // With no current HTTP context, the method is null.
            Assert.Null(new BaseResponse(new DorvelixApiException(DorvelixStatusEnum.UnknownError, "")).method);
        }

        [Fact]
        public void ErrorReplyFromAnyOtherExceptionHidesItsTextOnlyOnThePublicSite()
        {
            var error = new InvalidOperationException("broken");
            // A non-API exception gets code 1001, UnknownError, and its full ToString text when
            // there is no context.
            var reply = new BaseResponse(error);
            Assert.Equal(new object[] { 1001, "UnknownError", error.ToString() }, new object[] { reply.errorcode, reply.responsestatus, reply.errormessage });
            TestWorkerRequest.Enter("localhost", "");
            // On localhost the text is still shown.
            Assert.Equal(error.ToString(), new BaseResponse(error).errormessage);
            // With the public site's host name the message is left null.
            TestWorkerRequest.Enter("www.dorvelix.com", "");
            reply = new BaseResponse(error);
            Assert.Equal(new object[] { 1001, "UnknownError", null }, new object[] { reply.errorcode, reply.responsestatus, reply.errormessage });
        }

        [Fact]
        public void ContainsComparesStringsAndListItemsAsAsked()
        {
            var list = new List<string> { "Alpha", "Beta" };
            // Both string overloads must agree for the ignore-case and exact comparisons.
            foreach (var contains in new Func<string, string, StringComparison, bool>[] { TalroExtensions.Contains, TalmeExtensions.Contains })
            {
                Assert.True(contains("Dorvelix", "VELIX", StringComparison.OrdinalIgnoreCase));
                Assert.False(contains("Dorvelix", "VELIX", StringComparison.Ordinal));
            }
            // The list overload matches a part of an item, as "ETA" does inside "Beta".
            Assert.True(TalroExtensions.Contains(list, "ETA", StringComparison.OrdinalIgnoreCase));
            Assert.True(TalmeExtensions.Contains(list, "lph", StringComparison.Ordinal));
            Assert.False(TalmeExtensions.Contains(list, "gamma", StringComparison.OrdinalIgnoreCase));
        }
    }
}
