/*
 * Serves Title entities over OData with role checks: all three listed roles may read, but only the
 * two admin roles may write. Writes run synchronously and stamp bookkeeping fields before the
 * change is staged through the title service. Those fields are the caller's CompanyId and UserId
 * and the current local time. SaveChanges on the shared unit of work then commits the change.
 * Rejected requests are logged as warnings before the error response is returned, and TitleExists
 * backs the failure handlers by checking the store for the key.
 */
using System.Linq;
using DORDANOR.Selridex.Model.Entities;
using Repository.Pattern.UnitOfWork;
using System.Net;
using System.Web.Http;
using Microsoft.AspNet.OData;
using DORDANOR.Selridex.Service.Abstracts;
using System;

namespace DORDANOR.Selridex.API.Controllers
{
    public class TitleController : SelridexODataController
    {
        private readonly ITitleService _service;
        /// <summary>
        /// One unit of work per controller; staged inserts, updates and deletes are written only
        /// when SaveChanges is called on it.
        /// </summary>
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;

        public TitleController(IUnitOfWorkAsync unitOfWorkAsync, ITitleService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
        }

        // GET: odata/Title
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
		[EnableQuery]
        public IQueryable<Title> GetTitle()
        {
            return _service.Queryable();
        }

        // GET: odata/Title(5)
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public SingleResult<Title> GetTitle([FromODataUri] int key)
        {
            // SingleResult lets EnableQuery return 404 when no title has the key, instead of an
            // empty set.
            return SingleResult.Create(_service.Queryable().Where(title => title.TitleId == key));
        }

        // PUT: odata/Title(5)
        [WebApiAuthorize("Sys Admin", "Admin")]
        public IHttpActionResult Put(int key, Title title)
        {
            if (!ModelState.IsValid)
            {
                Logger.Warning(LoggerController.Controller(typeof(Title)), LoggerMessage.TypeMessage.Update, null, "Title", "PUT", "PutTitle");

                return BadRequest(ModelState);
            }

            // A null body and a key mismatch share one 400 answer, for example PUT Title(5) whose
            // body has TitleId 7.
            if (title == null || key != title.TitleId)
            {
                Logger.Warning(LoggerController.Controller(typeof(Title)), LoggerMessage.TypeMessage.Update, null, "Title", "PUT", "PutTitle");

                return BadRequest();
            }

            // The body supplies the editable fields only. Company and modifier come from the
            // caller, and the two creation fields are reloaded from the stored row so a PUT cannot
            // change who created the title or when.
            title.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Modified;
            title.CompanyId = CompanyId;
            // Each of the two lookups runs its own query by key; if no stored row matches,
            // FirstOrDefault leaves the field at its type's default value.
            title.CreatedBy = _service.Queryable().Where(o => o.TitleId == key).Select(o => o.CreatedBy).FirstOrDefault();
            title.ModifiedBy = UserId;
            title.CreatedDate = _service.Queryable().Where(o => o.TitleId == key).Select(o => o.CreatedDate).FirstOrDefault();
            title.ModifiedDate = DateTime.Now;
            _service.Update(title);

            try
            {
                _unitOfWorkAsync.SaveChanges();
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateConcurrencyException)
            {
                // A concurrency failure on save becomes 404 if the title has disappeared, and is
                // rethrown otherwise.
                if (!TitleExists(key))
                {
                    return NotFound();
                }

                throw;
            }

            return Updated(title);
        }

