/*
 * Holds the Web API logging filters. LoggerAttribute logs a fixed message after an action runs,
 * and LoggerRequestAttribute.LogException logs a request whose action threw. Both build their data
 * through ContextMessage.BuildContextLogger and skip requests whose last URI segment is "Ping".
 * LoggerWebAPIRequestHelper turns a request's query string, headers and body into strings or
 * lists.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace DORDANOR.Selridex.API
{
    public class LoggerAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// This is the text given to the attribute where it decorates an action, logged unchanged
        /// for every call to that action.
        /// </summary>
        private string _messageInfo = null;

        public LoggerAttribute(string messageInfo)
        {
            _messageInfo = messageInfo;
        }
        public override void OnActionExecuted(HttpActionExecutedContext filterContext)
        {
            var log = ContextMessage.BuildContextLogger(filterContext);

            // The comparison is exact and case-sensitive, so a segment of "ping" or "Ping/" is
            // still logged.
            if (log.Action != "Ping")
                Logger.Info(log.LoggerController, log.MessageType,
                _messageInfo, log.ControllerName, log.MethodType, log.Action);
        }
    }
    public class LoggerRequestAttribute
    {
        public class LogException : ExceptionFilterAttribute
        {
            public override void OnException(HttpActionExecutedContext filterContext)
            {
                var log = ContextMessage.BuildContextLogger(filterContext);
                if (log.Action != "Ping")
                    Logger.Error(log);
            } 
        }
    }
    public class LoggerWebAPIRequestHelper
    {
        public string GetQueryStringFromRequest(HttpActionExecutedContext context)
        {
            var queries = new List<string>();
            if (context.Request.RequestUri != null)
            {
                if (!string.IsNullOrEmpty(context.Request.RequestUri.Query))
                {
                    // Substring(1) drops the leading "?". For example, "?a=1&b" gives "a : 1 -> b
                    // : ". A value containing "=" keeps only the text before its first "=". With
                    // no query string the method returns null.
                    var pairs = context.Request.RequestUri.Query.Substring(1).Split('&');

                    foreach (var q in pairs)
                    {
                        var field = q.Split('=');

                        string queryField = string.Format("{0} : {1}", field[0], field.Length > 1 ? field[1] : string.Empty);

                        queries.Add(queryField);
                    }
                }


            }

            return queries.Count > 0 ? string.Join(" -> ", queries) : null;
        }

        public List<KeyValuePair<string, string>> GetHeadersFromRequest(HttpActionExecutedContext context)
        {
            var headers = new List<KeyValuePair<string, string>>();

            foreach (var header in context.Request.Headers)
            {
                // Only the first value of each header is kept.
                headers.Add(new KeyValuePair<string, string>(header.Key, header.Value.ToArray()[0]));
            }

            return headers;
        }

        public string GetBodyFromRequest(HttpActionExecutedContext context)
        {
            using (var memoryStream = new MemoryStream())
            {
                // Reads the ASP.NET HttpContextBase stored under "MS_HttpContext", so this works
                // only when Web API is hosted on System.Web. The input stream is rewound first
                // because the request body may already have been read.
                var httpContext = (HttpContextBase)context.Request.Properties["MS_HttpContext"];

                httpContext.Request.InputStream.Seek(0, SeekOrigin.Begin);

                httpContext.Request.InputStream.CopyTo(memoryStream);

                // The body is decoded as UTF-8, whatever the request's content type.
                return Encoding.UTF8.GetString(memoryStream.ToArray());
            }
        }
    }
}
