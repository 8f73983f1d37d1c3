// Stand-in for Microsoft.AspNet.WebApi.Owin (UseWebApi, SuppressDefaultHostAuthentication,
// HostAuthenticationFilter): only a bearer token read by the OAuth stand-in authenticates a
// Web API request.
using System.Net.Http;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Filters;
using Microsoft.Owin.Security.OAuth;
using Owin;

namespace System.Web.Http
{
    public static class HostAuthenticationExtensions
    {
        public static void SuppressDefaultHostAuthentication(this HttpConfiguration configuration)
        {
            configuration.MessageHandlers.Insert(0, new SuppressHostPrincipalHandler());
        }

        private class SuppressHostPrincipalHandler : DelegatingHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var anonymous = new ClaimsPrincipal(new ClaimsIdentity());
                request.GetRequestContext().Principal = anonymous;
                Thread.CurrentPrincipal = anonymous;
                return base.SendAsync(request, cancellationToken);
            }
        }
    }

    public class HostAuthenticationFilter : IAuthenticationFilter
    {
        private readonly string _authenticationType;

        public HostAuthenticationFilter(string authenticationType)
        {
            _authenticationType = authenticationType;
        }

        public bool AllowMultiple { get { return true; } }

        public Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
        {
            var authorization = context.Request.Headers.Authorization;
            var identity = authorization == null ? null : OAuthBearerAuthentication.Authenticate(authorization.ToString());
            if (identity != null && identity.AuthenticationType == _authenticationType)
                context.Principal = new ClaimsPrincipal(identity);
            return Task.FromResult(0);
        }

        /// <summary>
        /// Empty, where the real filter adds an OWIN challenge for its authentication type.
        /// </summary>
        public Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
        {
            return Task.FromResult(0);
        }
    }
}

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        /// <summary>
        /// Only stores the configuration, where the real UseWebApi adds Web API middleware to the
        /// pipeline.
        /// </summary>
        public static IAppBuilder UseWebApi(this IAppBuilder app, System.Web.Http.HttpConfiguration configuration)
        {
            app.Properties[typeof(System.Web.Http.HttpConfiguration).FullName] = configuration;
            return app;
        }
    }
}
