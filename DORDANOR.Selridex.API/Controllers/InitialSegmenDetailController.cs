/*
 * Exposes InitialSegmenDetail entities as an OData entity set, reading through
 * IInitialSegmenDetailService and writing by staging changes on the service. Each write sets the
 * entity's ObjectState and then commits the change with the unit of work's SaveChangesAsync.
 * WebApiAuthorize lists only "Sys Admin" on the two read actions and adds "Admin" on PUT, POST,
 * PATCH and DELETE. PUT and PATCH turn a concurrency failure into 404 when the row has vanished
 * and rethrow it otherwise. The unit of work is disposed together with the controller.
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
    public class InitialSegmenDetailController : SelridexODataController
    {
        private readonly IInitialSegmenDetailService _service;
        /// <summary>
        /// Shared by all write actions as the single place changes are committed, and released in
        /// Dispose.
        /// </summary>
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;

        public InitialSegmenDetailController(
            IUnitOfWorkAsync unitOfWorkAsync,
            IInitialSegmenDetailService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
        }

        [WebApiAuthorize("Sys Admin")]
        [EnableQuery]
        public IQueryable<InitialSegmenDetail> GetInitialSegmenDetail()
        {
            // Hands back an unexecuted query, so EnableQuery can compose the request's $filter,
            // $select or paging onto it before execution.
            return _service.Queryable();
        }

        [WebApiAuthorize("Sys Admin")]
        [EnableQuery]
        public SingleResult<InitialSegmenDetail> GetInitialSegmenDetail([FromODataUri] int key)
        {
            // Filtering on InitialSegmenDetailId yields zero or one row, which SingleResult
            // presents to OData as one entity.
            return SingleResult.Create(_service.Queryable().Where(initialSegmenDetail => initialSegmenDetail.InitialSegmenDetailId == key));
        }

        [WebApiAuthorize("Sys Admin", "Admin")]
        public async Task<IHttpActionResult> Put(int key, InitialSegmenDetail initialSegmenDetail)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The body must carry the same id as the URL: key 3 with InitialSegmenDetailId 4
            // returns 400 without ModelState details and saves nothing.
            if (key != initialSegmenDetail.InitialSegmenDetailId)
            {
                return BadRequest();
            }

            // Marks the full entity from the body as Modified, so it is staged as a complete
            // replacement of the stored row.
            initialSegmenDetail.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Modified;
            _service.Update(initialSegmenDetail);

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // The save reported a concurrency conflict; if the row is gone the client gets
                // 404, otherwise the exception propagates.
                if (!InitialSegmenDetailExists(key))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            };

            // Responds 204, or 200 with the entity if the Prefer header requests the
            // representation.
            return Updated(initialSegmenDetail);
        }

        [WebApiAuthorize("Sys Admin", "Admin")]
        public async Task<IHttpActionResult> Post(InitialSegmenDetail initialSegmenDetail)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // Insert has no key comparison; the entity is staged as Added, committed by the next
            // line, and returned with 201 by Created.
            initialSegmenDetail.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Added;
            _service.Insert(initialSegmenDetail);

            await _unitOfWorkAsync.SaveChangesAsync();

            return Created(initialSegmenDetail);
        }

        [WebApiAuthorize("Sys Admin", "Admin")]
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] int key, Delta<InitialSegmenDetail> patch)
        {
            // Runs validation over the delta's instance into ModelState first, so a bad body is
            // rejected with 400 before the database is read.
            Validate(patch.GetInstance());

            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            InitialSegmenDetail initialSegmenDetail = await _service.FindAsync(key);
            if (initialSegmenDetail == null)
            {
                return NotFound();
            }

            // Applies just the changed properties from the request to the tracked entity and then
            // flags it Modified.
            patch.Patch(initialSegmenDetail);
            initialSegmenDetail.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Modified;

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!InitialSegmenDetailExists(key))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return Updated(initialSegmenDetail);
        }

        [WebApiAuthorize("Sys Admin", "Admin")]
        public async Task<IHttpActionResult> Delete([FromODataUri] int key)
        {
            // A lookup by key comes first so an unknown key yields 404 rather than a failed
            // delete.
            InitialSegmenDetail initialSegmenDetail = await _service.FindAsync(key);
            if (initialSegmenDetail == null)
            {
                return NotFound(); 
            }

            initialSegmenDetail.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Deleted;
            _service.Delete(initialSegmenDetail);

            await _unitOfWorkAsync.SaveChangesAsync();

            // The deleted row is not echoed back; the response is 204 No Content.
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

        private bool InitialSegmenDetailExists(int key)
        {
            // Used only in the concurrency handlers, this existence query by key decides between
            // NotFound and rethrowing.
            return _service.Query(e => e.InitialSegmenDetailId == key).Select().Any();
        }
    }
}
