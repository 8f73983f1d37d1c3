/*
 * Serves the OtherReference entity set over OData: read actions return unexecuted queries from the
 * service, and write actions set the entity's ObjectState, hand it to the service, then commit
 * with one SaveChangesAsync call on the injected unit of work. Nothing reaches the database until
 * that commit. A concurrency failure on update becomes 404 when the row has gone and is rethrown
 * otherwise. Read actions name three roles in WebApiAuthorize, while write actions name only "Sys
 * Admin" and "Admin".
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
    public class OtherReferenceController :  SelridexODataController
    {
        private readonly IOtherReferenceService _service;
        /// <summary>
        /// Commits the changes staged by the service calls; the controller disposes it in Dispose.
        /// </summary>
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;

        public OtherReferenceController(IUnitOfWorkAsync unitOfWorkAsync, IOtherReferenceService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
        }

        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public IQueryable<OtherReference> GetOtherReference()
        {
            // The query is returned unexecuted so EnableQuery can apply the request's $filter,
            // $orderby, $top and similar options before it runs.
            return _service.Queryable();
        }

        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public SingleResult<OtherReference> GetOtherReference([FromODataUri] int key)
        {
            // SingleResult wraps a query matching zero or one row; under EnableQuery an empty
            // match is answered with 404 instead of an empty body.
            return SingleResult.Create(_service.Queryable().Where(otherReference => otherReference.OtherReferenceId == key));
        }

        // PUT: odata/OtherReference(5)
        [WebApiAuthorize("Sys Admin", "Admin")]
        public async Task<IHttpActionResult> Put(int key, OtherReference otherReference)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // A body whose id disagrees with the URL, e.g. PUT OtherReference(5) carrying
            // OtherReferenceId 6, is rejected with 400 before any state is touched.
            if (key != otherReference.OtherReferenceId)
            {
                return BadRequest();
            }

            // The stored row is not loaded first, so the entity from the body is written as a
            // whole replacement, including properties the client left at their defaults.
            otherReference.ObjectState = ObjectState.Modified;
            _service.Update(otherReference);

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // After a concurrency failure a fresh lookup decides the outcome: a missing row
                // means 404, a row that still exists means a real conflict, so the exception is
                // rethrown.
                if (!OtherReferenceExists(key))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return Updated(otherReference);
        }

        // POST: odata/OtherReference
        [WebApiAuthorize("Sys Admin", "Admin")]
        public async Task<IHttpActionResult> Post(OtherReference otherReference)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            otherReference.ObjectState = ObjectState.Added;
            _service.Insert(otherReference);
            // There is no catch here, so a failing insert surfaces as an exception rather than a
            // status code.
            await _unitOfWorkAsync.SaveChangesAsync();

            return Created(otherReference);
        }

        // PATCH: odata/OtherReference(5)
        [WebApiAuthorize("Sys Admin", "Admin")]
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] int key, Delta<OtherReference> patch)
        {
            // The delta's instance is validated into ModelState first, so an invalid patch returns
            // 400 without a database lookup.
            Validate(patch.GetInstance());

            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // Unlike Put, Patch loads the current row, so properties absent from the delta keep
            // their stored values.
            var otherReference = await _service.FindAsync(key);
            if (otherReference == null)
            {
                return NotFound();
            }

            // Copies only the properties the client sent onto the loaded entity.
            patch.Patch(otherReference);
            otherReference.ObjectState = ObjectState.Modified;

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!OtherReferenceExists(key))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return Updated(otherReference);
        }

        // DELETE: odata/OtherReference(5)
        [WebApiAuthorize("Sys Admin","Admin")]
        public async Task<IHttpActionResult> Delete([FromODataUri] int key)
        {

            var otherReference = await _service.FindAsync(key);
            if (otherReference == null)
            {
                return NotFound();
            }

            otherReference.ObjectState = ObjectState.Deleted;
            _service.Delete(otherReference);
            await _unitOfWorkAsync.SaveChangesAsync();

            // Answers 204 with no body once the delete has been committed.
            return StatusCode(System.Net.HttpStatusCode.NoContent);
        }

        // GET: odata/OtherReference(5)/FileNameHeaderDetail
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public IQueryable<FileNameHeaderDetail> GetFileNameHeaderDetail([FromODataUri] int key)
        {
            // Filtering on the key and then flattening the child collection gives an empty result,
            // not 404, when the key is unknown.
            return _service.Queryable().Where(m => m.OtherReferenceId == key).SelectMany(m => m.FileNameHeaderDetail);
        }

        // GET: odata/OtherReference(5)/InitialFileNameHeaderDetail
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public IQueryable<InitialFileNameHeaderDetail> GetInitialFileNameHeaderDetail([FromODataUri] int key)
        {
            return _service.Queryable().Where(m => m.OtherReferenceId == key).SelectMany(m => m.InitialFileNameHeaderDetail);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The injected unit of work is released together with the controller.
                _unitOfWorkAsync.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool OtherReferenceExists(int key)
        {
            // Runs a fresh existence query; it is called only after a failed save, to tell a
            // vanished row from a genuine conflict.
            return _service.Query(e => e.OtherReferenceId == key).Select().Any();
        }
    }
}
