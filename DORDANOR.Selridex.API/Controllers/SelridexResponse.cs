using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace DORDANOR.Selridex.API.Controllers
{
    public static class SelridexResponse
    {
        private static HttpRequestMessage _response;

        public static HttpResponseMessage Ok()
        {
            _response = new HttpRequestMessage();
            return _response.CreateResponse(HttpStatusCode.OK);
        }

        public static HttpResponseMessage Ok<T>(T result) where T : class
        {
            _response = new HttpRequestMessage();
            return _response.CreateResponse(HttpStatusCode.OK, result, new HttpConfiguration());
        }

        public static HttpResponseMessage Forbidden()
        {
            _response = new HttpRequestMessage();
            return _response.CreateResponse(HttpStatusCode.Forbidden);
        }

        public static HttpResponseMessage Forbidden<T>(T result) where T : class
        {
            _response = new HttpRequestMessage();
            return _response.CreateResponse(HttpStatusCode.Forbidden, result, new HttpConfiguration());
        }

        public static HttpResponseMessage NotFound()
        {
            _response = new HttpRequestMessage();
            return _response.CreateResponse(HttpStatusCode.NotFound);
        }

        public static HttpResponseMessage NotFound<T>(T result) where T : class
        {
            _response = new HttpRequestMessage();
            return _response.CreateResponse(HttpStatusCode.NotFound, result, new HttpConfiguration());
        }

        public static HttpResponseMessage InternalServerError()
        {
            _response = new HttpRequestMessage();
            return _response.CreateResponse(HttpStatusCode.InternalServerError);
        }

        public static HttpResponseMessage InternalServerError<T>(T result) where T : class
        {
            _response = new HttpRequestMessage();
            return _response.CreateResponse(HttpStatusCode.InternalServerError, result, new HttpConfiguration());
        }

        public static HttpResponseMessage BadRequest()
        {
            _response = new HttpRequestMessage();
            return _response.CreateResponse(HttpStatusCode.BadRequest);
        }

        public static HttpResponseMessage BadRequest<T>(T result) where T : class
        {
            _response = new HttpRequestMessage();
            return _response.CreateResponse(HttpStatusCode.BadRequest, result, new HttpConfiguration());
        }
    }
}
