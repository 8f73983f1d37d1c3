/*
 * Builds a LoggerModel for one Web API request from the context given to a filter after the action
 * has run, for the logging filters to use. It collects the controller name, the HTTP method, every
 * route value whose key contains "action", the last segment of the request URI and any exception
 * the action threw. GetBodyFromRequest reads the request content back as a string, blocking on the
 * asynchronous reads.
 */
using DORDANOR.Selridex.API.Controllers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Web.Http.Routing;

namespace DORDANOR.Selridex.API
{
    public static class ContextMessage
    {
        public static LoggerModel BuildContextLogger(HttpActionExecutedContext filterContext)
        {
            var controllerName = filterContext.ActionContext.ControllerContext.ControllerDescriptor.ControllerName;
            var methodType = filterContext.ActionContext.ControllerContext.Request.Method.Method;
            IHttpRouteData routeData = filterContext.ActionContext.ControllerContext.RouteData;
            var actions = new List<string>();
            if (routeData.Values != null)
            {
                foreach (var x in routeData.Values)
                {
                    // The match is case-sensitive and keeps only route values whose key contains
                    // "action". Each one is written with its key in upper case, for example "[
                    // ACTION ] : [ List ]".
                    if (x.Key.Contains("action"))
                    {
                        var actionText = string.Format("[ {0} ] : [ {1} ]", x.Key.ToUpper(), x.Value);
                        actions.Add(actionText);
                    }
                }
            }
            // With method GET and no matching route values the message is "[ GET ]". With one
            // match it is "[ GET ] -> [ ACTION ] : [ List ]", and further matches are joined with
            // commas.
            var actionMessage = actions.Count < 1 ? "[ " + methodType + " ]" : string.Format("[ {0} ] -> {1}", methodType, string.Join(",", actions));
            // This is the last path segment, for example "Ping" for a path ending in /Ping. The
            // logging filters compare it with "Ping" to skip such requests.
            var action = filterContext.ActionContext.ControllerContext.Request.RequestUri.Segments.LastOrDefault();

            return new LoggerModel
            {
                LoggerController = LoggerController.ControllerName(controllerName),
                ControllerName = controllerName,
                MessageType = LoggerMessage.TypeMessage.Request,
                Message = actionMessage,
                Exception = filterContext.Exception,
                MethodType = methodType.ToUpper(),
                Action = action
            };
        }
        private static string GetBodyFromRequest(HttpActionExecutedContext context)
        {
            // The stream is rewound when it can seek, so the string read that follows starts at
            // the beginning of the content.
            using (Stream stream = context.Request.Content.ReadAsStreamAsync().Result)
            {
                if (stream.CanSeek)
                {
                    stream.Position = 0;
                }

                return context.Request.Content.ReadAsStringAsync().Result;
            }
        }
    }
}
