/*
 * Before each action, refuses every non-GET request with a Forbidden response while the caller's
 * company license is inactive. Four paths are excepted so that a license or product key can still
 * be built or removed and tokens and uploads still work. The company comes from
 * LoggerUserProperties.GetCompanyByUser, which is based on the current user's name.
 */
using DORDANOR.Selridex.API.Controllers;
using DORDANOR.Selridex.API.Utils;
using DORDANOR.Selridex.Model.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Web;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
namespace DORDANOR.Selridex.API
{
    public class SelridexWebApiLicenseAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext ctx)
        {
            var listExcludeApi = new[] { "/api/Configuration/BuildLicenseCompany", "/api/Account/Token", "/api/UploadFile/FileUpload", "/api/Configuration/RemoveProductKey" };

            // The comparison is exact and case-sensitive against the absolute path, so
            // "/api/account/token" would not be excepted.
            if (!listExcludeApi.Any(o => o == ctx.Request.RequestUri.AbsolutePath))
            {
                var method = ctx.Request.Method.Method;
                // GET requests always pass, so data can still be read while the license is
                // inactive.
                if (method != "GET")
                {
                    using (var _context = new SelridexEntities())
                    {
                        // Each read of GetCompanyByUser opens its own context and queries the user
                        // table. It gives 0 when no user is found.
                        var isActive = _context.IsActiveLicense(LoggerUserProperties.GetCompanyByUser);
                        if (!isActive)
                        {
                            ctx.Response = SelridexResponse.Forbidden("Product Key is inactive. Please Update the Product Key to use this application features.");

                            base.OnActionExecuting(ctx);
                        }
                    }
                }
            }

        }
    }
}
