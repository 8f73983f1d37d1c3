// Stand-in for Microsoft.Owin.Host.SystemWeb, which started OWIN applications under IIS: an
// HTTP module (registered in Web.config) that finds the assembly's [OwinStartup] class, runs its
// Configuration once, signs in the user of an "Authorization: Bearer" token (HttpContext.User),
// and hands each request to what Startup set up: /signalr to the SignalR transport that
// MapSignalR registered, everything else to the Web API configuration given to UseWebApi,
// through Web API's own System.Web handler (HttpControllerHandler), whose awaits go on with the
// request's HttpContext.Current, as under IIS.
using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Compilation;
using System.Web.Http;
using System.Web.Http.Hosting;
using System.Web.Http.WebHost;
using System.Web.Routing;
using Microsoft.Owin.Security.OAuth;
using Owin;

namespace Microsoft.Owin.Host.SystemWeb
{
    public class OwinHttpModule : IHttpModule
    {
        private static readonly object Gate = new object();
        private static AppBuilder _app;
        private static HttpServer _server;

        /// <summary>The IHttpHandler that serves /signalr, if Startup mapped SignalR.</summary>
        public static Func<IHttpHandler> SignalRHandler { get; set; }

        public void Init(HttpApplication application)
        {
            Start();
            application.AuthenticateRequest += (sender, e) =>
            {
                var context = ((HttpApplication)sender).Context;
                var identity = OAuthBearerAuthentication.Authenticate(context.Request.Headers["Authorization"]);
                if (identity != null)
                    context.User = new ClaimsPrincipal(identity);
            };
            application.PostResolveRequestCache += (sender, e) =>
            {
                var context = ((HttpApplication)sender).Context;
                var path = context.Request.AppRelativeCurrentExecutionFilePath ?? string.Empty;
                if (path.StartsWith("~/signalr", StringComparison.OrdinalIgnoreCase) && SignalRHandler != null)
                    context.RemapHandler(SignalRHandler());
                else
                    context.RemapHandler(new HttpControllerHandler(new RouteData(), new RouteAnew(_server)));
            };
        }

        private static void Start()
        {
            lock (Gate)
            {
                if (_app != null)
                    return;
                var startup = BuildManager.GetReferencedAssemblies().Cast<Assembly>()
                    .SelectMany(a => a.GetCustomAttributes<OwinStartupAttribute>())
                    .Single();
                var app = new AppBuilder();
                var configuration = startup.StartupType.GetMethod("Configuration", new[] { typeof(IAppBuilder) });
                configuration.Invoke(Activator.CreateInstance(startup.StartupType), new object[] { app });
                _server = new HttpServer((HttpConfiguration)app.Properties[typeof(HttpConfiguration).FullName]);
                _app = app;
            }
        }

        public void Dispose()
        {
            // The server and the app are shared by every module instance; none holds its own.
        }

        /// <summary>
        /// HttpControllerHandler brings the System.Web route data along; Web API routes the
        /// request itself once that is taken away.
        /// </summary>
        private class RouteAnew : DelegatingHandler
        {
            public RouteAnew(HttpMessageHandler server) : base(server)
            {
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                request.Properties.Remove(HttpPropertyKeys.HttpRouteDataKey);
                request.GetRequestContext().RouteData = null;
                Task<HttpResponseMessage> response = null;
                new RequestSynchronizationContext(HttpContext.Current).Run(() => response = base.SendAsync(request, cancellationToken));
                return response;
            }
        }

        /// <summary>
        /// Under IIS the continuations of a request's awaits ran with its HttpContext.Current. Mono
        /// keeps it in the thread's illogical call context, which a continuation loses when it runs
        /// in the execution context captured at its await. So the request's work runs with that
        /// flow suppressed (a continuation keeps the context of the thread that runs it) and with
        /// this synchronization context, which runs each continuation with the request's context.
        /// </summary>
        private class RequestSynchronizationContext : SynchronizationContext
        {
            private readonly HttpContext _context;

            public RequestSynchronizationContext(HttpContext context)
            {
                _context = context;
            }

            public void Run(Action work)
            {
                var previous = Current;
                var flow = ExecutionContext.IsFlowSuppressed() ? (AsyncFlowControl?)null : ExecutionContext.SuppressFlow();
                SetSynchronizationContext(this);
                try
                {
                    work();
                }
                finally
                {
                    SetSynchronizationContext(previous);
                    flow?.Undo();
                }
            }

            public override void Post(SendOrPostCallback callback, object state)
            {
                base.Post(o => Send(callback, o), state);
            }

            public override void Send(SendOrPostCallback callback, object state)
            {
                var previous = HttpContext.Current;
                HttpContext.Current = _context;
                try
                {
                    Run(() => callback(state));
                }
                finally
                {
                    HttpContext.Current = previous;
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return new RequestSynchronizationContext(_context);
            }
        }
    }
}
