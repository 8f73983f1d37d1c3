/*
 * Exposes company reporting types over OData, with rows matched on CompanyId, so one key can
 * address several rows. Reads return the service's queryable for EnableQuery to shape. Put and
 * Post stage changes through the service and commit them with the unit of work passed to the
 * constructor. Patch loads a single row with FindAsync(key) and applies only the properties sent
 * in the request. The controller disposes the unit of work when it is disposed.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.AspNet.OData;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Service;
using Repository.Pattern.Infrastructure;
using Repository.Pattern.UnitOfWork;
using Service.Pattern;

namespace DORDANOR.Selridex.API.Controllers
{
    public class CompanyReportingTypeController : SelridexODataController
    {
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;
        private readonly ICompanyReportingTypeService _service;

        public CompanyReportingTypeController(IUnitOfWorkAsync unitOfWorkAsync, ICompanyReportingTypeService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
        }

        // GET: odata/CompanyReportingTypes
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public IQueryable<CompanyReportingType> GetCompanyReportingType()
        {
            try
            {
                // Building the queryable does not run it; it is executed after it is returned,
                // when EnableQuery enumerates it.
                return _service.Queryable();
            }
            catch (Exception)
            {
                throw;
            }
        }

        // GET: odata/CompanyReportingTypes(5)
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public SingleResult<CompanyReportingType> GetCompanyReportingType([FromODataUri] int key)
        {
            try
            {
                // Matches on CompanyId, the same value that Put, Delete and the existence check
                // use as the key.
                return SingleResult.Create(_service.Queryable().Where(companyReportingType => companyReportingType.CompanyId == key));
            }
            catch
            {
                throw;
            }
        }

        // PUT: odata/CompanyReportingTypes(5)
        [WebApiAuthorize(new[] { "Sys Admin", "Admin" })]
        public async Task<IHttpActionResult> Put(int key, CompanyReportingType companyReportingType)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The URL key must equal the body's CompanyId, so the key in the route is a company
            // id.
            if (key != companyReportingType.CompanyId)
            {
                return BadRequest();
            }

            _service.Update(companyReportingType);

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure becomes 404 when no reporting type is found for the
                // company; otherwise the original exception is rethrown.
                if (!CompanyReportingTypeExists(key))
                {
                    return NotFound();
                }
                throw;
            }

            return Updated(companyReportingType);
        }

        // POST: odata/CompanyReportingTypes
        [WebApiAuthorize(new[] { "Sys Admin", "Admin" })]
        public async Task<IHttpActionResult> Post(CompanyReportingType companyReportingType)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            _service.Insert(companyReportingType);

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateException)
            {
                // Returns 409 when any reporting type already exists for the company in the body;
                // otherwise the original exception propagates.
                if (CompanyReportingTypeExists(companyReportingType.CompanyId))
                {
                    return Conflict();
                }
                throw;
            }

            return Created(companyReportingType);
        }

        // PATCH: odata/CompanyReportingTypes(5)
        [WebApiAuthorize(new[] { "Sys Admin", "Admin" })]
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] int key, Delta<CompanyReportingType> patch)
        {
            Validate(patch.GetInstance());

            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // After the lookup, patch.Patch copies only the properties sent in the request onto
            // the loaded row, which is then marked Modified so the save updates it.
            var companyReportingType = await _service.FindAsync(key);
            if (companyReportingType == null)
            {
                return NotFound();
            }

            patch.Patch(companyReportingType);
            companyReportingType.ObjectState = ObjectState.Modified;

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!CompanyReportingTypeExists(key))
                {
                    return NotFound();
                }
                throw;
            }

            return Updated(companyReportingType);
        }

        // DELETE: odata/CompanyReportingTypes(5)
        [WebApiAuthorize(new[] { "Sys Admin", "Admin" })]
        public async Task<IHttpActionResult> Delete([FromODataUri] int key)
        {
            // Loads every reporting type of the company. For example, with key 5 and three rows
            // for company 5, all three are staged for deletion; with no rows, the action returns
            // 404.
            var companyReportingTypes = await _service.Queryable().Where(o => o.CompanyId == key).ToListAsync();
            if (companyReportingTypes == null || !companyReportingTypes.Any())
            {
                return NotFound();
            }

            foreach (var crt in companyReportingTypes)
            {
                _service.Delete(crt);
            }

            // A single save commits all the staged deletes at once.
            await _unitOfWorkAsync.SaveChangesAsync();

            return StatusCode(HttpStatusCode.NoContent);
        }

        // GET: odata/CompanyReportingTypes(5)/Company
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public SingleResult<Company> GetCompany([FromODataUri] int key)
        {
            // Projects the reporting types of company key onto their Company, so that the Company
            // is what the endpoint returns.
            return SingleResult.Create(_service.Queryable().Where(m => m.CompanyId == key).Select(m => m.Company));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _unitOfWorkAsync.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Checks whether any reporting type exists for this CompanyId; Put, Post and Patch call it
        /// after a failed save to choose between 404 or 409 and rethrowing.
        /// </summary>
        private bool CompanyReportingTypeExists(int key)
        {
            return _service.Query(e => e.CompanyId == key).Select().Any();
        }
    }
}
