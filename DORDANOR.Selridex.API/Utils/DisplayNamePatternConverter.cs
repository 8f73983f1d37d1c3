/*
 * log4net pattern converter that writes the current HTTP user's name in upper case. It writes
 * "SYSTEM" when there is no HTTP context or the name is null.
 */
using log4net.Core;
using log4net.Layout.Pattern;
using System.IO;
using System.Web;

namespace DORDANOR.Selridex.API.Utils
{
    public class DisplayNamePatternConverter : PatternLayoutConverter
    {
        protected override void Convert(TextWriter writer, LoggingEvent loggingEvent)
        {
            HttpContext currentContext = HttpContext.Current;
            // An empty user name passes the null check, so nothing is written for it.
            if (currentContext != null && currentContext.User.Identity.Name != null)
            {
                writer.Write(currentContext.User.Identity.Name.ToUpper());
            }
            else writer.Write("SYSTEM");
              
        }
    }
}
