/*
 * A log4net buffering appender base that turns each logging event into a LogEvent model and
 * buffers it. The model carries machine, application, exception, HTTP request and response, code
 * location and custom property data. Append builds the model and stores it as the message object
 * of a fresh LoggingEvent, which goes to the base buffer. When the buffer flushes, the sealed
 * SendBuffer casts each message object back to LogEvent and hands the sequence to the abstract
 * overload that subclasses implement. Two string properties, set from configuration, choose the
 * environment and the level from which detailed request and response data is included.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using log4net;
using log4net.Appender;
using log4net.Core;
using TalroVel.Communication;
using TalroVel.Logging.Elasticsearch.Models;
using TalroVel.Logging.Elasticsearch.Logging;

namespace TalroVel.Logging.Elasticsearch
{
    public abstract class ElasticsearchAppenderBase : BufferingAppenderSkeleton
    {
        /// <summary>
        /// A write-only setter for configuration. The text is parsed case-insensitively into the
        /// environment enum. Text that does not parse is ignored, and the field keeps its previous
        /// value, which is Local by default.
        /// </summary>
        public string DorvelixEnvironment
        {
            set
            {
                if (Enum.TryParse(value, true, out PublicCommonConst.DorvelixEnvironment parsedDorvelixEnvironment))
                {
                    dorvelixEnvironment = parsedDorvelixEnvironment;
                }
            }
        }
        /// <summary>
        /// Looks up a public static field of log4net's Level by its exact, case-sensitive name:
        /// "Error" yields Level.Error, but "ERROR" matches nothing. An unknown name leaves the
        /// threshold at Warn.
        /// </summary>
        public string LogDetailsAboveLevelInclusive
        {
            set
            {
                FieldInfo levelFieldInfo = typeof(Level).GetFields(BindingFlags.Public | BindingFlags.Static).Where(fi => fi.Name == value).SingleOrDefault();
                if (levelFieldInfo != null)
                {
                    logDetailsAboveLevelInclusive = (Level)levelFieldInfo.GetValue(null);
                }
            }
        }
        /// <summary>
        /// The maximum length in characters for the message and each detail string. Longer text is
        /// cut to this length and "..." is appended, so the result can be three characters longer.
        /// </summary>
        public int ValuesMaxLength { get; set; } = 100_000;
        protected PublicCommonConst.DorvelixEnvironment dorvelixEnvironment = PublicCommonConst.DorvelixEnvironment.Local;
        protected Level logDetailsAboveLevelInclusive = Level.Warn;
        /// <summary>
        /// A named logger that receives the exceptions Append catches while building an event.
        /// </summary>
        protected static readonly log4net.ILog ErrorLogger = log4net.LogManager.GetLogger("ElasticsearchErrorLogger");

        protected ElasticsearchAppenderBase()
        {
            // The buffer holds 100 events before they are sent, unless configuration sets another
            // size.
            BufferSize = 100;
        }

        #region Preparing LoggingEvent for Send

        protected override void Append(LoggingEvent loggingEvent)
        {
            try
            {
                if (loggingEvent != null)
                {
                    // The exception comes from the event's exception object, or from the message
                    // itself when an Exception was logged. HTTP data is read from the current
                    // context on the logging thread. It has to be captured here, because by the
                    // time the buffer is sent the request may be over.
                    var eventData = new LogEvent
                    {
                        Id = Guid.NewGuid(),
                        EventMessage = loggingEvent.RenderedMessage?.SafeRemove(ValuesMaxLength),
                        MachineName = Environment.MachineName,
                        OperatingSystem = Environment.OSVersion.VersionString,
                        OperatingSystemVersion = Environment.OSVersion.Version.ToString(),
                        ApplicationName = GetApplicationName(),
                        AppenderName = Name,
                        Exception = GetException(loggingEvent.ExceptionObject ?? (loggingEvent.MessageObject as Exception)),
                        LoggerName = loggingEvent.LoggerName,
                        LogLevel = loggingEvent.Level.Name,
                        UtcDateTime = loggingEvent.TimeStampUtc,
                        LocalDateTime = loggingEvent.TimeStamp,
                        ThreadId = Thread.CurrentThread.ManagedThreadId,
                        HttpRequest = GetHttpRequestData(loggingEvent.Level),
                        HttpResponse = GetHttpResponseData(loggingEvent.Level),
                        LocationInCode = GetEventLocationInCode(loggingEvent),
                        CustomData = GetCustomData(loggingEvent)
                    };

                    // A copy of the event carries the model as its message object and keeps the
                    // repository, logger, level and exception. SendBuffer depends on every
                    // buffered message object being a LogEvent.
                    var loggingEventCopy = new LoggingEvent(
                        callerStackBoundaryDeclaringType: null,
                        loggingEvent.Repository,
                        loggingEvent.LoggerName,
                        loggingEvent.Level,
                        eventData,
                        loggingEvent.ExceptionObject);

                    base.Append(loggingEventCopy);
                }
            }
            catch (Exception ex)
            {
                // Errors are caught so a failing event never throws into the code that logged it.
                // That event is dropped.
                ErrorLogger.Error(ex);
            }
        }

        protected virtual string GetApplicationName()
        {
            // entry assembly could be null when, say, an MVC application is hosted in a native application
            return Assembly.GetEntryAssembly()?.GetName()?.Name
                ?? Assembly.GetExecutingAssembly()?.GetName()?.Name;
        }

        /// <summary>
        /// Copies the type name, message and stack trace, then recurses down the InnerException
        /// chain. A null exception yields null, which ends the recursion.
        /// </summary>
        protected virtual LogEventException GetException(Exception exception)
        {
            if (exception == null)
            {
                return null;
            }
            else
            {
                return new LogEventException
                {
                    Type = exception.GetType().Name,
                    Message = exception.Message,
                    StackTrace = exception.StackTrace,
                    InnerException = GetException(exception.InnerException)
                };
            }
        }

        /// <summary>
        /// Returns null when there is no current request. Path, URLs and referrer go through
        /// Http.MaskPassword. Query string, headers, cookies and form are added only at or above
        /// the detail threshold. With the default Warn, an Error event includes them and an Info
        /// event does not.
        /// </summary>
        protected virtual LogEventHttpRequest GetHttpRequestData(Level currentLogLevel)
        {
            var request = GetHttpRequest();
            if (request != null)
            {
                var requestData = new LogEventHttpRequest
                {
                    ContentEncoding = request.ContentEncoding?.EncodingName,
                    ContentType = request.ContentType,
                    Path = Http.MaskPassword(request.Path),
                    PathInfo = request.PathInfo,
                    Url = Http.MaskPassword(request.Url?.ToString()),
                    RawUrl = Http.MaskPassword(request.RawUrl),
                    Referrer = Http.MaskPassword(request.UrlReferrer?.ToString()),
                    CurrentExecutionFilePath = request.CurrentExecutionFilePath,
                    HttpMethod = request.HttpMethod,
                    TotalBytes = request.TotalBytes,
                    UserId = GetUserId(request),
                    UserAgent = request.UserAgent,
                    UserLanguages = request.UserLanguages,
                    UserHostAddress = GetClientIP(request),
                };

                if (currentLogLevel >= logDetailsAboveLevelInclusive)
                {
                    requestData.QueryString = request.QueryString?.ToKvpEnterSeparatedString(ValuesMaxLength);
                    requestData.Headers = request.Headers?.ToKvpEnterSeparatedString(ValuesMaxLength);
                    requestData.Cookies = request.Cookies?.ToKvpEnterSeparatedString(ValuesMaxLength);
                    requestData.Form = request.Form?.ToKvpEnterSeparatedString(ValuesMaxLength);
                }
                return requestData;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Reading the request from the current context can throw where no request is available, so
        /// any exception is turned into null.
        /// </summary>
        protected static System.Web.HttpRequest GetHttpRequest()
        {
            try
            {
                return System.Web.HttpContext.Current?.Request;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Ignores the request argument and reads the user name from the current context's
        /// identity. The result is null when there is no context or no user.
        /// </summary>
        protected virtual string GetUserId(System.Web.HttpRequest request)
        {
            return System.Web.HttpContext.Current?.User?.Identity?.Name;
        }

        protected virtual string GetClientIP(System.Web.HttpRequest request)
        {
            return request.UserHostAddress;
        }

        /// <summary>
        /// Follows the same pattern as the request. Status and content fields are always filled;
        /// cookies and headers are added only at or above the detail threshold.
        /// </summary>
        protected virtual LogEventHttpResponse GetHttpResponseData(Level currentLogLevel)
        {
            var response = GetHttpResponse();
            if (response != null)
            {
                var responseData = new LogEventHttpResponse
                {
                    StatusCode = response.StatusCode,
                    StatusDescription = response.StatusDescription,
                    ContentEncoding = response.ContentEncoding?.EncodingName,
                    ContentType = response.ContentType
                };

                if (currentLogLevel >= logDetailsAboveLevelInclusive)
                {
                    responseData.HttpResponseCookies = response.Cookies?.ToKvpEnterSeparatedString(ValuesMaxLength);
                    responseData.HttpResponseHeaders = response.Headers?.ToKvpEnterSeparatedString(ValuesMaxLength);
                }
                return responseData;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// As with GetHttpRequest, any exception from the context yields null.
        /// </summary>
        protected static System.Web.HttpResponse GetHttpResponse()
        {
            try
            {
                return System.Web.HttpContext.Current?.Response;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Copies log4net's caller location information. LineNumber stays the string log4net
        /// provides.
        /// </summary>
        protected virtual LogEventLocationInCode GetEventLocationInCode(LoggingEvent loggingEvent)
        {
            return new LogEventLocationInCode
            {
                FileName = loggingEvent.LocationInformation.FileName,
                ClassName = loggingEvent.LocationInformation.ClassName,
                MethodName = loggingEvent.LocationInformation.MethodName,
                LineNumber = loggingEvent.LocationInformation.LineNumber
            };
        }

        /// <summary>
        /// Copies every event property into a new dictionary. With no properties it returns an
        /// empty dictionary, never null.
        /// </summary>
        protected virtual Dictionary<string, object> GetCustomData(LoggingEvent evnt)
        {
            var custom = new Dictionary<string, object>();
            if (evnt != null && evnt.Properties != null)
            {
                foreach (string key in evnt.Properties.GetKeys())
                {
                    custom.Add(key, evnt.Properties[key]);
                }
            }
            return custom;
        }

        #endregion Preparing LoggingEvent for Send

        /// <summary>
        /// The Select is lazy, so each cast to LogEvent runs while the overload enumerates. It
        /// fails for any buffered event whose message object did not come from Append.
        /// </summary>
        protected sealed override void SendBuffer(LoggingEvent[] events)
        {
            var models = events.Select(e => (LogEvent)e.MessageObject);
            SendBuffer(models);
        }

        /// <summary>
        /// Implemented by subclasses to deliver the prepared models.
        /// </summary>
        protected abstract void SendBuffer(IEnumerable<LogEvent> events);
    }
}
