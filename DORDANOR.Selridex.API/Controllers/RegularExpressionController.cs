/*
 * Serves RegularExpression records as an OData entity set, keyed by RegexId. Queries pass through
 * EnableQuery so OData options shape the SQL. Writes are staged on the injected service and
 * committed with the injected unit of work's SaveChangesAsync. The entity's ObjectState flag tells
 * the repository layer whether to add, modify or delete. The authorize attribute names three roles
 * for reads and only Sys Admin and Admin for writes.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Service;
using Repository.Pattern.Infrastructure;
using Repository.Pattern.Repositories;
using Repository.Pattern.UnitOfWork;
using System;
using System.Linq;
using System.Web.Http;
using Microsoft.AspNet.OData;

namespace DORDANOR.Selridex.API.Controllers
{
    public class RegularExpressionController : SelridexODataController
    {
        /// <summary>
        /// Source of the queries and staging calls; its changes are persisted only when
        /// _unitOfWorkAsync saves.
        /// </summary>
        private readonly IRegularExpressionService _service;
        /// <summary>
        /// Shared commit point for every write action, and disposed with the controller.
        /// </summary>
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;

        public RegularExpressionController(IUnitOfWorkAsync unitOfWorkAsync, IRegularExpressionService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
        }

        [WebApiAuthorize(new string[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public IQueryable<RegularExpression> GetRegularExpression()
        {
            // The queryable is handed back unexecuted, so OData's query options become part of the
            // database query.
            return _service.Queryable();
        }

        [WebApiAuthorize(new string[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery]
        public SingleResult<RegularExpression> GetRegularExpression([FromODataUri] int key)
        {
            // The key is compared against RegexId; SingleResult makes a missing key produce 404.
            return SingleResult.Create(_service.Queryable().Where(regularExpression => regularExpression.RegexId == key));
        }

        [WebApiAuthorize(new string[] { "Sys Admin", "Admin" })]
        public async System.Threading.Tasks.Task<IHttpActionResult> Put(int key, RegularExpression regularExpression)
        {
            // A body that fails validation is rejected with its errors before any key comparison.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // Rejects a body whose RegexId differs from the URL key; for example, key 3 with
            // RegexId 4 returns 400 and nothing is saved.
            if (key != regularExpression.RegexId)
            {
                return BadRequest();
            }

            // Flagged Modified before Update so the save writes every property of the sent entity.
            regularExpression.ObjectState = ObjectState.Modified;
            _service.Update(regularExpression);

            try
            {
                
                // Saving can raise a concurrency exception when the row changed or disappeared
                // after the request began.
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateConcurrencyException)
            {
                // If the row no longer exists the client gets 404; otherwise the exception is
                // rethrown so a real conflict is not hidden.
                if (!RegularExpressionExists(key))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return Updated(regularExpression);
        }

        [WebApiAuthorize(new string[] { "Sys Admin", "Admin" })]
        public async System.Threading.Tasks.Task<IHttpActionResult> Post(RegularExpression regularExpression)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // Insert performs no key or duplicate check of its own; the save decides.
            regularExpression.ObjectState = ObjectState.Added;
            _service.Insert(regularExpression);
            // Failures here are not caught and surface to the caller.
            await _unitOfWorkAsync.SaveChangesAsync();
			
			return Created(regularExpression);
        }

        [WebApiAuthorize(new string[] { "Sys Admin", "Admin" })]
        [AcceptVerbs("PATCH", "MERGE")]
        public async System.Threading.Tasks.Task<IHttpActionResult> Patch([FromODataUri] int key, Delta<RegularExpression> patch)
        {
            // Validates the entity built from the request values, so bad input fails before the
            // record is loaded.
            Validate(patch.GetInstance());

            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // Loads the current record; a null result means the key does not exist.
            var regularExpression = await _service.FindAsync(key);
            if (regularExpression == null)
            {
                return NotFound();
            }

            // Only the fields sent in the request overwrite the loaded values.
            patch.Patch(regularExpression);
            regularExpression.ObjectState = ObjectState.Modified;

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateConcurrencyException)
            {
                if (!RegularExpressionExists(key))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return Updated(regularExpression);
        }

        [WebApiAuthorize(new string[] { "Sys Admin", "Admin" })]
        public async System.Threading.Tasks.Task<IHttpActionResult> Delete([FromODataUri] int key)
        {
            // Fetching first turns an unknown key into 404.
            var regularExpression = await _service.FindAsync(key);
            if (regularExpression == null)
            {
                return NotFound();
            }

            regularExpression.ObjectState = ObjectState.Deleted;
            _service.Delete(regularExpression);
            await _unitOfWorkAsync.SaveChangesAsync();
            
            // Success returns 204 with an empty body.
            return StatusCode(System.Net.HttpStatusCode.NoContent);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The unit of work was injected into this controller and is released here.
                _unitOfWorkAsync.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool RegularExpressionExists(int key)
        {
            // Reached only when a save throws a concurrency exception.
            return _service.Query(e => e.RegexId == key).Select().Any();
        }
    }
}
