/*
 * Hands out log4net loggers named after a controller with every "Controller" in the name removed,
 * so OrdersController logs under Orders.
 */
using System;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Web.Http.Routing;
using System.Net.Http;
using System.Web;
using log4net;
using log4net.Config;

namespace DORDANOR.Selridex.API
{
    public static class LoggerController
    {
        public static ILog Controller(Type controller)
        {
            var loggerName = controller.Name.Replace("Controller", "");
            return LogManager.GetLogger(loggerName);
        }

        public static ILog ControllerName(string controller)
        {
            // Replace removes every occurrence, not just a trailing one.
            var loggerName = controller.Replace("Controller", "");
            return LogManager.GetLogger(loggerName);
        }
    }
}
