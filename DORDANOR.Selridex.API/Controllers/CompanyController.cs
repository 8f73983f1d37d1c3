/*
 * Exposes companies over OData. Reads hand back the service's queryable, sometimes filtered to one
 * CompanyId, so EnableQuery can apply the client's query options before anything is fetched.
 * Writes set each entity's ObjectState, hand it to the service and then commit through the unit of
 * work passed to the constructor. Put, Post and Patch follow the same order: validate, stage the
 * change, save. When the save fails, CompanyExists asks the service whether the company is stored,
 * and the answer decides between returning 404 or 409 and rethrowing. The controller disposes the
 * unit of work when it is disposed.
 */
using System;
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
    public class CompanyController : SelridexODataController
    {
        /// <summary>
        /// Changes staged through _service reach the database only when SaveChangesAsync is awaited
        /// on this unit of work.
        /// </summary>
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;
        private readonly ICompanyService _service;

        public CompanyController(IUnitOfWorkAsync unitOfWorkAsync, ICompanyService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
        }

        // GET: odata/Companies
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public IQueryable<Company> GetCompany()
        {
            // Returned without being run, so the filtering, paging and $expand from EnableQuery
            // become part of the query sent to the store.
            return _service.Queryable();
        }

        // GET: odata/Companies(5)
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public SingleResult<Company> GetCompany([FromODataUri] int key)
        {
            // Wrapping the filtered query in SingleResult lets EnableQuery answer 404 when no
            // company has this key, instead of returning an empty collection.
            return SingleResult.Create(_service.Queryable().Where(company => company.CompanyId == key));
        }

        // PUT: odata/Companies(5)
        [WebApiAuthorize(new[] { "Sys Admin", "Admin" })]
        public async Task<IHttpActionResult> Put(int key, Company company)
        {
            if (!ModelState.IsValid)
            {
                Logger.Warning(LoggerController.Controller(typeof(Company)), LoggerMessage.TypeMessage.Update, null, "Company", "PUT", "PutCompany");
                return BadRequest(ModelState);
            }

            // A body whose CompanyId differs from the URL key is rejected, so a PUT to
            // Companies(5) cannot write to company 6.
            if (key != company.CompanyId)
            {
                Logger.Warning(LoggerController.Controller(typeof(Company)), LoggerMessage.TypeMessage.Update, null, "Company", "PUT", "PutCompany");
                return BadRequest();
            }

            // Marking the entity Modified tells the unit of work to save it as an update of an
            // existing row rather than as an insert.
            company.ObjectState = ObjectState.Modified;

            _service.Update(company);

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure becomes 404 only when the company is no longer found; if
                // it still exists, the original exception is rethrown unchanged.
                if (!CompanyExists(key))
                {
                    return NotFound();
                }
                throw;
            }

            return Updated(company);
        }

        // POST: odata/Companies
        [WebApiAuthorize(new[] { "Sys Admin", "Admin" })]
        public async Task<IHttpActionResult> Post(Company company)
        {
            if (!ModelState.IsValid)
            {
                Logger.Warning(LoggerController.Controller(typeof(Company)), LoggerMessage.TypeMessage.Insert, null, "Company", "POST", "PostCompany");
                return BadRequest(ModelState);
            }

            // Marked Added so the save inserts the company as a new row.
            company.ObjectState = ObjectState.Added;
            _service.Insert(company);

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();

                // Runs only after the save has completed, so the company is already stored when
                // its initial data is generated; a failure here does not undo that insert within
                // this action.
                await _service.GenerateInitialData(company);
            }
            catch (DbUpdateException)
            {
                // A failed insert becomes 409 when a company with that id is found; otherwise the
                // original exception propagates.
                if (CompanyExists(company.CompanyId))
                {
                    return Conflict();
                }
                throw;
            }

            return Created(company);
        }

        // PATCH: odata/Companies(5)
        [WebApiAuthorize(new[] { "Sys Admin", "Admin" })]
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] int key, Delta<Company> patch)
        {
            // The instance built from the delta is validated first, and its errors are added to
            // ModelState so the check below covers them.
            Validate(patch.GetInstance());

            if (!ModelState.IsValid)
            {
                Logger.Warning(LoggerController.Controller(typeof(Company)), LoggerMessage.TypeMessage.Update, null, "Company", "PUT", "PutCompany");
                return BadRequest(ModelState);
            }

            // The stored entity is loaded first, so patch.Patch copies onto it only the properties
            // present in the request and every other field keeps its stored value.
            var company = await _service.FindAsync(key);
            if (company == null)
            {
                Logger.Warning(LoggerController.Controller(typeof(Company)), LoggerMessage.TypeMessage.Update, null, "Company", "PUT", "PutCompany");
                return NotFound();
            }

            patch.Patch(company);
            // After patching, the entity is marked Modified so the save writes it as an update.
            company.ObjectState = ObjectState.Modified;

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!CompanyExists(key))
                {
                    return NotFound();
                }
                throw;
            }

            return Updated(company);
        }

        // DELETE: odata/Companies(5)
        [WebApiAuthorize(new[] { "Sys Admin", "Admin" })]
        public async Task<IHttpActionResult> Delete([FromODataUri] int key)
        {
            // A missing id returns 404 before DeleteCompany is called. No SaveChangesAsync is
            // awaited in this action, so whether the delete is persisted depends on DeleteCompany.
            var company = await _service.FindAsync(key);
            if (company == null)
            {
                Logger.Warning(LoggerController.Controller(typeof(Company)), LoggerMessage.TypeMessage.Delete, null, "Company", "DELETE", "DeleteCompany");
                return NotFound();
            }

            try
            {
                await _service.DeleteCompany(key);
            }
            catch (Exception)
            {
                throw;
            }

            return StatusCode(HttpStatusCode.NoContent);
        }

        // GET: odata/Companies(5)/CompanyReportingType
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public IQueryable<CompanyReportingType> GetCompanyReportingType([FromODataUri] int key)
        {
            // Filters to the one company and flattens its CompanyReportingType collection, so an
            // unknown key yields an empty set, not 404; the navigation reads below use the same
            // pattern.
            return _service.Queryable().Where(m => m.CompanyId == key).SelectMany(m => m.CompanyReportingType);
        }

        // GET: odata/Companies(5)/DataSource
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public IQueryable<DataSource> GetDataSource([FromODataUri] int key)
        {
            return _service.Queryable().Where(m => m.CompanyId == key).SelectMany(m => m.DataSource);
        }

        // GET: odata/Companies(5)/Delimiter
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public IQueryable<Delimiter> GetDelimiter([FromODataUri] int key)
        {
            return _service.Queryable().Where(m => m.CompanyId == key).SelectMany(m => m.Delimiter);
        }

        // GET: odata/Companies(5)/FileNameHeader
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public IQueryable<FileNameHeader> GetFileNameHeader([FromODataUri] int key)
        {
            return _service.Queryable().Where(m => m.CompanyId == key).SelectMany(m => m.FileNameHeader);
        }

        // GET: odata/Companies(5)/Group
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public IQueryable<Group> GetGroup([FromODataUri] int key)
        {
            return _service.Queryable().Where(m => m.CompanyId == key).SelectMany(m => m.Group);
        }

        // GET: odata/Companies(5)/Reference
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public IQueryable<Reference> GetReference([FromODataUri] int key)
        {
            return _service.Queryable().Where(m => m.CompanyId == key).SelectMany(m => m.Reference);
        }

        // GET: odata/Companies(5)/ReferenceHistory
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public IQueryable<ReferenceHistory> GetReferenceHistory([FromODataUri] int key)
        {
            return _service.Queryable().Where(m => m.CompanyId == key).SelectMany(m => m.ReferenceHistory);
        }

        // GET: odata/Companies(5)/Segmen
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public IQueryable<Segmen> GetSegmen([FromODataUri] int key)
        {
            return _service.Queryable().Where(m => m.CompanyId == key).SelectMany(m => m.Segmen);
        }

        // GET: odata/Companies(5)/Theme
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public IQueryable<Theme> GetTheme([FromODataUri] int key)
        {
            return _service.Queryable().Where(m => m.CompanyId == key).SelectMany(m => m.Theme);
        }

        // GET: odata/Companies(5)/User
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public IQueryable<User> GetUser([FromODataUri] int key)
        {
            return _service.Queryable().Where(m => m.CompanyId == key).SelectMany(m => m.User);
        }

        // GET: odata/Companies(5)/Regulator
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public IQueryable<Regulator> GetRegulator([FromODataUri] int key)
        {
            return _service.Queryable().Where(m => m.CompanyId == key).SelectMany(m => m.Regulator);
        }

        /// <summary>
        /// The injected unit of work is disposed together with the controller, so it must not be
        /// used after the controller is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _unitOfWorkAsync.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Asks the service whether any company has this id; Put, Post and Patch call it after a
        /// failed save to choose their response.
        /// </summary>
        private bool CompanyExists(int key)
        {
            return _service.Query(e => e.CompanyId == key).Select().Any();
        }
    }
}
