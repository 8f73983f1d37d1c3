// Stand-in for Microsoft.AspNet.WebApi.Cors (EnableCorsAttribute, EnableCors): a message handler
// answers preflight requests and adds the Access-Control-* headers of the policy to responses
// of requests that carry an Origin header.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Cors;

namespace System.Web.Http.Cors
{
    public interface ICorsPolicyProvider
    {
        IList<string> Origins { get; }
        IList<string> Headers { get; }
        IList<string> Methods { get; }
        IList<string> ExposedHeaders { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class EnableCorsAttribute : Attribute, ICorsPolicyProvider
    {
        public EnableCorsAttribute(string origins, string headers, string methods, string exposedHeaders)
        {
            // Null or empty origins give an empty list here, so no request gets CORS headers,
            // unlike Web API, whose attribute throws ArgumentException.
            Origins = Split(origins);
            Headers = Split(headers);
            Methods = Split(methods);
            ExposedHeaders = Split(exposedHeaders);
        }

        public IList<string> Origins { get; private set; }
        public IList<string> Headers { get; private set; }
        public IList<string> Methods { get; private set; }
        public IList<string> ExposedHeaders { get; private set; }

        private static IList<string> Split(string values)
        {
            return (values ?? string.Empty).Split(',').Select(v => v.Trim()).Where(v => v.Length > 0).ToList();
        }
    }
}

namespace System.Web.Http
{
    public static class CorsHttpConfigurationExtensions
    {
        public static void EnableCors(this HttpConfiguration httpConfiguration, ICorsPolicyProvider defaultPolicyProvider)
        {
            // Only this default policy is used; [EnableCors] on controllers or actions is ignored
            // here, unlike Web API, which prefers those attributes.
            httpConfiguration.MessageHandlers.Add(new CorsMessageHandler(defaultPolicyProvider));
        }

        private class CorsMessageHandler : DelegatingHandler
        {
            private readonly ICorsPolicyProvider _policy;

            public CorsMessageHandler(ICorsPolicyProvider policy)
            {
                _policy = policy;
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var origin = request.Headers.Contains("Origin") ? request.Headers.GetValues("Origin").First() : null;
                if (origin == null || !(_policy.Origins.Contains("*") || _policy.Origins.Contains(origin)))
                    return await base.SendAsync(request, cancellationToken);
                HttpResponseMessage response;
                if (request.Method == HttpMethod.Options && request.Headers.Contains("Access-Control-Request-Method"))
                {
                    // Preflight always gets 200 here, whatever is requested, unlike Web API, which
                    // answers 400 when the method or headers are not allowed.
                    response = request.CreateResponse(HttpStatusCode.OK);
                    var method = request.Headers.GetValues("Access-Control-Request-Method").First();
                    response.Headers.Add("Access-Control-Allow-Methods", _policy.Methods.Contains("*") ? method : string.Join(",", _policy.Methods));
                    if (request.Headers.Contains("Access-Control-Request-Headers"))
                        response.Headers.Add("Access-Control-Allow-Headers", _policy.Headers.Contains("*")
                            ? string.Join(",", request.Headers.GetValues("Access-Control-Request-Headers")) : string.Join(",", _policy.Headers));
                }
                else
                {
                    response = await base.SendAsync(request, cancellationToken);
                    var exposed = _policy.ExposedHeaders.Contains("*")
                        ? response.Headers.Select(h => h.Key).Concat(response.Content == null ? new string[0] : response.Content.Headers.Select(h => h.Key))
                        : _policy.ExposedHeaders;
                    exposed = exposed.Concat(_policy.ExposedHeaders.Where(h => h != "*")).Distinct().ToList();
                    if (exposed.Any())
                        response.Headers.Add("Access-Control-Expose-Headers", string.Join(",", exposed));
                }
                response.Headers.Add("Access-Control-Allow-Origin", _policy.Origins.Contains("*") ? "*" : origin);
                return response;
            }
        }
    }
}
