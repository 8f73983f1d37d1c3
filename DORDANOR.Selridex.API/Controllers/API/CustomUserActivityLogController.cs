/*
 * Exposes activity, validation, transaction and process-time logs under api/UserActivityLog, plus
 * endpoints that clear logs and report server time. The four log reads share one pattern: they
 * take a sequence from IUserActivityLogService and apply the client's OData query options to it.
 * $select and $expand are ignored, and the result is wrapped in a PageResult with the total count
 * OData stores on the request. Access is gated per action by WebApiAuthorize or
 * SelridexWebApiAuthorize attributes.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Service;
using DORDANOR.Selridex.Service.Abstracts;
using Repository.Pattern.UnitOfWork;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Extensions;
using Microsoft.AspNet.OData.Query;

namespace DORDANOR.Selridex.API.Controllers.API
{
    [RoutePrefix("api/UserActivityLog")]
    public class CustomUserActivityLogController : SelridexApiController
    {
        #region :: VARIABLES ::

        private readonly IUnitOfWorkAsync _unitOfWorkAsync;
        private readonly IUserActivityLogService _service;

        #endregion

        #region :: CONSTRUCTOR ::

        public CustomUserActivityLogController(IUnitOfWorkAsync unitOfWorkAsync, IUserActivityLogService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
        }

        #endregion

        #region :: ACTION RESULTS ::

        /// <summary>Get User Activity Log.</summary>
        /// <returns>
        /// The <see cref="PageResult{T}"/>.
        /// </returns>
        [WebApiAuthorize("Sys Admin", "Admin")]
        [HttpGet]
        [Route("GetUserActivityLog")]
        public PageResult<UserActivityLog> GetUserActivityLog(ODataQueryOptions Options)
        {
            // The CompanyId filter comes before the OData options, so client filters and paging
            // only ever see this company's rows.
            var query = _service.Queryable().Where(o => o.CompanyId == CompanyId).AsQueryable();
            // The second argument of ApplyTo lists options to ignore, so $filter, $orderby, $skip,
            // $top and $count apply while $select and $expand do not. This keeps the element type
            // UserActivityLog, so the as-cast does not yield null.
            var results = Options.ApplyTo(query, AllowedQueryOptions.Select | AllowedQueryOptions.Expand) as IQueryable<UserActivityLog>;

            // No next-page link is supplied, and TotalCount is set by ApplyTo only when the client
            // asked for $count=true; otherwise it is null.
            return new PageResult<UserActivityLog>(
                results,
                null,
                Request.ODataProperties().TotalCount);
        }

        /// <summary>Get Validation Activity Log.</summary>
        /// <returns>
        /// The <see cref="PageResult{T}"/>.
        /// </returns>
        [WebApiAuthorize("Sys Admin", "Admin")]
        [HttpGet]
        [Route("GetValidationActivityLog")]
        public PageResult<ValidationLog> GetValidationActivityLog(ODataQueryOptions Options)
        {
            // Company scoping is passed into the service call here rather than added as a Where
            // clause.
            var query = _service.GetValidationActivityLog(CompanyId);
            // AsQueryable lets ApplyTo run on whatever sequence the service returns; if that
            // sequence is already in memory, the OData options are evaluated in memory.
            var results = Options.ApplyTo(query.AsQueryable(), AllowedQueryOptions.Select | AllowedQueryOptions.Expand) as IQueryable<ValidationLog>;

            return new PageResult<ValidationLog>(
                results,
                null,
                Request.ODataProperties().TotalCount);
        }

        /// <summary>Get Transaction Activity Log.</summary>
        /// <returns>
        /// The <see cref="PageResult{T}"/>.
        /// </returns>
        [WebApiAuthorize("Sys Admin", "Admin")]
        [HttpGet]
        [Route("GetTransactionActivityLog")]
        public PageResult<TransactionLog> GetTransactionActivityLog(ODataQueryOptions Options)
        {
            // Takes no CompanyId, unlike the two reads above, and otherwise follows the same
            // ignore rules and paging shape.
            var query = _service.GetTransactionActivityLog();
            var results = Options.ApplyTo(query.AsQueryable(), AllowedQueryOptions.Select | AllowedQueryOptions.Expand) as IQueryable<TransactionLog>;

            return new PageResult<TransactionLog>(
                results,
                null,
                Request.ODataProperties().TotalCount);
        }

        /// <summary>Get Inbound,Outbound,Rekon View Transaction Log.</summary>
        /// <returns>
        /// The <see cref="PageResult{T}"/>.
        /// </returns>
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [HttpGet]
        [Route("GetViewTransactionLog")]
        public PageResult<ViewTransactionLog> GetViewTransactionLog(ODataQueryOptions Options)
        {
            // Open to the User role as well as admins, with the same $select and $expand handling
            // as the other log reads.
            var query = _service.GetViewTransactionLog();
            var results = Options.ApplyTo(query.AsQueryable(), AllowedQueryOptions.Select | AllowedQueryOptions.Expand) as IQueryable<ViewTransactionLog>;

            return new PageResult<ViewTransactionLog>(
                results,
                null,
                Request.ODataProperties().TotalCount);
        }

        /// <summary>Get List Process Time.</summary>
        /// <returns>
        /// The <see cref="IEnumerable{T}"/>.
        /// </returns>
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [HttpGet]
        [Route("GetListProcessTime")]
        public IEnumerable<ProcessTime> GetListProcessTime(int segmenId, int period, string type)
        {
            // A direct pass-through: segmenId, period and type reach the service unchanged, and
            // the result is neither paged nor OData-filtered.
            return _service.GetListProcessTime(segmenId, period, type);
        }

        [HttpGet]
        [Route("ClearActivityLog")]
        [SelridexWebApiAuthorize(UserActivityLogModule.ModuleId, "Clear")]
        public IHttpActionResult ClearActivityLog(int typeLog)
        {
            // typeLog tells the service which log to clear, the clear is scoped to the caller's
            // CompanyId, and the response has no body.
            _service.ClearActivityLog(typeLog, CompanyId);
            return Ok();
        }

        /// <summary>Get Server Date.</summary>
        /// <returns>
        /// The <see cref="IHttpActionResult"/>.
        /// </returns>
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [HttpGet]
        [Route("GetDateServer")]
        public IHttpActionResult GetDateServer()
        {
            // DateTime.Now is the server's local time, so clients see the server's clock and zone
            // rather than UTC.
            return Ok(DateTime.Now);
        }

        /// <summary>Get Current Segmen Period.</summary>
        /// <returns>
        /// The <see cref="IHttpActionResult"/>.
        /// </returns>
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [HttpGet]
        [Route("GetPeriodSegmen")]
        public IHttpActionResult GetPeriodSegmen()
        {
            // Converts the same local server time into a segmen period through
            // LoggerDateTime.ToSegmenPeriod.
            return Ok(LoggerDateTime.ToSegmenPeriod(DateTime.Now));
        }

        #endregion

        #region :: Custom Method ::

        /// <summary>
        /// The unit of work is disposed only when disposing is true, and before base cleanup runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _unitOfWorkAsync.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool IsExists(int key)
        {
            // key is compared with CompanyId, so this reports whether any log row exists for that
            // company, not whether a log with that id exists.
            return _service.Query(e => e.CompanyId == key).Select().Any();
        }
        #endregion

    }
}
