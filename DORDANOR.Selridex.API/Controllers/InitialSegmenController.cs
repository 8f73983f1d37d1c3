/*
 * Exposes InitialSegmen entities as an OData entity set. Reads come straight from
 * IInitialSegmenService's queryable. Writes stage the entity through the service, set its
 * ObjectState to Added, Modified or Deleted, and then commit with the unit of work's
 * SaveChangesAsync. Read actions pass only "Sys Admin" to WebApiAuthorize, while write actions
 * also pass "Admin". On update paths, a concurrency failure becomes 404 when the row no longer
 * exists.
 */
using DORDANOR.Selridex.Model.Entities;
using Repository.Pattern.UnitOfWork;
using Service.Pattern;
using System;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Routing;
using DORDANOR.Selridex.Service;
using System.Linq.Expressions;

namespace DORDANOR.Selridex.API.Controllers
{
    public class InitialSegmenController : SelridexODataController
    {
        private readonly IInitialSegmenService _service;
        /// <summary>
        /// Every write ends by calling SaveChangesAsync on this unit of work, and Dispose disposes
        /// it when the controller is disposed.
        /// </summary>
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;
        public InitialSegmenController(
            IUnitOfWorkAsync unitOfWorkAsync,
            IInitialSegmenService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
        }

        [WebApiAuthorize("Sys Admin")]
        [EnableQuery]
        public IQueryable<InitialSegmen> GetInitialSegmen()
        {
            // Returns the query without running it, so EnableQuery can apply the client's OData
            // options such as $filter or $top before it reaches the store.
            return _service.Queryable();
        }

        [WebApiAuthorize("Sys Admin")]
        [EnableQuery]
        public SingleResult<InitialSegmen> GetInitialSegmen([FromODataUri] int key)
        {
            // The filter on InitialSegmenId matches zero or one row, and SingleResult lets OData
            // serialize it as a single entity rather than a collection.
            return SingleResult.Create(_service.Queryable().Where(initialSegmen => initialSegmen.InitialSegmenId == key));
        }

        [WebApiAuthorize("Sys Admin", "Admin")]
        public async Task<IHttpActionResult> Put(int key, InitialSegmen initialSegmen)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The URL key must match the body's id: a PUT to key 5 carrying InitialSegmenId 7 gets
            // a bare 400 and nothing is saved.
            if (key != initialSegmen.InitialSegmenId)
            {
                return BadRequest();
            }

            // PUT treats the body as the whole entity and marks it Modified before handing it to
            // the service.
            initialSegmen.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Modified;
            _service.Update(initialSegmen);

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // After a concurrency conflict, rereading by key separates a row deleted in the
                // meantime (404) from a real conflict, which is rethrown.
                if (!InitialSegmenExists(key))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            };

            // Updated answers 204, or 200 with the entity when the client's Prefer header asks for
            // it.
            return Updated(initialSegmen);
        }

        [WebApiAuthorize("Sys Admin", "Admin")]
        public async Task<IHttpActionResult> Post(InitialSegmen initialSegmen)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // There is no key check on insert: the entity is staged as Added, written by the save
            // below, and Created answers 201 with it.
            initialSegmen.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Added;
            _service.Insert(initialSegmen);

            await _unitOfWorkAsync.SaveChangesAsync();

            return Created(initialSegmen);
        }

        [WebApiAuthorize("Sys Admin", "Admin")]
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] int key, Delta<InitialSegmen> patch)
        {
            // Validation of the delta's instance fills ModelState before any lookup, so an invalid
            // body returns 400 even when the key does not exist.
            Validate(patch.GetInstance());

            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            InitialSegmen initialSegmen = await _service.FindAsync(key);
            if (initialSegmen == null)
            {
                return NotFound();
            }

            // Only the properties present in the request are copied onto the loaded entity, which
            // is then marked Modified for the save.
            patch.Patch(initialSegmen);
            initialSegmen.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Modified;

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!InitialSegmenExists(key))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return Updated(initialSegmen);
        }

        [WebApiAuthorize("Sys Admin", "Admin")]
        public async Task<IHttpActionResult> Delete([FromODataUri] int key)
        {
            // Loading first means a missing key returns 404 instead of an attempt to delete
            // nothing.
            InitialSegmen initialSegmen = await _service.FindAsync(key);
            if (initialSegmen == null)
            {
                return NotFound(); 
            }

            initialSegmen.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Deleted;
            _service.Delete(initialSegmen);

            await _unitOfWorkAsync.SaveChangesAsync();

            // A successful delete answers 204 with no body.
            return StatusCode(System.Net.HttpStatusCode.NoContent);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _unitOfWorkAsync.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool InitialSegmenExists(int key)
        {
            // Runs a fresh query by key and is only called after a concurrency failure, to choose
            // between 404 and rethrowing.
            return _service.Query(e => e.InitialSegmenId == key).Select().Any();
        }
    }
}
