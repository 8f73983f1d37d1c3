/*
 * Serves the Permission entity set over OData with read actions that return composable queries and
 * write actions that stage an ObjectState change through the service and then commit it with the
 * injected unit of work. Update failures caused by concurrency map to 404 when the row is gone and
 * are rethrown otherwise. Unlike the other create actions shown, Post catches a failed insert and
 * answers 409 when a Permission with the posted id already exists. The Group action exposes the
 * related groups of one Permission.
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
    public class PermissionController :  SelridexODataController
    {
        private readonly IPermissionService _service;
        /// <summary>
        /// Holds the pending changes until SaveChangesAsync; Dispose releases it.
        /// </summary>
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;

        public PermissionController(IUnitOfWorkAsync unitOfWorkAsync, IPermissionService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
        }

        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public IQueryable<Permission> GetPermission()
        {
            // EnableQuery composes the client's query options onto this query, so filtering and
            // paging happen in the database.
            return _service.Queryable();
        }

        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public SingleResult<Permission> GetPermission([FromODataUri] int key)
        {
            // An id with no match yields 404 through SingleResult rather than an empty payload.
            return SingleResult.Create(_service.Queryable().Where(permission => permission.PermissionId == key));
        }

        // PUT: odata/Permission(5)
        [WebApiAuthorize("Sys Admin","Admin")]
        public async Task<IHttpActionResult> Put(int key, Permission permission)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The URL key and the body id must agree; otherwise the request is refused with 400
            // and nothing is staged.
            if (key != permission.PermissionId)
            {
                return BadRequest();
            }

            // Marked Modified without reading the stored row, so every property in the body
            // overwrites the stored one.
            permission.ObjectState = ObjectState.Modified;
            _service.Update(permission);

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency error on a row that no longer exists is reported as 404; on a row
                // that still exists it is rethrown.
                if (!PermissionExists(key))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return Updated(permission);
        }

        // POST: odata/Permission
        [WebApiAuthorize("Sys Admin", "Admin")]
        public async Task<IHttpActionResult> Post(Permission permission)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            permission.ObjectState = ObjectState.Added;
            _service.Insert(permission);
            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateException)
            {
                // After a failed insert the posted id is checked: if a Permission with
                // PermissionId 7 already exists and the body carried 7, the client gets 409; any
                // other cause of the failure is rethrown.
                if (PermissionExists(permission.PermissionId))
                {
                    return Conflict();
                }
                else
                {
                    throw;
                }
            }

            return Created(permission);
        }

        // PATCH: odata/Permission(5)
        [WebApiAuthorize("Sys Admin", "Admin")]
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] int key, Delta<Permission> patch)
        {
            // Validation runs on the delta's instance before the lookup, so bad input returns 400
            // without reading the database.
            Validate(patch.GetInstance());

            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The current row is loaded so the delta only changes the properties the client
            // actually sent.
            var permission = await _service.FindAsync(key);
            if (permission == null)
            {
                return NotFound();
            }

            patch.Patch(permission);
            permission.ObjectState = ObjectState.Modified;

            try
            {
                // Concurrency failures here are handled exactly as in Put.
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!PermissionExists(key))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return Updated(permission);
        }

        // DELETE: odata/Permission(5)
        [WebApiAuthorize("Sys Admin", "Admin")]
        public async Task<IHttpActionResult> Delete([FromODataUri] int key)
        {

            // A missing id returns 404 before anything is marked for deletion.
            var permission = await _service.FindAsync(key);
            if (permission == null)
            {
                return NotFound();
            }

            permission.ObjectState = ObjectState.Deleted;
            _service.Delete(permission);
            await _unitOfWorkAsync.SaveChangesAsync();

            return StatusCode(System.Net.HttpStatusCode.NoContent);
        }

        // GET: odata/Permission(5)/Group
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public IQueryable<Group> GetGroup([FromODataUri] int key)
        {
            // Yields the Group collection of the matching Permission; an unknown key gives an
            // empty set rather than 404.
            return _service.Queryable().Where(m => m.PermissionId == key).SelectMany(m => m.Group);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The controller disposes the unit of work it received.
                _unitOfWorkAsync.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool PermissionExists(int key)
        {
            // Fresh existence check, used only inside the catch blocks to choose between 404, 409
            // and rethrowing.
            return _service.Query(e => e.PermissionId == key).Select().Any();
        }
    }
}
