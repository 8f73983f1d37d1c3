/*
 * Serves reporting types over OData. Reads return queryables that EnableQuery shapes from the
 * request's query options. Writes set the entity's ObjectState, stage it through the service and
 * commit it with the injected unit of work's SaveChangesAsync. Put and Patch turn a concurrency
 * failure into 404 when the row no longer exists and rethrow it otherwise. Reads admit the Sys
 * Admin, Admin and User roles; writes admit only Sys Admin and Admin.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Service;
using System;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Routing;
using Repository.Pattern.UnitOfWork;

namespace DORDANOR.Selridex.API.Controllers
{
    public class ReportablePeriodController : SelridexODataController
    {
        private readonly IReportablePeriodService _service;
        /// <summary>
        /// Commits whatever the service has staged; it is disposed together with this controller.
        /// </summary>
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;

        public ReportablePeriodController(IUnitOfWorkAsync unitOfWorkAsync, IReportablePeriodService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
        }

        // GET odata/ReportablePeriod
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public IQueryable<ReportablePeriod> GetReportablePeriod()
        {
            // Returned without running it, so OData query options such as $filter and $orderby are
            // composed onto the query before it executes.
            return _service.Queryable();
        }

        // GET odata/ReportablePeriod(5)
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public SingleResult<ReportablePeriod> GetReportablePeriod([FromODataUri] int key)
        {
            // SingleResult marks the query as yielding zero or one period, so EnableQuery can
            // apply $select and $expand to the single match.
            return SingleResult.Create(_service.Queryable().Where(reportablePeriod => reportablePeriod.ReportablePeriodId == key));
        }

        // PUT odata/ReportablePeriod(5)
        [WebApiAuthorize(new[] { "Sys Admin", "Admin" })]
        public async Task<IHttpActionResult> Put(int key, ReportablePeriod reportablePeriod)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The URL key must equal the body's id. Otherwise a PUT to ReportablePeriod(5)
            // carrying id 6 would overwrite period 6.
            if (key != reportablePeriod.ReportablePeriodId)
            {
                return BadRequest();
            }

            // Put replaces the entity with the client's copy, so the state is set to Modified
            // before Update hands it to the repository.
            reportablePeriod.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Modified;
            _service.Update(reportablePeriod);

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency error is rechecked with a fresh existence query. If the period has
                // been deleted in the meantime, the client gets 404; otherwise the original
                // exception is rethrown with its stack intact.
                if (!ReportablePeriodExists(key))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return Updated(reportablePeriod);
        }

        // POST odata/ReportablePeriod
        [WebApiAuthorize(new[] { "Sys Admin", "Admin" })]
        public async Task<IHttpActionResult> Post(ReportablePeriod reportablePeriod)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // Marked Added so that the save inserts it. Unlike Put and Patch, failures from this
            // save are not caught here and reach the caller.
            reportablePeriod.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Added;
            _service.Insert(reportablePeriod);
            await _unitOfWorkAsync.SaveChangesAsync();

            return Created(reportablePeriod);
        }

        // PATCH odata/ReportablePeriod(5)
        [WebApiAuthorize(new[] { "Sys Admin", "Admin" })]
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] int key, Delta<ReportablePeriod> patch)
        {
            // The delta's instance is validated before any lookup, so an invalid body fails with
            // 400 without touching the database.
            Validate(patch.GetInstance());

            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            var reportablePeriod = await _service.FindAsync(key);
            if (reportablePeriod == null)
            {
                return NotFound();
            }

            // Only the properties present in the request body are copied onto the loaded period;
            // the rest keep their stored values.
            patch.Patch(reportablePeriod);

            // No Update call is made here: the loaded entity is changed in place, and only its
            // state is set before saving.
            reportablePeriod.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Modified;
            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!ReportablePeriodExists(key))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return Updated(reportablePeriod);
        }

        // DELETE odata/ReportablePeriod(5)
        [WebApiAuthorize(new[] { "Sys Admin", "Admin" })]
        public async Task<IHttpActionResult> Delete([FromODataUri] int key)
        {
            // Loading the row first lets a missing key answer 404 instead of failing during the
            // save.
            var reportablePeriod = await _service.FindAsync(key);
            if (reportablePeriod == null)
            {
                return NotFound();
            }

            reportablePeriod.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Deleted;
            _service.Delete(reportablePeriod);
            await _unitOfWorkAsync.SaveChangesAsync();

            return StatusCode(HttpStatusCode.NoContent);
        }

        // GET odata/ReportablePeriod(5)/User
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public SingleResult<User> GetUser([FromODataUri] int key)
        {
            // Follows the period's User reference. An unknown key or an empty reference yields an
            // empty single result.
            return SingleResult.Create(_service.Queryable().Where(m => m.ReportablePeriodId == key).Select(m => m.User));
        }

        // GET odata/ReportablePeriod(5)/User1
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public SingleResult<User> GetUser1([FromODataUri] int key)
        {
            // Works like GetUser but follows the separate User1 navigation property.
            return SingleResult.Create(_service.Queryable().Where(m => m.ReportablePeriodId == key).Select(m => m.User1));
        }

        // GET odata/ReportablePeriod(5)/Segmen
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public IQueryable<Segmen> GetSegmen([FromODataUri] int key)
        {
            // SelectMany flattens the period's Segmen collection, so an unknown key gives an empty
            // collection rather than 404.
            return _service.Queryable().Where(m => m.ReportablePeriodId == key).SelectMany(m => m.Segmen);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The injected unit of work is released together with the controller, only on
                // explicit disposal.
                _unitOfWorkAsync.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Called only after a concurrency failure, to tell a deleted row apart from a conflicting
        /// edit.
        /// </summary>
        private bool ReportablePeriodExists(int key)
        {
            return _service.Query(e => e.ReportablePeriodId == key).Select().Any();
        }
    }
}
