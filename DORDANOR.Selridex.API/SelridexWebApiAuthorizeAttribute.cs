/*
 * Action filter that runs before an action. It reads the caller's UserId claim and asks the
 * database through IsPermitted whether that user holds the Menu and Action access. When the answer
 * is no, it sets a Forbidden response in place of running the action. SelridexWebApiCorrection
 * decides whether a reporting period can still be acted on by comparing it with the latest fed
 * period.
 */
using DORDANOR.Selridex.API.Controllers;
using DORDANOR.Selridex.API.Utils;
using DORDANOR.Selridex.Model.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace DORDANOR.Selridex.API
{
    public class SelridexWebApiAuthorizeAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Module (navigation) ids and access names, each a comma list; given by name, or as the
        /// first two constructor arguments.
        /// </summary>
        public string Menu { get; set; }
        public string Action { get; set; }
        /// <summary>
        /// With fewer than two arguments, Menu and Action stay null unless they are set by name.
        /// Arguments after the second are ignored.
        /// </summary>
        public SelridexWebApiAuthorizeAttribute(params string[] modules)
        {
            if (modules.Length > 1)
            {
                Menu = modules[0];
                Action = modules[1];
            }
        }
        public override void OnActionExecuting(HttpActionContext filterContext)
        {
            var claimsPrincipal = filterContext.Request.GetRequestContext().Principal as ClaimsPrincipal;
            if (claimsPrincipal == null)
            {
                // A request without a ClaimsPrincipal throws here. Later, Single throws if the
                // UserId claim is missing or repeated, and int.Parse throws if its value is not a
                // number.
                throw new Exception();
            }

            var userId = int.Parse(claimsPrincipal.Claims
               .Single(c => c.Type == "UserId").Value);
            // Web API keeps one instance of this attribute for all requests: each check has a
            // context of its own.
            bool isPermitted;
            using (var service = new SelridexEntities())
                isPermitted = service.IsPermitted(userId, Menu, Action);
            if (!isPermitted)
            {
                // Setting Response in OnActionExecuting makes Web API return it without running
                // the action.
                filterContext.Response = SelridexResponse.Forbidden("You don't have permission for the access");
            }
        }
    }
    public static class SelridexWebApiCorrection
    {
        public static bool OnAction(int period)
        {
            using (var context = new DORDANOR.Selridex.Model.Context.SelridexEntities())
            {
                // lastPeriod is the highest Period in the feeding history. When there are no rows,
                // it is the value of EndDayOfPeriodReporting parsed as an int.
                var lastPeriod = context.SegmenFeedingHistory.Any() ? context.SegmenFeedingHistory.Max(x => x.Period).Value
                     : int.Parse(context.EndDayOfPeriodReporting());
                // If the latest period is P, any period below P returns false, and P itself or any
                // later one returns true.
                if (period < lastPeriod)
                    return false;

                return true;
            }
        }
    }
}
