/*
 * Serves reporting types over OData and their RegulatorReportingType collections. GET endpoints
 * return unexecuted queries for EnableQuery to shape. PUT, POST, PATCH and DELETE set the entity's
 * ObjectState, pass it to the service, and commit it through the injected unit of work. Put and
 * Patch report 404 after a concurrency failure if the row has vanished, and rethrow otherwise.
 * Only Sys Admin and Admin may write, while User may also read.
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
    public class ReportingTypeController : SelridexODataController
    {
        private readonly IReportingTypeService _service;
        /// <summary>
        /// Shared by every write action to commit staged changes; it is disposed in Dispose.
        /// </summary>
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;

        public ReportingTypeController(IUnitOfWorkAsync unitOfWorkAsync, IReportingTypeService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
        }

        // GET odata/ReportingType
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public IQueryable<ReportingType> GetReportingType()
        {
            // Left as a query so that OData options run as part of it rather than against a loaded
            // list.
            return _service.Queryable();
        }

        // GET odata/ReportingType(5)
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public SingleResult<ReportingType> GetReportingType([FromODataUri] int key)
        {
            // Wraps the id filter so that the response is a single entity, or empty when no type
            // has this id.
            return SingleResult.Create(_service.Queryable().Where(reportingType => reportingType.ReportingTypeId == key));
        }

        // PUT odata/ReportingType(5)
        [WebApiAuthorize(new[] { "Sys Admin", "Admin" })]
        public async Task<IHttpActionResult> Put(int key, ReportingType reportingType)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // Rejects a body whose id differs from the URL key, so a request to one reporting type
            // cannot rewrite another.
            if (key != reportingType.ReportingTypeId)
            {
                return BadRequest();
            }

            // The client's full copy replaces the stored row, so it is flagged Modified before
            // being passed to Update.
            reportingType.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Modified;
            _service.Update(reportingType);

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // After a concurrency error, a fresh query decides the outcome: a missing row
                // becomes 404, and a row that still exists means a genuine conflict, so the
                // exception is rethrown.
                if (!ReportingTypeExists(key))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return Updated(reportingType);
        }

        // POST odata/ReportingType
        [WebApiAuthorize(new[] { "Sys Admin", "Admin" })]
        public async Task<IHttpActionResult> Post(ReportingType reportingType)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // Flagged Added so that the save inserts a new row. This save has no catch, so
            // database errors propagate unchanged.
            reportingType.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Added;
            _service.Insert(reportingType);
            await _unitOfWorkAsync.SaveChangesAsync();

            return Created(reportingType);
        }

        // PATCH odata/ReportingType(5)
        [WebApiAuthorize(new[] { "Sys Admin", "Admin" })]
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] int key, Delta<ReportingType> patch)
        {
            // Validates the delta's instance first, so a bad body returns 400 before the entity is
            // fetched.
            Validate(patch.GetInstance());

            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            var reportingType = await _service.FindAsync(key);
            if (reportingType == null)
            {
                return NotFound();
            }

            // Copies only the properties sent in the request onto the stored reporting type;
            // unsent ones are left as loaded.
            patch.Patch(reportingType);

            // The entity loaded by FindAsync is edited in place, so setting its state is the only
            // step before saving; Update is not called.
            reportingType.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Modified;
            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!ReportingTypeExists(key))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return Updated(reportingType);
        }

        // DELETE odata/ReportingType(5)
        [WebApiAuthorize(new[] { "Sys Admin", "Admin" })]
        public async Task<IHttpActionResult> Delete([FromODataUri] int key)
        {
            // A lookup before deletion turns an unknown key into 404 rather than a failed save.
            var reportingType = await _service.FindAsync(key);
            if (reportingType == null)
            {
                return NotFound();
            }

            reportingType.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Deleted;
            _service.Delete(reportingType);
            await _unitOfWorkAsync.SaveChangesAsync();

            return StatusCode(HttpStatusCode.NoContent);
        }

        // GET odata/ReportingType(5)/RegulatorReportingType
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public IQueryable<RegulatorReportingType> GetRegulatorReportingType([FromODataUri] int key)
        {
            // SelectMany yields the type's RegulatorReportingType items. An unknown key gives an
            // empty collection, not 404.
            return _service.Queryable().Where(m => m.ReportingTypeId == key).SelectMany(m => m.RegulatorReportingType);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _unitOfWorkAsync.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool ReportingTypeExists(int key)
        {
            // Checks existence with a new query, so the result reflects the database after the
            // failed save.
            return _service.Query(e => e.ReportingTypeId == key).Select().Any();
        }
    }
}
