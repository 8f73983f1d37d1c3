/*
 * Serves the Reference entity set over OData, following the same read, stage and commit flow as
 * the other controllers, but it also stamps server-side fields on every write. CompanyId is always
 * taken from the controller rather than from the request body, and CreatedDate is set on create
 * and carried over from the stored row on a full update. Writes commit through one
 * SaveChangesAsync call on the injected unit of work, and concurrency failures on update map to
 * 404 or are rethrown.
 */
using System;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Repository.Pattern.Infrastructure;
using Repository.Pattern.UnitOfWork;
using DORDANOR.Selridex.Service;
using DORDANOR.Selridex.Model;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Signature;

namespace DORDANOR.Selridex.API.Controllers
{
    public class ReferenceController :  SelridexODataController
    {
        private readonly IReferenceService _service;
        /// <summary>
        /// Commits changes staged by the service; it is disposed along with the controller.
        /// </summary>
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;

        public ReferenceController(IUnitOfWorkAsync unitOfWorkAsync, IReferenceService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
        }

        [WebApiAuthorize("Sys Admin", "Admin","User")]
        [EnableQuery]
        public IQueryable<Reference> GetReference()
        {
            // Returned unexecuted so EnableQuery can apply the request's query options.
            return _service.Queryable();
        }

        [WebApiAuthorize("Sys Admin", "Admin","User")]
        [EnableQuery]
        public SingleResult<Reference> GetReference([FromODataUri] int key)
        {
            // With SingleResult, a key that matches nothing produces 404.
            return SingleResult.Create(_service.Queryable().Where(reference => reference.ReferenceId == key));
        }

        // PUT: odata/Reference(5)
        [WebApiAuthorize("Sys Admin", "Admin")]
        public async Task<IHttpActionResult> Put(int key, Reference reference)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // A body id that differs from the URL key is refused with 400 before anything is
            // changed.
            if (key != reference.ReferenceId)
            {
                return BadRequest();
            }
            
            reference.ObjectState = ObjectState.Modified;            
            // The body's CompanyId is overwritten, so a client cannot move a Reference to another
            // company through Put.
            reference.CompanyId = CompanyId;
            // The stored CreatedDate is read back so the replacement does not change it; if no row
            // has this key the default value is used, and the save then fails on concurrency and
            // returns 404.
            reference.CreatedDate = _service.Queryable().Where(o => o.ReferenceId == key).Select(o => o.CreatedDate).FirstOrDefault();
            _service.Update(reference);

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A vanished row turns the concurrency error into 404; otherwise it is rethrown.
                if (!ReferenceExists(key))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return Updated(reference);
        }

        // POST: odata/Reference
        [WebApiAuthorize("Sys Admin", "Admin")]
        public async Task<IHttpActionResult> Post(Reference reference)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            reference.ObjectState = ObjectState.Added;
            // Company and creation time are stamped here, so any values sent by the client for
            // them are ignored.
            reference.CompanyId = CompanyId;
            // Uses the server's local clock.
            reference.CreatedDate = DateTime.Now;
            _service.Insert(reference);
            await _unitOfWorkAsync.SaveChangesAsync();

            return Created(reference);
        }

        // PATCH: odata/Reference(5)
        [WebApiAuthorize("Sys Admin", "Admin")]
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] int key, Delta<Reference> patch)
        {
            Validate(patch.GetInstance());

            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // Loading the row first means CreatedDate and other unsent properties keep their
            // stored values.
            var reference = await _service.FindAsync(key);
            if (reference == null)
            {
                return NotFound();
            }

            patch.Patch(reference);
            // Reassigned after the delta is applied, so a CompanyId inside the patch is replaced
            // by the controller's value.
            reference.CompanyId = CompanyId;
            reference.ObjectState = ObjectState.Modified;

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!ReferenceExists(key))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return Updated(reference);
        }

        // DELETE: odata/Reference(5)
        [WebApiAuthorize("Sys Admin", "Admin")]
        public async Task<IHttpActionResult> Delete([FromODataUri] int key)
        {

            // An unknown id returns 404 before anything is marked for deletion.
            var reference = await _service.FindAsync(key);
            if (reference == null)
            {
                return NotFound();
            }

            reference.ObjectState = ObjectState.Deleted;
            _service.Delete(reference);
            await _unitOfWorkAsync.SaveChangesAsync();

            return StatusCode(System.Net.HttpStatusCode.NoContent);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The controller owns the injected unit of work and releases it here.
                _unitOfWorkAsync.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool ReferenceExists(int key)
        {
            // Fresh existence query, consulted only after a concurrency failure on save.
            return _service.Query(e => e.ReferenceId == key).Select().Any();
        }
    }
}
