/*
 * Carries what ContextMessage.BuildContextLogger gathers about one request: the target log,
 * controller, HTTP method, route-action message, last URI segment and exception.
 */
using log4net;
using System;

namespace DORDANOR.Selridex.API
{
    public class LoggerModel
    {
        public ILog LoggerController { get; set; }
        public string ControllerName { get; set; }
        public LoggerMessage.TypeMessage MessageType { get; set; }
        public string Message { get; set; }
        public Exception Exception { get; set; }
        public string MethodType { get; set; }
        public string Action { get; set; }
    }
}
