/*
 * Builds the text lines written to the logs. A TypeMessage picks a fixed verb phrase, which is
 * combined with a class or controller name and, in the second overload, a free-text message.
 * BuildLogMessage flattens an action's parameter dictionary into one line. VersionStatus returns a
 * fixed notice string.
 */
using System;
using System.Collections.Generic;

namespace DORDANOR.Selridex.API
{
    public static class LoggerMessage
    {
        public enum TypeMessage { Insert, Update, Delete, Request }

        public static string GetLogTypeString(TypeMessage typeMessage, string className)
        {

            var typeMessageString = string.Empty;

            // A value outside the four enum members matches no case and leaves the phrase empty.
            switch (typeMessage)
            {
                case TypeMessage.Insert:
                    typeMessageString = "Perform Insert Value";
                    break;
                case TypeMessage.Update:
                    typeMessageString = "Perform Change Value";
                    break;
                case TypeMessage.Delete:
                    typeMessageString = "Perform Delete Value";
                    break;
                case TypeMessage.Request:
                    typeMessageString = "Perform Request";
                    break;
            }

            var date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // For example, (Update, "Segmen") gives "Perform Change Value - Segmen".
            return string.Format("{0} - {1}", typeMessageString, className);

        }

        public static string GetLogTypeString(TypeMessage typeMessage, string message, string controller)
        {

            // Strips "Controller" the same way LoggerController does, so (Delete, "id 5",
            // "UserController") yields "Perform Delete Value [ User ] - id 5".
            var className = controller.Replace("Controller", "");
            var typeMessageString = string.Empty;

            switch (typeMessage)
            {
                case TypeMessage.Insert:
                    typeMessageString = "Perform Insert Value";
                    break;
                case TypeMessage.Update:
                    typeMessageString = "Perform Change Value";
                    break;
                case TypeMessage.Delete:
                    typeMessageString = "Perform Delete Value";
                    break;
                case TypeMessage.Request:
                    typeMessageString = "Perform Request";
                    break;
            }

            return string.Format("{0} [ {1} ] - {2}", typeMessageString, className, message);

        }

        public static string BuildLogMessage(string method, string actionName, Dictionary<string, object> parameters)
        {
            var list = new List<string>();
            foreach (var item in parameters)
            {
                var result = string.Format("[ {0} ] = {1}", item.Key, item.Value);
                list.Add(result);
            }
            // Pairs are joined with " And " in the dictionary's enumeration order. For ("GET",
            // "Get", {id: 5}) the result is "[ GET ] -> [ ACTION ] : [ Get ] -> [ PARAMETER ] : [
            // id ] = 5"; an empty dictionary leaves the parameter part blank.
            return string.Format("[ {0} ] -> [ ACTION ] : [ {1} ] -> [ PARAMETER ] : {2}", method, actionName, string.Join(" And ", list));
        }

        public static string VersionStatus
        {
            get { return "This feature Is not available on this version, please upgrade to extended version"; }
        }
    }
}
