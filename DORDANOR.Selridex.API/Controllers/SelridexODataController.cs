using Microsoft.AspNet.OData;

namespace DORDANOR.Selridex.API.Controllers
{
    /// <summary>
    /// Base of the OData controllers, with the signed-in user's ids from the bearer token's claims.
    /// </summary>
    public abstract class SelridexODataController : ODataController
    {
        protected int UserId { get { return SelridexApiController.ClaimValue(User, "UserId"); } }
        protected int CompanyId { get { return SelridexApiController.ClaimValue(User, "CompanyId"); } }
        protected string Name { get { return User.Identity.Name; } }
    }
}
