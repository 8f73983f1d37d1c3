/*
 * Exposes the Role entity set over OData. Read endpoints return unexecuted queries from the role
 * service, and the OData layer shapes them before they run. Write endpoints either mark a
 * client-sent entity or load and patch a stored one, then commit once through the unit of work.
 * When a save reports a concurrency failure, the code answers 404 if the row is gone and rethrows
 * otherwise.
 */
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.AspNet.OData;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Service;
using Repository.Pattern.UnitOfWork;
using Service.Pattern;

namespace DORDANOR.Selridex.API.Controllers
{
    public class RoleController : SelridexODataController
    {
        /// <summary>
        /// Changes queued through the service reach the database only when the unit of work's
        /// SaveChangesAsync runs, so every write below ends with that call.
        /// </summary>
        private readonly IRoleService _service;
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;

        public RoleController(IUnitOfWorkAsync unitOfWorkAsync, IRoleService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
        }

        // GET odata/Role
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery]
        public IQueryable<Role> GetRole()
        {
            // The query is returned unexecuted, so EnableQuery can apply the client's $filter,
            // $orderby, $top and similar options before the database is hit.
            return _service.Queryable();
        }

        // GET odata/Role(5)
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery]
        public SingleResult<Role> GetRole([FromODataUri] int key)
        {
            // SingleResult lets the OData layer apply $select and $expand to the one row, and it
            // answers 404 when the key matches nothing, e.g. Role(99) when no RoleId is 99.
            return SingleResult.Create(_service.Queryable().Where(role => role.RoleId == key));
        }

        // PUT odata/Role(5)
        [WebApiAuthorize(new[] { "Sys Admin", "Admin" })]
        public async Task<IHttpActionResult> Put(int key, Role role)
        {
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            // The URL key must equal the body's RoleId, e.g. PUT Role(5) with RoleId 6 gets 400,
            // so the request cannot overwrite a row other than the one its URL names.
            if (key != role.RoleId)
                return BadRequest();

            // The whole client entity is flagged as modified, so all its columns are written,
            // including any the client left at default values.
            role.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Modified;
            _service.Update(role);

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency exception means the save affected no row; a missing role becomes
                // 404, and any other conflict is rethrown to the caller.
                if (!RoleExists(key))
                    return NotFound();
                throw;
            }

            // Updated answers 204 No Content unless the client asks for the entity back through
            // the Prefer header.
            return Updated(role);
        }

        // POST odata/Role
        [WebApiAuthorize(new[] { "Sys Admin", "Admin" })]
        public async Task<IHttpActionResult> Post(Role role)
        {
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            role.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Added;
            _service.Insert(role);
            await _unitOfWorkAsync.SaveChangesAsync();

            return Created(role);
        }

        // PATCH odata/Role(5)
        [WebApiAuthorize(new[] { "Sys Admin", "Admin" })]
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] int key, Delta<Role> patch)
        {
            // GetInstance builds an entity from the sent values, and Validate records its
            // annotation errors in ModelState, which is checked next.
            Validate(patch.GetInstance());

            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            // Unlike PUT, PATCH loads the stored row first, so an unknown key gives 404 before
            // anything is written.
            var role = await _service.FindAsync(key);
            if (role == null)
                return NotFound();

            // Copies only the properties present in the request onto the loaded entity; all others
            // keep their stored values.
            patch.Patch(role);
            role.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Modified;

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!RoleExists(key))
                    return NotFound();
                throw;
            }

            return Updated(role);
        }

        // DELETE odata/Role(5)
        [WebApiAuthorize(new[] { "Sys Admin", "Admin" })]
        public async Task<IHttpActionResult> Delete([FromODataUri] int key)
        {
            var role = await _service.FindAsync(key);
            if (role == null)
                return NotFound();

            // The delete is only queued by the state flag and the service call; the row is removed
            // when SaveChangesAsync runs.
            role.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Deleted;
            _service.Delete(role);
            await _unitOfWorkAsync.SaveChangesAsync();

            return StatusCode(HttpStatusCode.NoContent);
        }

        // GET odata/Role(5)/Navigation
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery]
        public IQueryable<Navigation> GetNavigation([FromODataUri] int key)
        {
            // Flattens the role's Navigation collection; an unknown key yields an empty list
            // rather than 404.
            return _service.Queryable().Where(m => m.RoleId == key).SelectMany(m => m.Navigation);
        }

        // GET odata/Role(5)/User
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery]
        public IQueryable<User> GetUser([FromODataUri] int key)
        {
            // Same flattening for the role's User collection, with an empty list for an unknown
            // key.
            return _service.Queryable().Where(m => m.RoleId == key).SelectMany(m => m.User);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Web API disposes the controller after each request, so the unit of work lives
                // for a single request.
                _unitOfWorkAsync.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool RoleExists(int key)
        {
            // Runs a fresh query after a failed save to tell a deleted row apart from a real
            // conflict.
            return _service.Query(e => e.RoleId == key).Select().Any();
        }
    }
}
