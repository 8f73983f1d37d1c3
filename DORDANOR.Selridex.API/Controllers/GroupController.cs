/*
 * Exposes the Group entity set over OData. Reads return the service's queryable unexecuted so
 * EnableQuery can apply the request's query options to it. Writes stage the entity through the
 * group service and commit it with SaveChangesAsync on the shared unit of work. Put, Post and
 * Patch first call the service's IsExist with CompanyId and, on a match, answer 200 with true and
 * save nothing. The navigation getters project a group's company, users, permissions and
 * navigation details.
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
    public class GroupController : SelridexODataController
    {
        private readonly IGroupService _service;
        /// <summary>
        /// Both fields are injected; writes reach the store only when SaveChangesAsync runs on this
        /// unit of work, and Dispose releases it together with the controller.
        /// </summary>
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;

        public GroupController(IUnitOfWorkAsync unitOfWorkAsync, IGroupService service)
        {
            this._unitOfWorkAsync = unitOfWorkAsync;
            this._service = service;
        }

        [WebApiAuthorize("Sys Admin", "Admin", "User")]
 
        [EnableQuery]
        public IQueryable<Group> GetGroup()
        {
            // The query is not run here; EnableQuery applies $filter, $expand and paging before
            // the framework enumerates it.
            return _service.Queryable();
        }

        [WebApiAuthorize("Sys Admin", "Admin", "User")]
 
        [EnableQuery]
        public SingleResult<Group> GetGroup([FromODataUri] int key)
        {
            return SingleResult.Create(_service.Queryable().Where(group => group.GroupId == key));
        }
        [WebApiAuthorize("Sys Admin", "Admin")]
        // PUT: odata/Group(5)
        public async Task<IHttpActionResult> Put(int key, Group group)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The URL key must match the body's id: PUT odata/Group(5) with GroupId 7 is rejected
            // with 400 before anything is staged.
            if (key != group.GroupId)
            {
                return BadRequest();
            }
            // When IsExist reports a match for this CompanyId, the request ends here with 200 and
            // true, before any audit stamp or save.
            if (_service.IsExist(group, CompanyId))
            {
                return Ok(true);
            }
            // Audit fields are stamped from UserId and the server's local clock before the entity
            // is marked Modified and handed to Update.
            group.LastModifiedBy = UserId;
            group.LastModifiedDate = DateTime.Now;
            group.ObjectState = ObjectState.Modified;
            _service.Update(group);

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure means the row changed or vanished during the save; only a
                // vanished row becomes 404, and any other case rethrows.
                if (!GroupExists(key))
                {
                    return NotFound();
                }
                throw;
            }

            return Updated(group);
        }
        [WebApiAuthorize("Sys Admin", "Admin")]
        // POST: odata/Group
        public async Task<IHttpActionResult> Post(Group group)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            if (_service.IsExist(group, CompanyId))
            {
                return Ok(true);
            }
            // Created and modified stamps take the same user, but DateTime.Now is read twice, so
            // the two times may differ by a tick.
            group.CreatedDate = DateTime.Now;
            group.LastModifiedDate = DateTime.Now;
            group.CreatedBy = UserId;
            group.LastModifiedBy = UserId;
            group.ObjectState = ObjectState.Added;
            _service.Insert(group);


            await _unitOfWorkAsync.SaveChangesAsync();

            return Created(group);
        }
        [WebApiAuthorize("Sys Admin", "Admin")]
        // PATCH: odata/Group(5)
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] int key, Delta<Group> patch)
        {
            // Validating the delta's instance puts its errors into ModelState before the stored
            // row is loaded.
            Validate(patch.GetInstance());

            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            Group group = await _service.FindAsync(key);
            if (group == null)
            {
                return NotFound();
            }

            // Changes are copied onto the loaded entity before IsExist runs, so the duplicate
            // check sees the patched values.
            patch.Patch(group);
            if (_service.IsExist(group, CompanyId))
            {
                return Ok(true);
            }

            group.ObjectState = ObjectState.Modified;

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!GroupExists(key))
                {
                    return NotFound();
                }
                throw;
            }

            return Updated(group);
        }
        [WebApiAuthorize("Sys Admin", "Admin")]
        // DELETE: odata/Group(5)
        public async Task<IHttpActionResult> Delete([FromODataUri] int key)
        {
            Group group = await _service.FindAsync(key);
            if (group == null)
            {
                return NotFound();
            }

            // The entity is marked Deleted and then handed to the service; SaveChangesAsync
            // performs the delete, and the reply is 204 with no body.
            group.ObjectState = ObjectState.Deleted;
            _service.Delete(group);
            await _unitOfWorkAsync.SaveChangesAsync();

            return StatusCode(HttpStatusCode.NoContent);
        }
        [WebApiAuthorize("Sys Admin", "Admin", "User")]

        [EnableQuery]
        public SingleResult<Company> GetCompany([FromODataUri] int key)
        {
            // Projects the group's Company reference; GetUser and GetUser1 follow the same pattern
            // with the User and User1 references.
            return SingleResult.Create(_service.Queryable().Where(m => m.GroupId == key).Select(m => m.Company));
        }
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public SingleResult<User> GetUser([FromODataUri] int key)
        {
            return SingleResult.Create(_service.Queryable().Where(m => m.GroupId == key).Select(m => m.User));
        }
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public SingleResult<User> GetUser1([FromODataUri] int key)
        {
            return SingleResult.Create(_service.Queryable().Where(m => m.GroupId == key).Select(m => m.User1));
        }
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
 
        [EnableQuery]
        public IQueryable<Permission> GetPermission([FromODataUri] int key)
        {
            // SelectMany flattens the group's Permission collection, so an unknown key yields an
            // empty set rather than 404.
            return _service.Queryable().Where(m => m.GroupId == key).SelectMany(m => m.Permission);
        }
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public IQueryable<User> GetUser2([FromODataUri] int key)
        {
            return _service.Queryable().Where(m => m.GroupId == key).SelectMany(m => m.User2);
        }
        [WebApiAuthorize("Sys Admin", "Admin", "User")]

        [EnableQuery]
        public IQueryable<NavigationDetail> GetNavigationDetail([FromODataUri] int key)
        {
            return _service.Queryable().Where(m => m.GroupId == key).SelectMany(m => m.NavigationDetail);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _unitOfWorkAsync.Dispose();
            }
            base.Dispose(disposing);
        }
        private bool GroupExists(int key)
        {
            // Runs a fresh query after a failed save to tell a deleted row apart from a
            // conflicting edit.
            return _service.Query(e => e.GroupId == key).Select().Any();
        }
    }
}