        // POST: odata/Title
        [WebApiAuthorize("Sys Admin", "Admin")]
        public IHttpActionResult Post(Title title)
        {
            if (!ModelState.IsValid)
            {
                Logger.Warning(LoggerController.Controller(typeof(Title)), LoggerMessage.TypeMessage.Insert, null, "Title", "POST", "PostTitle");

                return BadRequest(ModelState);
            }

            // A new title takes the caller's company and has the caller as both creator and
            // modifier. Its two dates come from separate reads of DateTime.Now, so they can differ
            // by a few ticks.
            title.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Added;
            title.CompanyId = CompanyId;
            title.CreatedBy = UserId;
            title.ModifiedBy = UserId;
            title.CreatedDate = DateTime.Now;
            title.ModifiedDate = DateTime.Now;
            _service.Insert(title);

            try
            {
                _unitOfWorkAsync.SaveChanges();
            }
            catch (Exception)
            {
                // Any save failure is checked against the store: if a title with this TitleId is
                // already present the answer is 409, otherwise the original exception is rethrown.
                if (TitleExists(title.TitleId))
                {
                    return Conflict();
                }
                else
                {
                    throw;
                }
            }

            return Created(title);
        }

        // PATCH: odata/Title(5)
        [WebApiAuthorize("Sys Admin", "Admin")]
        [AcceptVerbs("PATCH", "MERGE")]
        public IHttpActionResult Patch([FromODataUri] int key, Delta<Title> patch)
        {
            // Validates the delta's instance so that errors reach ModelState before the stored
            // title is loaded.
            Validate(patch.GetInstance());

            if (!ModelState.IsValid)
            {
                Logger.Warning(LoggerController.Controller(typeof(Title)), LoggerMessage.TypeMessage.Update, null, "Title", "PUT", "PutTitle");

                return BadRequest(ModelState);
            }

            Title title = _service.Find(key);
            if (title == null)
            {
                Logger.Warning(LoggerController.Controller(typeof(Title)), LoggerMessage.TypeMessage.Update, null, "Title", "PUT", "PutTitle");

                return NotFound();
            }

            // Applies only the properties the client sent; CompanyId and the modifier fields are
            // then overwritten, so a patch cannot move a title to another company.
            patch.Patch(title);
            title.CompanyId = CompanyId;
            title.ModifiedBy = UserId;
            title.ModifiedDate = DateTime.Now;
            title.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Modified;

            try
            {
                _unitOfWorkAsync.SaveChanges();
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateConcurrencyException)
            {
                if (!TitleExists(key))
                {
                    return NotFound();
                }
                throw;
            }

            return Updated(title);
        }

        // DELETE: odata/Title(5)
        [WebApiAuthorize("Sys Admin", "Admin")]
        public IHttpActionResult Delete([FromODataUri] int key)
        {
            // The title is loaded first so that an unknown key is logged and answered with 404
            // before any delete is staged.
            Title title = _service.Find(key);
            if (title == null)
            {
                Logger.Warning(LoggerController.Controller(typeof(Title)), LoggerMessage.TypeMessage.Delete, null, "Title", "DELETE", "DeleteTitle");

                return NotFound();
            }

            // The Deleted state and the service's Delete both stage the removal; the row is
            // removed only by SaveChanges.
            title.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Deleted;
            _service.Delete(title);

            try
            {
                _unitOfWorkAsync.SaveChanges();
            }
            catch (System.Exception)
            {
                throw;
            }

            return StatusCode(HttpStatusCode.NoContent);
        }

        // GET: odata/Title(5)/User
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public SingleResult<User> GetUser([FromODataUri] int key)
        {
            // User and User1 are two separate navigation properties of Title, each exposed through
            // its own action and each answered with 404 when empty.
            return SingleResult.Create(_service.Queryable().Where(m => m.TitleId == key).Select(m => m.User));
        }

        // GET: odata/Title(5)/User1
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public SingleResult<User> GetUser1([FromODataUri] int key)
        {
            return SingleResult.Create(_service.Queryable().Where(m => m.TitleId == key).Select(m => m.User1));
        }

        // GET: odata/Title(5)/Company
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public SingleResult<Company> GetCompany([FromODataUri] int key)
        {
            // Resolves the title's company the same way; an unknown key yields 404.
            return SingleResult.Create(_service.Queryable().Where(m => m.TitleId == key).Select(m => m.Company));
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

        private bool TitleExists(int key)
        {
            // Queries the store by key so the handlers can tell a missing row from another
            // failure.
            return _service.Query(e => e.TitleId == key).Select().Any();
        }
    }
}
