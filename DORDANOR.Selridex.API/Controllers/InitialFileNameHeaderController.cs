/*
 * Serves InitialFileNameHeader rows over OData. The Sys Admin, Admin and User roles may read, and
 * only Sys Admin and Admin may write. Writes set the entity's ObjectState, stage it through the
 * service and commit it with one SaveChangesAsync on the injected unit of work. Put and Patch turn
 * a concurrency failure into 404 only when the row has gone. A navigation getter returns a
 * header's detail rows.
 */
using System;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Routing;
using DORDANOR.Selridex.Model.Entities;
using Repository.Pattern.UnitOfWork;
using DORDANOR.Selridex.Service;
using Repository.Pattern.Infrastructure;

namespace DORDANOR.Selridex.API.Controllers
{
    public class InitialFileNameHeaderController : SelridexODataController
    {
        private readonly IInitialFileNameHeaderService _service;
        /// <summary>
        /// Injected alongside the service; the controller disposes this unit of work in Dispose.
        /// </summary>
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;

        public InitialFileNameHeaderController(IUnitOfWorkAsync unitOfWorkAsync, IInitialFileNameHeaderService service)
        {
            this._unitOfWorkAsync = unitOfWorkAsync;
            this._service = service;
        }

        [WebApiAuthorize("Sys Admin", "Admin", "User")]
 
        [EnableQuery]
        public IQueryable<InitialFileNameHeader> GetInitialFileNameHeader()
        {
            // Returned unexecuted so that EnableQuery can apply the request's OData options inside
            // the query.
            return _service.Queryable();
        }

        [WebApiAuthorize("Sys Admin", "Admin", "User")]
 
        [EnableQuery]
        public SingleResult<InitialFileNameHeader> GetInitialFileNameHeader([FromODataUri] int key)
        {
            // Filtering by key inside the queryable lets $select and $expand still apply to the
            // single row; when no row matches, the reply is 404.
            return SingleResult.Create(_service.Queryable().Where(initialFileNameHeader => initialFileNameHeader.InitialFileNameHeaderId == key));
        }
        [WebApiAuthorize("Sys Admin", "Admin")]
        // PUT: odata/InitialFileNameHeader(5)
        public async Task<IHttpActionResult> Put(int key, InitialFileNameHeader initialFileNameHeader)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // A body id that differs from the URL key, such as key 2 with id 9, is rejected with
            // 400 before any state change.
            if (key != initialFileNameHeader.InitialFileNameHeaderId)
            {
                return BadRequest();
            }

            // The body is staged as Modified without loading the stored row; the service's Update
            // receives it as sent.
            initialFileNameHeader.ObjectState = ObjectState.Modified;
            _service.Update(initialFileNameHeader);

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // If the row is gone, the conflict becomes 404; if the row still exists, the
                // conflict is real and the exception is rethrown.
                if (!InitialFileNameHeaderExists(key))
                {
                    return NotFound();
                }
                throw;
            }

            return Updated(initialFileNameHeader);
        }
        [WebApiAuthorize("Sys Admin", "Admin")]
        // POST: odata/InitialFileNameHeader
        public async Task<IHttpActionResult> Post(InitialFileNameHeader initialFileNameHeader)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // Create makes no key or duplicate check, and any save failure propagates as an
            // exception.
            initialFileNameHeader.ObjectState = ObjectState.Added;
            _service.Insert(initialFileNameHeader);


            await _unitOfWorkAsync.SaveChangesAsync();

            return Created(initialFileNameHeader);
        }
        [WebApiAuthorize("Sys Admin", "Admin")]
        // PATCH: odata/InitialFileNameHeader(5)
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] int key, Delta<InitialFileNameHeader> patch)
        {
            // Validating the delta's instance fills ModelState before the row is loaded, so bad
            // input is rejected before any store access.
            Validate(patch.GetInstance());

            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            InitialFileNameHeader initialFileNameHeader = await _service.FindAsync(key);
            if (initialFileNameHeader == null)
            {
                return NotFound();
            }

            // Delta copies only the properties the request set; the rest of the loaded entity
            // stays as stored.
            patch.Patch(initialFileNameHeader);

            initialFileNameHeader.ObjectState = ObjectState.Modified;

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!InitialFileNameHeaderExists(key))
                {
                    return NotFound();
                }
                throw;
            }

            return Updated(initialFileNameHeader);
        }
        [WebApiAuthorize("Sys Admin", "Admin")]
        // DELETE: odata/InitialFileNameHeader(5)
        public async Task<IHttpActionResult> Delete([FromODataUri] int key)
        {
            InitialFileNameHeader initialFileNameHeader = await _service.FindAsync(key);
            if (initialFileNameHeader == null)
            {
                return NotFound();
            }

            // A missing key returns 404 before anything is staged; otherwise the delete is staged
            // and committed in the same request.
            initialFileNameHeader.ObjectState = ObjectState.Deleted;
            _service.Delete(initialFileNameHeader);
            await _unitOfWorkAsync.SaveChangesAsync();

            return StatusCode(HttpStatusCode.NoContent);
        }
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public IQueryable<InitialFileNameHeaderDetail> GetInitialFileNameHeaderDetail([FromODataUri] int key)
        {
            // Flattens the header's InitialFileNameHeaderDetail collection; an unknown key gives
            // an empty list, not 404.
            return _service.Queryable().Where(m => m.InitialFileNameHeaderId == key).SelectMany(m => m.InitialFileNameHeaderDetail);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _unitOfWorkAsync.Dispose();
            }
            base.Dispose(disposing);
        }
        private bool InitialFileNameHeaderExists(int key)
        {
            // Called only after a failed save, with a new query, to choose between returning 404
            // and rethrowing.
            return _service.Query(e => e.InitialFileNameHeaderId == key).Select().Any();
        }
    }
}
