/*
 * Exposes ReferenceHistory records as an OData entity set over HTTP. The two Get actions return
 * EF-backed queryables that OData composes with the request's query options. Put, Post, Patch and
 * Delete change entities through the injected service and then commit through the injected unit of
 * work. Each write sets the entity's ObjectState flag before saving. Read actions name three roles
 * in their authorize attribute, while write actions name only Sys Admin and Admin.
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
    public class ReferenceHistoryController : SelridexODataController
    {
        /// <summary>
        /// Service that builds queries and stages inserts, updates and deletes, which the unit of
        /// work below then commits.
        /// </summary>
        private readonly IReferenceHistoryService _service;
        /// <summary>
        /// Commits the changes staged through _service; this controller disposes it in Dispose.
        /// </summary>
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;

        public ReferenceHistoryController(IUnitOfWorkAsync unitOfWorkAsync, IReferenceHistoryService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
        }

        [WebApiAuthorize(new string[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public IQueryable<ReferenceHistory> GetReferenceHistory()
        {
            // The query is not run here; EnableQuery applies $filter, $orderby, $top and the other
            // options first, so only the final query reaches the database.
            return _service.Queryable();
        }

        [WebApiAuthorize(new string[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery]
        public SingleResult<ReferenceHistory> GetReferenceHistory([FromODataUri] int key)
        {
            // SingleResult wraps a query that matches zero or one row; when no row has this key,
            // OData answers 404 instead of returning an empty set.
            return SingleResult.Create(_service.Queryable().Where(referenceHistory => referenceHistory.ReferenceHistoryId == key));
        }

        [WebApiAuthorize(new string[] { "Sys Admin", "Admin" })]
        public async System.Threading.Tasks.Task<IHttpActionResult> Put(int key, ReferenceHistory referenceHistory)
        {
            // The body must pass model validation before its key is checked or anything is staged.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The key in the URL must match the key in the body; a PUT to ReferenceHistory(5)
            // whose body carries ReferenceHistoryId 7 gets 400 rather than overwriting record 7.
            if (key != referenceHistory.ReferenceHistoryId)
            {
                return BadRequest();
            }

            // The state flag is set before Update so the whole entity is staged as a modification
            // and not as an insert.
            referenceHistory.ObjectState = ObjectState.Modified;
            _service.Update(referenceHistory);

            try
            {
                
                // A concurrency exception here means the save did not affect the expected rows,
                // for example because another request deleted the record first.
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateConcurrencyException)
            {
                // The existence check tells a vanished row, which becomes 404, from a real
                // conflict, which is rethrown unchanged.
                if (!ReferenceHistoryExists(key))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return Updated(referenceHistory);
        }

        [WebApiAuthorize(new string[] { "Sys Admin", "Admin" })]
        public async System.Threading.Tasks.Task<IHttpActionResult> Post(ReferenceHistory referenceHistory)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // No key check is made on insert; the entity is marked Added and staged as sent.
            referenceHistory.ObjectState = ObjectState.Added;
            _service.Insert(referenceHistory);
            // The save is not wrapped in a try block, so any database failure propagates to the
            // caller.
            await _unitOfWorkAsync.SaveChangesAsync();
			
			return Created(referenceHistory);
        }

        [WebApiAuthorize(new string[] { "Sys Admin", "Admin" })]
        [AcceptVerbs("PATCH", "MERGE")]
        public async System.Threading.Tasks.Task<IHttpActionResult> Patch([FromODataUri] int key, Delta<ReferenceHistory> patch)
        {
            // GetInstance yields an entity built from the request's values, and validating it
            // fills ModelState before any database lookup.
            Validate(patch.GetInstance());

            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            var referenceHistory = await _service.FindAsync(key);
            if (referenceHistory == null)
            {
                return NotFound();
            }

            // Patch copies onto the loaded entity only the properties present in the request;
            // every other property keeps its stored value.
            patch.Patch(referenceHistory);
            // Unlike Put, no Update call follows; the entity came from FindAsync and is only
            // flagged Modified before the save.
            referenceHistory.ObjectState = ObjectState.Modified;

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateConcurrencyException)
            {
                if (!ReferenceHistoryExists(key))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return Updated(referenceHistory);
        }

        [WebApiAuthorize(new string[] { "Sys Admin", "Admin" })]
        public async System.Threading.Tasks.Task<IHttpActionResult> Delete([FromODataUri] int key)
        {
            // Loading the entity first lets a missing key yield 404 instead of a failed delete.
            var referenceHistory = await _service.FindAsync(key);
            if (referenceHistory == null)
            {
                return NotFound();
            }

            referenceHistory.ObjectState = ObjectState.Deleted;
            _service.Delete(referenceHistory);
            await _unitOfWorkAsync.SaveChangesAsync();
            
            // 204 No Content: the deleted entity is not echoed back.
            return StatusCode(System.Net.HttpStatusCode.NoContent);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The controller owns the injected unit of work, so it disposes it when the
                // request ends, before the base class cleans up.
                _unitOfWorkAsync.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool ReferenceHistoryExists(int key)
        {
            // Called only from the concurrency catch blocks, to see whether the key still matches
            // a record.
            return _service.Query(e => e.ReferenceHistoryId == key).Select().Any();
        }
    }
}
