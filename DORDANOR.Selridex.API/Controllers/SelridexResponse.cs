/*
 * Builds HttpResponseMessages with a fixed status code for code that has no request at hand, as
 * ValidateUserName does for its 404. Every method makes a new HttpRequestMessage and calls
 * CreateResponse on it. The generic overloads also pass a new HttpConfiguration, so the body can
 * be serialized by its default formatters.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace DORDANOR.Selridex.API.Controllers
{
    public static class SelridexResponse
    {
        /// <summary>
        /// Static and shared by all callers, but every method overwrites it and uses it at once, so
        /// nothing depends on its earlier value.
        /// </summary>
        private static HttpRequestMessage _request;

        /// <summary>
        /// The non-generic overloads return an empty body with only the status code.
        /// </summary>
        public static HttpResponseMessage Ok()
        {
            _request = new HttpRequestMessage();
            return _request.CreateResponse(HttpStatusCode.OK);
        }

        public static HttpResponseMessage Ok<T>(T result) where T : class
        {
            _request = new HttpRequestMessage();
            // The class constraint limits bodies to reference types; with no Accept header on the
            // fresh request, negotiation picks the first default formatter, JSON.
            return _request.CreateResponse(HttpStatusCode.OK, result, new HttpConfiguration());
        }

        public static HttpResponseMessage Forbidden()
        {
            _request = new HttpRequestMessage();
            return _request.CreateResponse(HttpStatusCode.Forbidden);
        }

        public static HttpResponseMessage Forbidden<T>(T result) where T : class
        {
            _request = new HttpRequestMessage();
            return _request.CreateResponse(HttpStatusCode.Forbidden, result, new HttpConfiguration());
        }

        public static HttpResponseMessage NotFound()
        {
            _request = new HttpRequestMessage();
            return _request.CreateResponse(HttpStatusCode.NotFound);
        }

        public static HttpResponseMessage NotFound<T>(T result) where T : class
        {
            _request = new HttpRequestMessage();
            return _request.CreateResponse(HttpStatusCode.NotFound, result, new HttpConfiguration());
        }

        public static HttpResponseMessage InternalServerError()
        {
            _request = new HttpRequestMessage();
            return _request.CreateResponse(HttpStatusCode.InternalServerError);
        }

        public static HttpResponseMessage InternalServerError<T>(T result) where T : class
        {
            _request = new HttpRequestMessage();
            return _request.CreateResponse(HttpStatusCode.InternalServerError, result, new HttpConfiguration());
        }

        public static HttpResponseMessage BadRequest()
        {
            _request = new HttpRequestMessage();
            return _request.CreateResponse(HttpStatusCode.BadRequest);
        }

        public static HttpResponseMessage BadRequest<T>(T result) where T : class
        {
            _request = new HttpRequestMessage();
            return _request.CreateResponse(HttpStatusCode.BadRequest, result, new HttpConfiguration());
        }
    }
}
