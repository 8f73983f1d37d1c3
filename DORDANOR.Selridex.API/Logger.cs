/*
 * Fifteen logging methods, three per level (Debug, Info, Warning, Error, Fatal), share one
 * pattern: store the given ILog in a per-thread field, set three log4net ThreadContext properties,
 * then write one entry whose text comes from LoggerMessage.GetLogTypeString. The LoggerModel
 * overloads use the two-argument form, which gives only the action text and the controller name.
 * The other overloads use the three-argument form, which also strips "Controller" and appends a
 * free message; the third overload of each level additionally hands log4net an exception. Because
 * ThreadContext properties stay on the thread after a call, later entries on that thread carry
 * these values until they are overwritten.
 */
using System;
using System.Diagnostics;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Web.Http.Routing;
using System.Net.Http;
using System.Web;
using log4net;
using log4net.Config;
using DORDANOR.Selridex.API.Utils;

// log4net reads its configuration (the log4net section of Web.config) when this assembly first
// asks for a logger.
[assembly: XmlConfigurator]

namespace DORDANOR.Selridex.API
{
    /// <summary>
    /// Static log helpers that set log4net ThreadContext properties (MethodName, Action, CompanyId)
    /// of the calling thread and then write one entry at the matching level.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Has no initializer, so on every new thread it starts null until one of these methods
        /// assigns it; each call replaces it and reads it only in its own write line.
        /// </summary>
        [ThreadStatic]
        static ILog logger;

        /// <summary>
        /// The text here keeps the controller name as given, with no "Controller" stripping, e.g.
        /// MessageType Request and ControllerName "CompanyController" give "Perform Request -
        /// CompanyController".
        /// </summary>
        public static void Debug(LoggerModel loggerInfo)
        {
            // Each thread has its own logger field ([ThreadStatic]), so a concurrent request cannot
            // overwrite it between this assignment and the write below.
            logger = loggerInfo.LoggerController;

            // ThreadContext properties belong to the calling thread, so the entry carries this
            // request's values.
            ThreadContext.Properties["MethodName"] = loggerInfo.MethodType;
            ThreadContext.Properties["Action"] = loggerInfo.Action;
            // The company id is read from the current user on every call so each entry carries the
            // company of the acting user.
            ThreadContext.Properties["CompanyId"] = LoggerUserProperties.GetCompanyByUser;
            logger.Debug(LoggerMessage.GetLogTypeString(loggerInfo.MessageType, loggerInfo.ControllerName), loggerInfo.Exception);
        }

        /// <summary>
        /// Example: Request, "id 5" and "CompanyController" give "Perform Request [ Company ] - id
        /// 5"; a null controllerName throws inside GetLogTypeString after the three properties are
        /// already set, so nothing is written.
        /// </summary>
        public static void Debug(ILog log, LoggerMessage.TypeMessage typeMessage,
            string message, string controllerName, string methodType, string action)
        {
            // A null log is not checked and throws NullReferenceException only at the write line,
            // after the thread's properties have been changed.
            logger = log;

            ThreadContext.Properties["MethodName"] = methodType;
            ThreadContext.Properties["Action"] = action;
            ThreadContext.Properties["CompanyId"] = LoggerUserProperties.GetCompanyByUser;
            // The message string is built before log4net checks the level, so its formatting cost
            // is paid even when Debug is switched off in the configuration.
            logger.Debug(LoggerMessage.GetLogTypeString(typeMessage, message, controllerName));
        }

        /// <summary>
        /// The exception goes to log4net as its own argument rather than into the message text, so
        /// the layout decides how it and its stack trace appear.
        /// </summary>
        public static void Debug(ILog log, LoggerMessage.TypeMessage typeMessage,
            string message, string controllerName, string methodType, string action,
             Exception exception)
        {
            logger = log;

            ThreadContext.Properties["MethodName"] = methodType;
            ThreadContext.Properties["Action"] = action;
            ThreadContext.Properties["CompanyId"] = LoggerUserProperties.GetCompanyByUser;
            logger.Debug(LoggerMessage.GetLogTypeString(typeMessage, message, controllerName), exception);
        }

        /// <summary>
        /// Same flow as Debug(LoggerModel): a null LoggerController fails only at the write, and
        /// the message keeps the unstripped controller name.
        /// </summary>
        public static void Info(LoggerModel loggerInfo)
        {
            logger = loggerInfo.LoggerController;

            ThreadContext.Properties["MethodName"] = loggerInfo.MethodType;
            ThreadContext.Properties["Action"] = loggerInfo.Action;
            ThreadContext.Properties["CompanyId"] = LoggerUserProperties.GetCompanyByUser;
            // Passes the exception from the model; log4net accepts a null exception and then
            // writes only the message.
            logger.Info(LoggerMessage.GetLogTypeString(loggerInfo.MessageType, loggerInfo.ControllerName), loggerInfo.Exception);
        }

        /// <summary>
        /// The entry has no exception attached; use the next overload when one should be recorded
        /// with the message.
        /// </summary>
        public static void Info(ILog log, LoggerMessage.TypeMessage typeMessage,
            string message, string controllerName, string methodType, string action)
        {
            logger = log;

            ThreadContext.Properties["MethodName"] = methodType;
            ThreadContext.Properties["Action"] = action;
            ThreadContext.Properties["CompanyId"] = LoggerUserProperties.GetCompanyByUser;
            logger.Info(LoggerMessage.GetLogTypeString(typeMessage, message, controllerName));
        }

