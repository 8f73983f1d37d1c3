/*
 * Authenticates users and serves account lookups through an injected login provider. Token checks
 * the posted credentials, builds an AuthenticationTicket by hand and turns it into a bearer token
 * with the access token format from Startup.OAuthOptions. Profile loads the signed-in user by
 * name, gathers navigation entries according to the company's extended-version flag and returns
 * them wrapped in a CustomUser. FindUserAd, FindByUserName and ValidateUserName look users up
 * locally or through FindUserAdUser, and Ping lets a client test its token. The login provider is
 * released in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using DORDANOR.Selridex.API.Identity;
using DORDANOR.Selridex.API.ViewModels;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Repository.Utilities;
using DORDANOR.Selridex.Service;
using Microsoft.Owin.Infrastructure;
using Microsoft.Owin.Security;
using Repository.Pattern.UnitOfWork;

namespace DORDANOR.Selridex.API.Controllers.API
{
    [RoutePrefix("api/Account")]
    public class AccountController : SelridexApiController
    {
        /// <summary>
        /// Used for the credential check and for both lookups, FindUserName and FindUserAdUser;
        /// this controller owns it and disposes it.
        /// </summary>
        private readonly ILoginProvider _loginProvider;
        private readonly IAppConfigService _configService;

        public AccountController(
            ILoginProvider loginProvider,
            IAppConfigService configService)
        {
            _loginProvider = loginProvider;
            _configService = configService;
        }
        
        // POST api/Account/Token => Authorize
        [AllowAnonymous]
        [HttpPost]
        [Route("Token")]
        public IHttpActionResult Token(LoginViewModel login)
        {
            // A missing body leaves login null, and binding errors make ModelState invalid; either
            // way a 400 is returned before login is dereferenced.
            if (!ModelState.IsValid || login == null)
            {
                Logger.Warning(LoggerController.ControllerName("Login"), LoggerMessage.TypeMessage.Request, "Data not found",
                    "Login", "GET", "Login");
                return this.BadRequestError(ModelState);
            }

            Logger.Info(LoggerController.ControllerName("Login"), LoggerMessage.TypeMessage.Request, login.UserName + " request login -> Waiting cek valid username to database",
                "Login", "GET", "Login");

            ClaimsIdentity identityClaim;

            // A false result means a wrong user or password and gives 400; a true result with a
            // null identity is handled below as a valid but unregistered user and gives 403.
            if (!_loginProvider.ValidateCredentials(login.UserName, login.Password, login.ProviderKey, out identityClaim))
            {
                Logger.Warning(LoggerController.ControllerName("Login"), LoggerMessage.TypeMessage.Request, "Username [" + login.UserName + "] not valid",
                    "Login", "GET", "Login");
                return BadRequest("Incorrect user or password");
            }

            if (identityClaim == null)
            {
                Logger.Warning(LoggerController.ControllerName("Login"), LoggerMessage.TypeMessage.Request, "Username [" + login.UserName + "] is not registered",
                    "Login", "GET", "Login");
                return ResponseMessage(new HttpResponseMessage(HttpStatusCode.Forbidden)
                {
                    ReasonPhrase = "User is not registered !!"
                });
            }

            // The ticket lives 30 days from now in UTC: issued at 08:00 UTC, it expires at 08:00
            // UTC thirty days later.
            var ticket = new AuthenticationTicket(identityClaim, new AuthenticationProperties());
            var currentLoginUtc = new SystemClock().UtcNow;
            ticket.Properties.IssuedUtc = currentLoginUtc;
            ticket.Properties.ExpiresUtc = currentLoginUtc.Add(TimeSpan.FromDays(30));

            Logger.Info(LoggerController.ControllerName("Login"), LoggerMessage.TypeMessage.Request, login.UserName + " request login -> Success",
                "Login", "GET", "Login");

            // Protect serializes the ticket with the format configured in Startup.OAuthOptions, so
            // the same options can read the returned string back as a bearer token.
            return Ok(new LoginAccessViewModel
            {
                UserName = login.UserName,
                AccessToken = Startup.OAuthOptions.AccessTokenFormat.Protect(ticket)
            });
        }

        [HttpGet]
        [Route("Profile")]
        public IHttpActionResult Profile()
        {
            // User.Identity.Name comes from the token sent with the request, so a user is only
            // found for callers carrying a token from Token.
            var user = _loginProvider.FindUserName(User.Identity.Name);
            if (user == null)
            {
                Logger.Warning(LoggerController.ControllerName("Profile"), LoggerMessage.TypeMessage.Request, "Username [" + User.Identity.Name + "] is not registered",
                    "Profile", "GET", "Profile");
                return BadRequest("Username [" + User.Identity.Name + "] is not registered");
            }

            // Extended mode concatenates every group's NavigationDetail entries; otherwise
            // ToLiteVersion builds the list from the groups. With no groups the list stays empty.
            var isExtendedVersion = _configService.IsExtendedVersion(CompanyId);
            var userNavigateDetails = new List<NavigationDetail>();
            if (user.Group2.Any())
            {
                if (isExtendedVersion)
                {
                    user.Group2.ToList().ForEach(x =>
                    {
                        if (x.NavigationDetail.Any())
                        {
                            userNavigateDetails.AddRange(x.NavigationDetail
                                .ToList());
                        }
                    });
                }
                else
                {
                    userNavigateDetails = user.Group2.ToList().ToLiteVersion();
                }

                // Inactive groups are dropped only when at least one group is active: three groups
                // with none active keep all three. The navigation entries above were already taken
                // from every group, active or not.
                var listGroup = user.Group2.Where(o => o.IsActive);
                if (listGroup.Any())
                    user.Group2 = listGroup.ToList();
            }

            var customUser = new CustomUser(user)
            {
                NavigationDetails = userNavigateDetails,
                IsExtendedVersion = _configService.IsExtendedVersion(CompanyId)
            };
            // Only non-extended companies get LoggerMessage.VersionStatus as the message; extended
            // ones get null.
            customUser.Message = customUser.IsExtendedVersion ? null : LoggerMessage.VersionStatus;

            return Ok(customUser);
        }

        // GET api/Account/FindUserAd
        [AllowAnonymous]
        [HttpGet]
        [Route("FindUserAd")]
        public HttpResponseMessage FindUserAd(string userName, string providerKey)
        {
            if (!ModelState.IsValid)
            {
                return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
            }
            try
            {
                var user = _loginProvider.FindUserAdUser(userName, providerKey);
                if (user == null)
                {
                    return Request.CreateResponse(HttpStatusCode.NotFound, "User Not Found");
                }
                return Request.CreateResponse(HttpStatusCode.OK, user);
            }
            catch (Exception ex)
            {
                // Any failure of the lookup is reported as 400 with the exception text appended,
                // not as 500.
                var message = ex.Message ?? ex.InnerException.Message;
                return Request.CreateResponse(HttpStatusCode.BadRequest, "Server couldn't Be contacted -> " + message);
            }
        }

        // GET api/Account/FindByUserName
        [HttpGet]
        [Route("FindByUserName")]
        public IHttpActionResult FindByUserName(string userName)
        {
            var user = _loginProvider.FindUserName(userName);
            if (user == null)
            {
                return NotFound();
            }
            return Ok(user);
        }
        
        [AllowAnonymous]
        [HttpGet]
        [Route("ValidateUserName")]
        public HttpResponseMessage ValidateUserName(string userName)
        {
            // Anonymous check: an unknown name gives 404, and a known one returns only UserId,
            // UserName, DisplayName and ProviderKey.
            var user = _loginProvider.FindUserName(userName);
            if (user == null)
            {
                return SelridexResponse.NotFound();
            }
            var account = new { user.UserId, user.UserName, user.DisplayName, user.ProviderKey };

            // ToUpper makes the match case-insensitive, so "local" or "Local" also skip the
            // FindUserAdUser lookup.
            if (user.ProviderKey.ToUpper().Equals("LOCAL"))
            {
                return Request.CreateResponse(HttpStatusCode.OK, account);
            }

            // Non-local accounts must also be found by FindUserAdUser; otherwise the caller gets
            // 403 even though the local record exists.
            var adUser = _loginProvider.FindUserAdUser(user.UserName, user.ProviderKey);
            if (adUser == null)
            {
                return Request.CreateResponse(HttpStatusCode.Forbidden, "Couldn't find your account");
            }

            return Request.CreateResponse(HttpStatusCode.OK, account);
        }

        [Authorize]
        [HttpGet]
        [Route("Ping")]
        public IHttpActionResult Ping()
        {
            // Authorize means this empty 200 only reaches callers whose token is accepted, so a
            // client can test a token with this call.
            return Ok();
        }
               
        #region Helpers

        /// <summary>
        /// The provider is released only on managed disposal, before the base controller cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _loginProvider.Dispose();
            }
            base.Dispose(disposing);
        }
        
        #endregion
    }
}
