/*
 * Serves User entities over OData with the same role split as titles: all three roles may read,
 * and only the two admin roles may write. PUT and POST first ask the user service whether the
 * posted user already exists, and answer 200 without saving when it does. Otherwise they record
 * the caller's Name and the current time as the last modification and commit asynchronously
 * through the shared unit of work. The navigation actions return a user's company and its group
 * and role collections.
 */
using System.Linq;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Service;
using Repository.Pattern.UnitOfWork;
using System.Net;
using System.Web.Http;
using Microsoft.AspNet.OData;
using System.Threading.Tasks;
using System.Data.Entity.Infrastructure;

namespace DORDANOR.Selridex.API.Controllers
{
    public class UserController : SelridexODataController
    {
        private readonly IUserService _service;
        /// <summary>
        /// Shared by all actions; only SaveChangesAsync on it writes the staged changes.
        /// </summary>
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;

        public UserController(IUnitOfWorkAsync unitOfWorkAsync, IUserService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
        }

        // GET: odata/User
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
		[EnableQuery]
        public IQueryable<User> GetUser()
        {
            return _service.Queryable();
        }

        // GET: odata/User(5)
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public SingleResult<User> GetUser([FromODataUri] int key)
        {
            return SingleResult.Create(_service.Queryable().Where(user => user.UserId == key));
        }

        // PUT: odata/User(5)
        [WebApiAuthorize("Sys Admin", "Admin")]
        public async Task<IHttpActionResult> Put(int key, User user)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The URL key must match the body's UserId, so PUT User(5) with UserId 8 is answered
            // with 400.
            if (key != user.UserId)
            {
                return BadRequest();
            }

            // When the service reports the user as existing, the request ends with 200 and the
            // body true, and no update is staged.
            if (_service.IsExist(user))
            {
                return Ok(true);
            }

            // The modifier is recorded from the caller's Name and the local time before the entity
            // is marked Modified.
            user.LastModifiedBy = Name;
            user.LastModifiedDate = System.DateTime.Now;
            user.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Modified;
            _service.Update(user);

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure becomes 404 if the user is gone, and is rethrown
                // otherwise.
                if (!UserExists(key))
                {
                    return NotFound();
                }

                throw;
            }

            return Updated(user);
        }

        // POST: odata/User
        [WebApiAuthorize("Sys Admin", "Admin")]
        public async Task<IHttpActionResult> Post(User user)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            if (_service.IsExist(user))
            {
                // A duplicate is answered with 200 and a text message rather than an error status,
                // and nothing is inserted.
                return Ok("This user already exists");
            }

            user.LastModifiedBy = Name;
            user.LastModifiedDate = System.DateTime.Now;
            user.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Added;
            _service.Insert(user);

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateException)
            {
                // DbUpdateException covers failed inserts; if a user with this UserId is now
                // stored the answer is 409, otherwise the error propagates.
                if (UserExists(user.UserId))
                {
                    return Conflict();
                }
                throw;
            }

            return Created(user);
        }

        // PATCH: odata/User(5)
        [WebApiAuthorize("Sys Admin", "Admin")]
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] int key, Delta<User> patch)
        {
            // Validates only the delta's instance, so ModelState reflects the sent values before
            // the user is loaded.
            Validate(patch.GetInstance());

            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            User user = await _service.FindAsync(key);
            if (user == null)
            {
                return NotFound();
            }

            // Copies the sent properties onto the stored user. Unlike PUT, this path does not set
            // LastModifiedBy or LastModifiedDate.
            patch.Patch(user);
            user.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Modified;

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!UserExists(key))
                {
                    return NotFound();
                }
                throw;
            }

            return Updated(user);
        }

        // DELETE: odata/User(5)
        [WebApiAuthorize("Sys Admin", "Admin")]
        public async Task<IHttpActionResult> Delete([FromODataUri] int key)
        {
            User user = await _service.FindAsync(key);
            if (user == null)
            {
                return NotFound();
            }

            // Both the Deleted state and the service's Delete stage the removal, and
            // SaveChangesAsync then writes it.
            user.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Deleted;
            _service.Delete(user);

            await _unitOfWorkAsync.SaveChangesAsync();

            return StatusCode(HttpStatusCode.NoContent);
        }

        // GET: odata/User(5)/Company
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public SingleResult<Company> GetCompany([FromODataUri] int key)
        {
            // SingleResult turns an unknown key into 404 for the company navigation.
            return SingleResult.Create(_service.Queryable().Where(m => m.UserId == key).Select(m => m.Company));
        }

        // GET: odata/User(5)/Group
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public IQueryable<Group> GetGroup([FromODataUri] int key)
        {
            // SelectMany flattens the matching user's Group collection. An unknown key gives an
            // empty collection with 200, not 404 as in the SingleResult actions.
            return _service.Queryable().Where(m => m.UserId == key).SelectMany(m => m.Group);
        }

        // GET: odata/User(5)/Group1
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public IQueryable<Group> GetGroup1([FromODataUri] int key)
        {
            // Group1 and Group2 are separate collections on User, each returned the same way as
            // Group.
            return _service.Queryable().Where(m => m.UserId == key).SelectMany(m => m.Group1);
        }

        // GET: odata/User(5)/Group2
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public IQueryable<Group> GetGroup2([FromODataUri] int key)
        {
            return _service.Queryable().Where(m => m.UserId == key).SelectMany(m => m.Group2);
        }

        // GET: odata/User(5)/Role
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public IQueryable<Role> GetRole([FromODataUri] int key)
        {
            // Returns the user's Role collection flattened into one queryable; EnableQuery can
            // still filter or page it.
            return _service.Queryable().Where(m => m.UserId == key).SelectMany(m => m.Role);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The unit of work is released together with the controller only on explicit
                // disposal.
                _unitOfWorkAsync.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool UserExists(int key)
        {
            // Queries the store by key, letting the save handlers choose between 404, 409 and
            // rethrowing.
            return _service.Query(e => e.UserId == key).Select().Any();
        }
    }
}
