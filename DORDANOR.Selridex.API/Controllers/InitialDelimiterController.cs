/*
 * Exposes InitialDelimiter rows over OData with create, read, update and delete. Reads are limited
 * to the Sys Admin role, while writes also admit Admin. Each write sets the entity's ObjectState,
 * hands the entity to the service and commits with SaveChangesAsync on the injected unit of work.
 * Unlike the group endpoints, these writes make no duplicate check and stamp no audit fields.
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
    public class InitialDelimiterController : SelridexODataController
    {
        private readonly IInitialDelimiterService _service;
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;

        public InitialDelimiterController(IUnitOfWorkAsync unitOfWorkAsync, IInitialDelimiterService service)
        {
            this._unitOfWorkAsync = unitOfWorkAsync;
            this._service = service;
        }

        [WebApiAuthorize("Sys Admin")]
 
        [EnableQuery]
        public IQueryable<InitialDelimiter> GetInitialDelimiter()
        {
            // EnableQuery applies $filter, $orderby and paging to this unexecuted queryable.
            return _service.Queryable();
        }

        [WebApiAuthorize("Sys Admin")]
 
        [EnableQuery]
        public SingleResult<InitialDelimiter> GetInitialDelimiter([FromODataUri] int key)
        {
            // An unmatched key leaves the SingleResult empty, which the OData layer reports as
            // 404.
            return SingleResult.Create(_service.Queryable().Where(initialDelimiter => initialDelimiter.InitialDelimiterId == key));
        }
        [WebApiAuthorize("Sys Admin", "Admin")]
        // PUT: odata/InitialDelimiter(5)
        public async Task<IHttpActionResult> Put(int key, InitialDelimiter initialDelimiter)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // PUT odata/InitialDelimiter(3) with InitialDelimiterId 4 is refused with 400, so a
            // body cannot redirect the update to another row.
            if (key != initialDelimiter.InitialDelimiterId)
            {
                return BadRequest();
            }

            // PUT carries the whole entity; it is marked Modified and staged without loading the
            // stored row first.
            initialDelimiter.ObjectState = ObjectState.Modified;
            _service.Update(initialDelimiter);

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // On a concurrency failure, a row that no longer exists yields 404; otherwise the
                // exception propagates.
                if (!InitialDelimiterExists(key))
                {
                    return NotFound();
                }
                throw;
            }

            return Updated(initialDelimiter);
        }
        [WebApiAuthorize("Sys Admin", "Admin")]
        // POST: odata/InitialDelimiter
        public async Task<IHttpActionResult> Post(InitialDelimiter initialDelimiter)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            initialDelimiter.ObjectState = ObjectState.Added;
            _service.Insert(initialDelimiter);


            // A failed save is not caught here, so its exception reaches the caller unchanged.
            await _unitOfWorkAsync.SaveChangesAsync();

            return Created(initialDelimiter);
        }
        [WebApiAuthorize("Sys Admin", "Admin")]
        // PATCH: odata/InitialDelimiter(5)
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] int key, Delta<InitialDelimiter> patch)
        {
            // Validating the delta's instance puts its errors into ModelState before the stored
            // row is fetched.
            Validate(patch.GetInstance());

            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            InitialDelimiter initialDelimiter = await _service.FindAsync(key);
            if (initialDelimiter == null)
            {
                return NotFound();
            }

            // Only properties present in the request are copied onto the loaded entity; all others
            // keep their stored values.
            patch.Patch(initialDelimiter);

            initialDelimiter.ObjectState = ObjectState.Modified;

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!InitialDelimiterExists(key))
                {
                    return NotFound();
                }
                throw;
            }

            return Updated(initialDelimiter);
        }
        [WebApiAuthorize("Sys Admin", "Admin")]
        // DELETE: odata/InitialDelimiter(5)
        public async Task<IHttpActionResult> Delete([FromODataUri] int key)
        {
            InitialDelimiter initialDelimiter = await _service.FindAsync(key);
            if (initialDelimiter == null)
            {
                return NotFound();
            }

            // Marking the entity Deleted and calling Delete only stage the removal; it takes
            // effect at SaveChangesAsync, and the reply is 204.
            initialDelimiter.ObjectState = ObjectState.Deleted;
            _service.Delete(initialDelimiter);
            await _unitOfWorkAsync.SaveChangesAsync();

            return StatusCode(HttpStatusCode.NoContent);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The unit of work is disposed only on an explicit dispose; the base class then
                // releases its own resources.
                _unitOfWorkAsync.Dispose();
            }
            base.Dispose(disposing);
        }
        private bool InitialDelimiterExists(int key)
        {
            // Queries the store afresh so the concurrency handlers can tell a removed row from a
            // conflicting edit.
            return _service.Query(e => e.InitialDelimiterId == key).Select().Any();
        }
    }
}
