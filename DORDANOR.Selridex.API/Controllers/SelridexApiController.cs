using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Principal;
using System.Web.Http;
using System.Web.Http.ModelBinding;

namespace DORDANOR.Selridex.API.Controllers
{
    /// <summary>
    /// Base of the api/ controllers: the signed-in user's ids come from the claims that the login
    /// provider put into the bearer token.
    /// </summary>
    public abstract class SelridexApiController : ApiController
    {
        protected int UserId { get { return ClaimValue(User, "UserId"); } }
        protected int CompanyId { get { return ClaimValue(User, "CompanyId"); } }

        /// <summary>
        /// A claim as a number; 0 when the user has none, e.g. a user without a company.
        /// </summary>
        internal static int ClaimValue(IPrincipal user, string claimType)
        {
            var claim = (user as ClaimsPrincipal)?.Claims.FirstOrDefault(c => c.Type == claimType);
            int value;
            return claim != null && int.TryParse(claim.Value, out value) ? value : 0;
        }

        protected IHttpActionResult BadRequestError(ModelStateDictionary modelState)
        {
            return BadRequest(modelState);
        }

        /// <summary>
        /// Sends filePath as an attachment named fileName. When the file is not there yet, action
        /// starts making it and the answer is 404 with the file name.
        /// </summary>
        protected HttpResponseMessage MediaTypeResponse(string fileName, string filePath, MediaTypeHeaderValue mediaType, Action action)
        {
            if (!File.Exists(filePath))
            {
                action();
                return Request.CreateResponse(HttpStatusCode.NotFound, "File not found : " + fileName);
            }
            var response = Request.CreateResponse(HttpStatusCode.OK);
            response.Content = new ByteArrayContent(File.ReadAllBytes(filePath));
            response.Content.Headers.ContentType = mediaType;
            response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = fileName };
            return response;
        }
    }
}
