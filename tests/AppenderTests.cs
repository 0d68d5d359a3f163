/*
 * Runs the log4net Elasticsearch appender base through a new log4net repository configured from
 * XML, using a nested subclass that records each buffer given to SendBuffer instead of sending it.
 * Every test instance builds its own repository under a random name, so buffers and settings never
 * carry over between tests. Shutting the repository down flushes whatever the buffer still holds,
 * which is how each test collects its last batch. Dispose clears the current HTTP context that
 * some tests set and shuts the repository down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;
using log4net;
using log4net.Config;
using log4net.Core;
using TalroVel;
using TalroVel.Logging.Elasticsearch;
using TalroVel.Logging.Elasticsearch.Models;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The log4net appender base, configured as a caller would, with the subclass a caller supplies.
    /// </summary>
    public class AppenderTests : IDisposable
    {
        /// <summary>
        /// log4net finds this class from the type string 'Tests.AppenderTests+Collecting, Tests' in
        /// the XML below, so its nesting, name and assembly must match that string.
        /// </summary>
        public class Collecting : ElasticsearchAppenderBase
        {
            /// <summary>
            /// Each flush adds one list, so the number of lists counts the flushes and each list's
            /// length is that batch's size.
            /// </summary>
            public readonly List<List<LogEvent>> Batches = new List<List<LogEvent>>();

            /// <summary>
            /// Lets tests read the environment value that the base class stored when the
            /// DorvelixEnvironment setting was applied.
            /// </summary>
            public PublicCommonConst.DorvelixEnvironment Environment
            {
                get { return dorvelixEnvironment; }
            }

            protected override void SendBuffer(IEnumerable<LogEvent> events)
            {
                // ToList copies the batch at once, so later assertions read a fixed list.
                Batches.Add(events.ToList());
            }
        }

        private readonly ILog _log;
        private readonly Collecting _appender;

        public AppenderTests()
        {
            // A fresh repository name keeps this instance's appender and buffer apart from those
            // of other tests.
            var repository = LogManager.CreateRepository(Guid.NewGuid().ToString());
            var config = new XmlDocument();
            // With bufferSize 2 the buffer holds two events, valuesMaxLength 20 shortens longer
            // values, and LogDetailsAboveLevelInclusive Error keeps web request details for Error
            // and above.
            config.LoadXml(@"<log4net>
                <appender name='search' type='Tests.AppenderTests+Collecting, Tests'>
                  <bufferSize value='2' />
                  <valuesMaxLength value='20' />
                  <DorvelixEnvironment value='release' />
                  <LogDetailsAboveLevelInclusive value='Error' />
                </appender>
                <root><level value='ALL' /><appender-ref ref='search' /></root>
              </log4net>");
            XmlConfigurator.Configure(repository, config.DocumentElement);
            // Single throws unless the configuration produced exactly one Collecting appender.
            _appender = repository.GetAppenders().OfType<Collecting>().Single();
            _log = LogManager.GetLogger(repository.Name, "Tests.Appender");
        }

        public void Dispose()
        {
            // TestWorkerRequest.Enter sets the current HTTP context, so clearing it stops one
            // test's request from showing up in the next.
            HttpContext.Current = null;
            _log.Logger.Repository.Shutdown();
        }

        [Fact]
        public void TurnsEventsIntoLogEventsHandedOnInBatches()
        {
            // The message has 39 characters, so with a 20 character cap it keeps "A message longer
            // tha" and adds "...", as checked below.
            _log.Error("A message longer than twenty characters", new InvalidOperationException("outer", new ArgumentException("inner")));
            var withProperties = new LoggingEvent(null, _log.Logger.Repository, "Tests.Appender", Level.Info, "second", null);
            withProperties.Properties["order"] = "42";
            _log.Logger.Log(withProperties);
            // Two events only fill the buffer of two, so nothing has been flushed yet.
            Assert.Empty(_appender.Batches);
            // log4net hands on the full buffer together with the event that overflows it.
            _log.Debug("third");
            // The buffer is flushed as the batch of three, and "fourth" waits until the shutdown
            // below flushes it as a batch of one, giving the counts 3 and 1.
            _log.Debug("fourth");
            _log.Logger.Repository.Shutdown();

            Assert.Equal(new[] { 3, 1 }, _appender.Batches.Select(b => b.Count));
            var first = _appender.Batches[0][0];
            Assert.Equal("A message longer tha...", first.EventMessage);
            Assert.Equal(new[] { "Tests.Appender", "ERROR", "search" }, new[] { first.LoggerName, first.LogLevel, first.AppenderName });
            // The outer exception and its inner one are both recorded, and the chain ends there
            // with a null.
            Assert.Equal(new[] { "InvalidOperationException", "ArgumentException" }, new[] { first.Exception.Type, first.Exception.InnerException.Type });
            Assert.Null(first.Exception.InnerException.InnerException);
            // The recorded location is the class that made the log call.
            Assert.Equal(typeof(AppenderTests).FullName, first.LocationInCode.ClassName);
            // The "order" property set on the second event appears in its CustomData.
            Assert.Equal("42", _appender.Batches[0][1].CustomData["order"]);
            // No HTTP context is set in this test, so there is no request data.
            Assert.Null(first.HttpRequest);
            Assert.Equal(new[] { "second", "third" }, _appender.Batches[0].Skip(1).Select(e => e.EventMessage));
        }

        [Fact]
        public void FillsWebRequestDataWithDetailsOnlyAtTheDetailLevelAndSecretsMasked()
        {
            // A higher cap keeps the long URL and header values from being shortened.
            _appender.ValuesMaxLength = 1000;
            // The query holds pw=one, the cookie holds logintoken=two, and the Referer URL holds
            // password=three, so all three masked places are exercised.
            TestWorkerRequest.Enter("localhost", "pw=one&q=1", "logintoken=two", new[] { "Referer", "http://localhost/?password=three" });
            _log.Warn("below");
            _log.Error("at");
            _log.Logger.Repository.Shutdown();

            var below = _appender.Batches[0][0];
            var at = _appender.Batches[0][1];
            // Below the detail level, the URL is still filled in with pw masked, but the query
            // string and response headers are left null.
            Assert.Equal("http://localhost/page?pw=******&q=1", below.HttpRequest.Url);
            Assert.Null(below.HttpRequest.QueryString);
            Assert.Null(below.HttpResponse.HttpResponseHeaders);
            // At Error level the query string is written as "name: value" lines joined by
            // Environment.NewLine.
            Assert.Equal("pw: ******" + Environment.NewLine + "q: 1", at.HttpRequest.QueryString);
            Assert.Equal("logintoken: ******", at.HttpRequest.Cookies);
            Assert.Contains("Referer: http://localhost/?password=******", at.HttpRequest.Headers);
            Assert.Equal("http://localhost/?password=******", below.HttpRequest.Referrer);
            Assert.Equal(200, at.HttpResponse.StatusCode);
        }

        [Fact]
        public void SettersTakeNamesAndIgnoreUnknownOnes()
        {
            Assert.Equal(PublicCommonConst.DorvelixEnvironment.Release, _appender.Environment);
            // An unknown environment name leaves the stored value at Release.
            _appender.DorvelixEnvironment = "Nowhere";
            // An unknown level name is ignored too, so details still start at Error, as the null
            // query string for a Warn event shows below.
            _appender.LogDetailsAboveLevelInclusive = "Loudest";
            Assert.Equal(PublicCommonConst.DorvelixEnvironment.Release, _appender.Environment);

            TestWorkerRequest.Enter("localhost", "q=1");
            _log.Warn("below");
            _log.Logger.Repository.Shutdown();
            Assert.Null(_appender.Batches[0][0].HttpRequest.QueryString);
        }
    }
}
