/*
 * Exposes HTTP endpoints under api/Job that run a job, start manual data feeding, generate report
 * data, and list or stop queued jobs. Each action does at most a light check and then hands the
 * request to IJobService, along with the caller's UserId or CompanyId from the base controller.
 * The checks are job or segmen existence, a non-empty body, or an allowed period. ExecuteJob
 * awaits the service, while the other actions call it synchronously and answer through
 * SelridexResponse or a 200 response carrying the service result.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Service;
using DORDANOR.Selridex.Service.Abstracts;
using Repository.Pattern.UnitOfWork;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

namespace DORDANOR.Selridex.API.Controllers.API
{
    [RoutePrefix("api/Job")]
    public class CustomJobController : SelridexApiController
    {
        #region :: VARIABLES ::

        /// <summary>
        /// _service does the work of every action; the segmen service is used only to check that a
        /// segmen exists before single manual feeding.
        /// </summary>
        private readonly IJobService _service;
        private readonly ISegmenService _serviceSegmen;
        private readonly IJobNotificationService _serviceNotification;
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;
        private readonly IAppConfigService _configService;

        #endregion

        #region :: CONSTRUCTOR ::

        /// <summary>
        /// All five dependencies arrive through the constructor and are stored without null checks.
        /// </summary>
        public CustomJobController(IUnitOfWorkAsync unitOfWorkAsync, IJobService service, ISegmenService serviceSegmen, IJobNotificationService serviceNotification, IAppConfigService configService)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
            _serviceSegmen = serviceSegmen;
            _serviceNotification = serviceNotification;
            _configService = configService;
        }

        #endregion

        #region :: ACTION RESULTS ::

        /// <summary>Execute Job.</summary>
        /// <returns>
        /// The <see cref="IHttpActionResult"/>.
        /// </returns>
        [HttpPost]
        [Route("ExecuteJob")]
        [Logger("Executing Job")]
        public async Task<IHttpActionResult> ExecuteJob(int jobId)
        {
            // The lookup comes first, so an unknown id returns 404 without ExecuteJob ever being
            // called.
            var job = await _service.FindAsync(jobId);
            if (job == null)
            {
                return NotFound();
            }

            await _service.ExecuteJob(jobId, UserId);

            // The body is the job object loaded before ExecuteJob ran, not a fresh read taken
            // after it.
            return Ok(job);
        }

        /// <summary>Execute Feeding Manual.</summary>
        /// <returns>
        /// The <see cref="HttpResponseMessage"/>.
        /// </returns>
        [HttpPost]
        [Route("FeedingDataManual")]
        [Logger("Running Feeding Manually")]
        [SelridexWebApiAuthorize(DataFeedingModule.ModuleId, "Run Feeding")]
        public HttpResponseMessage FeedingDataManual(int segmenId, int? period)
        {
            // Only the segmen's existence is checked; period may be null and is passed through
            // unchanged for the service to interpret.
            if(_serviceSegmen.Find(segmenId) == null)
            {
                return SelridexResponse.NotFound();
            }
            _service.FeedingDataManual(segmenId, UserId, period);
            return SelridexResponse.Ok();
        }

        /// <summary>Execute Feeding Manual. With multiple segmen.</summary>
        /// <returns>
        /// The <see cref="HttpResponseMessage"/>.
        /// </returns>
        [HttpPost]
        [Route("MultipleFeedingDataManual")]
        [Logger("Running Multiple Feeding Manually")]
        [SelridexWebApiAuthorize(DataFeedingModule.ModuleId, "Run Feeding")]
        public HttpResponseMessage MultipleFeedingDataManual(string segmenIds, int? period)
        {
            // Unlike the single-segmen action, segmenIds is forwarded as the raw string with no
            // parsing or existence check here, so its format is handled entirely by the service.
            _service.MultipleFeedingDataManual(segmenIds, UserId, period);

            return SelridexResponse.Ok();
        }

        /// <summary>Get List Data Feeding</summary>
        /// <returns>
        /// The <see cref="HttpResponseMessage"/>.
        /// </returns>
        [HttpGet]
        [Route("ListDataFeeding")]
        [Logger("Get List Data Feeding")]
        public HttpResponseMessage GetListDataFeeding(int pageNumber, int pageSize)
        {
            // Paging values go straight to the service together with the caller's CompanyId;
            // pageNumber and pageSize are not range-checked here.
            var result = _service.GetListDataFeeding(CompanyId, pageNumber, pageSize);
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        [HttpPost]
        [Route("GenerateDataReport")]
        [Logger("Proccesing Generate Data Report")]
        [SelridexWebApiAuthorize(DataFeedingModule.ModuleId, "Run Process")]
        public HttpResponseMessage GenerateDataReport([FromBody] IEnumerable<GenerateParam> generateParams)
        {
            // A null or empty body is rejected first, because the period check below reads
            // FirstOrDefault() and would fail on an empty list.
            if (generateParams == null || !generateParams.Any())
                return SelridexResponse.BadRequest();
            // Only the first item's Period decides whether the whole batch may run; with two
            // items, the second item's Period is never checked.
            if (!SelridexWebApiCorrection.OnAction(generateParams.FirstOrDefault().Period))
                return SelridexResponse.Forbidden("You can only take this action in this period");

            _service.ProcessGenerateData(generateParams, UserId);

            return SelridexResponse.Ok();
        }

        [HttpGet]
        [Route("GetListJobQueue")]
        [Logger("Get List Job Queue")]
        public HttpResponseMessage GetListJobQueue()
        {
            // No user or company value is passed, so the queue is returned exactly as the service
            // builds it.
            var result = _service.GetListJobQueue();
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        [HttpGet]
        [Route("KillProccessJob")]
        [Logger("Kill Proccess Job")]
        [SelridexWebApiAuthorize(DataFeedingModule.ModuleId, "Run Feeding,Run Process")]
        public HttpResponseMessage KillProccessJob(string segmenIds, string jobType)
        {
            // Both segmenIds and jobType are forwarded as plain strings, and the authorize
            // attribute lists "Run Feeding" and "Run Process" together in one string.
            _service.KillProccessJob(segmenIds, jobType);

            return SelridexResponse.Ok();
        }
        #endregion
    }
}
