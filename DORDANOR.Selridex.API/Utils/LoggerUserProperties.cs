/*
 * Finds the company id of the current HTTP user by matching the user name in the User table. Every
 * read of GetCompanyByUser opens a new context and queries again. It gives 0 when there is no HTTP
 * context, no name, no matching user or a null CompanyId.
 */
using DORDANOR.Selridex.Model.Context;
using System.Linq;
using System.Web;

namespace DORDANOR.Selridex.API.Utils
{
    public static class LoggerUserProperties
    {
        public static int GetCompanyByUser
        {

            get { return GetDataCompany(); }
        }

        private static int GetDataCompany()
        {
            using (var context = new SelridexEntities())
            {
                int companyId = 0;
                if (HttpContext.Current != null && HttpContext.Current.User.Identity.Name != null)
                {
                    // If several rows share the user name, the first one returned is used.
                    var userInfo = context.User.FirstOrDefault(o => o.UserName == HttpContext.Current.User.Identity.Name);
                    if (userInfo != null)
                        companyId = userInfo.CompanyId == null ? 0 : userInfo.CompanyId.Value;
                }
                return companyId;
            }
        }
    }
}