        public static void Info(ILog log, LoggerMessage.TypeMessage typeMessage,
            string message, string controllerName, string methodType, string action,
            Exception exception)
        {
            logger = log;

            ThreadContext.Properties["MethodName"] = methodType;
            ThreadContext.Properties["Action"] = action;
            ThreadContext.Properties["CompanyId"] = LoggerUserProperties.GetCompanyByUser;
            logger.Info(LoggerMessage.GetLogTypeString(typeMessage, message, controllerName), exception);
        }

        /// <summary>
        /// Writes through log4net's Warn method, which is that library's name for the warning
        /// level.
        /// </summary>
        public static void Warning(LoggerModel loggerInfo)
        {
            logger = loggerInfo.LoggerController;

            ThreadContext.Properties["MethodName"] = loggerInfo.MethodType;
            ThreadContext.Properties["Action"] = loggerInfo.Action;
            ThreadContext.Properties["CompanyId"] = LoggerUserProperties.GetCompanyByUser;
            // A null loggerInfo.Exception writes the message alone, as at the other levels.
            logger.Warn(LoggerMessage.GetLogTypeString(loggerInfo.MessageType, loggerInfo.ControllerName), loggerInfo.Exception);
        }


        public static void Warning(ILog log, LoggerMessage.TypeMessage typeMessage,
            string message, string controllerName, string methodType, string action)
        {
            logger = log;

            ThreadContext.Properties["MethodName"] = methodType;
            ThreadContext.Properties["Action"] = action;
            ThreadContext.Properties["CompanyId"] = LoggerUserProperties.GetCompanyByUser;
            logger.Warn(LoggerMessage.GetLogTypeString(typeMessage, message, controllerName));
        }

        public static void Warning(ILog log, LoggerMessage.TypeMessage typeMessage,
            string message, string controllerName, string methodType, string action,
            Exception exception)
        {
            logger = log;

            ThreadContext.Properties["MethodName"] = methodType;
            ThreadContext.Properties["Action"] = action;
            ThreadContext.Properties["CompanyId"] = LoggerUserProperties.GetCompanyByUser;
            logger.Warn(LoggerMessage.GetLogTypeString(typeMessage, message, controllerName), exception);
        }

        /// <summary>
        /// Error entries from the model carry only action text and controller name, so any detail
        /// has to come from loggerInfo.Exception.
        /// </summary>
        public static void Error(LoggerModel loggerInfo)
        {
            logger = loggerInfo.LoggerController;

            ThreadContext.Properties["MethodName"] = loggerInfo.MethodType;
            ThreadContext.Properties["Action"] = loggerInfo.Action;
            ThreadContext.Properties["CompanyId"] = LoggerUserProperties.GetCompanyByUser;
            logger.Error(LoggerMessage.GetLogTypeString(loggerInfo.MessageType, loggerInfo.ControllerName), loggerInfo.Exception);
        }


        public static void Error(ILog log, LoggerMessage.TypeMessage typeMessage,
            string message, string controllerName, string methodType, string action)
        {
            logger = log;

            ThreadContext.Properties["MethodName"] = methodType;
            ThreadContext.Properties["Action"] = action;
            ThreadContext.Properties["CompanyId"] = LoggerUserProperties.GetCompanyByUser;
            logger.Error(LoggerMessage.GetLogTypeString(typeMessage, message, controllerName));
        }


        /// <summary>
        /// Usual overload for caught exceptions: the message describes the operation and the
        /// exception carries the failure.
        /// </summary>
        public static void Error(ILog log, LoggerMessage.TypeMessage typeMessage,
            string message, string controllerName, string methodType, string action,
            Exception exception)
        {
            logger = log;

            ThreadContext.Properties["MethodName"] = methodType;
            ThreadContext.Properties["Action"] = action;
            ThreadContext.Properties["CompanyId"] = LoggerUserProperties.GetCompanyByUser;
            logger.Error(LoggerMessage.GetLogTypeString(typeMessage, message, controllerName), exception);
        }

        /// <summary>
        /// Fatal is log4net's highest level, so a configured threshold below it still lets these
        /// entries through.
        /// </summary>
        public static void Fatal(LoggerModel loggerInfo)
        {
            logger = loggerInfo.LoggerController;

            ThreadContext.Properties["MethodName"] = loggerInfo.MethodType;
            ThreadContext.Properties["Action"] = loggerInfo.Action;
            ThreadContext.Properties["CompanyId"] = LoggerUserProperties.GetCompanyByUser;
            logger.Fatal(LoggerMessage.GetLogTypeString(loggerInfo.MessageType, loggerInfo.ControllerName), loggerInfo.Exception);
        }

        public static void Fatal(ILog log, LoggerMessage.TypeMessage typeMessage,
            string message, string controllerName, string methodType, string action)
        {
            logger = log;

            ThreadContext.Properties["MethodName"] = methodType;
            ThreadContext.Properties["Action"] = action;
            ThreadContext.Properties["CompanyId"] = LoggerUserProperties.GetCompanyByUser;
            logger.Fatal(LoggerMessage.GetLogTypeString(typeMessage, message, controllerName));
        }

        /// <summary>
        /// As in the other overloads, ThreadContext is updated before the write and is not restored
        /// afterwards.
        /// </summary>
        public static void Fatal(ILog log, LoggerMessage.TypeMessage typeMessage,
            string message, string controllerName, string methodType, string action,
            Exception exception)
        {
            logger = log;

            ThreadContext.Properties["MethodName"] = methodType;
            ThreadContext.Properties["Action"] = action;
            ThreadContext.Properties["CompanyId"] = LoggerUserProperties.GetCompanyByUser;
            logger.Fatal(LoggerMessage.GetLogTypeString(typeMessage, message, controllerName), exception);
        }
    }
}
