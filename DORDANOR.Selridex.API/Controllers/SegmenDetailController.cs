/*
 * Serves the SegmenDetail entity set over OData with no audit or company stamping. Reads return
 * unexecuted queries that the OData layer filters and shapes. The navigation endpoints project the
 * User, User1 and Segmen of one detail row. Writes either hand a client-sent entity to the service
 * or load, patch and flag a stored one. Each write then commits once through the unit of work, and
 * a concurrency failure becomes 404 when the row no longer exists.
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
    public class SegmenDetailController : SelridexODataController
    {
        private readonly ISegmenDetailService _service;
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;

        public SegmenDetailController(IUnitOfWorkAsync unitOfWorkAsync, ISegmenDetailService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
        }

        // GET odata/SegmenDetail
        [EnableQuery]
        public IQueryable<SegmenDetail> GetSegmenDetail()
        {
            // EnableQuery applies the client's query options to this unexecuted query before it
            // runs.
            return _service.Queryable();
        }

        // GET odata/SegmenDetail(5)
        [EnableQuery]
        public SingleResult<SegmenDetail> GetSegmenDetail([FromODataUri] int key)
        {
            // SingleResult yields 404 when no SegmenDetail has the key, e.g. SegmenDetail(42) with
            // no such row.
            return SingleResult.Create(_service.Queryable().Where(segmenDetail => segmenDetail.SegmenDetailId == key));
        }

        // PUT odata/SegmenDetail(5)
        public async Task<IHttpActionResult> Put([FromODataUri] int key, SegmenDetail segmenDetail)
        {
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            // An unbound body arrives as null and is answered with 404.
            if (segmenDetail == null)
                return NotFound();

            // The body goes to the service as sent. The URL key is used only afterwards, to check
            // existence when the save reports a concurrency failure.
            _service.Update(segmenDetail);

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // No affected row plus a missing key means the detail was deleted, so the answer
                // is 404; otherwise the exception propagates.
                if (!SegmenDetailExists(key))
                    return NotFound();
                throw;
            }

            return Updated(segmenDetail);
        }

        // POST odata/SegmenDetail
        public async Task<IHttpActionResult> Post(SegmenDetail segmenDetail)
        {
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            // Flags the entity as new so the following Insert and save add it as a row.
            segmenDetail.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Added;
            _service.Insert(segmenDetail);
            await _unitOfWorkAsync.SaveChangesAsync();

            // Answers 201 Created with the saved entity.
            return Created(segmenDetail);
        }

        // PATCH odata/SegmenDetail(5)
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] int key, Delta<SegmenDetail> patch)
        {
            // Validates only the values the client sent and records errors in ModelState before
            // any database read.
            Validate(patch.GetInstance());

            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            // Loading first means an unknown key returns 404 and nothing is saved.
            var segmenDetail = await _service.FindAsync(key);
            if (segmenDetail == null)
                return NotFound();

            // Only the properties in the request overwrite the loaded values; the flag below makes
            // the save write them as an update.
            patch.Patch(segmenDetail);
            segmenDetail.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Modified;

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!SegmenDetailExists(key))
                    return NotFound();
                throw;
            }

            return Updated(segmenDetail);
        }

        // DELETE odata/SegmenDetail(5)
        public async Task<IHttpActionResult> Delete([FromODataUri] int key)
        {
            var segmenDetail = await _service.FindAsync(key);
            if (segmenDetail == null)
                return NotFound();

            // Queues the deletion; the row is removed when SaveChangesAsync completes.
            segmenDetail.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Deleted;
            _service.Delete(segmenDetail);
            await _unitOfWorkAsync.SaveChangesAsync();

            // 204 tells the client the delete succeeded and no body follows.
            return StatusCode(HttpStatusCode.NoContent);
        }

        // GET odata/SegmenDetail(5)/User
        [EnableQuery]
        public SingleResult<User> GetUser([FromODataUri] int key)
        {
            // Each navigation endpoint filters by the detail key and projects one related entity;
            // an unknown key gives an empty result and so 404.
            return SingleResult.Create(_service.Queryable().Where(m => m.SegmenDetailId == key).Select(m => m.User));
        }

        // GET odata/SegmenDetail(5)/User1
        [EnableQuery]
        public SingleResult<User> GetUser1([FromODataUri] int key)
        {
            return SingleResult.Create(_service.Queryable().Where(m => m.SegmenDetailId == key).Select(m => m.User1));
        }

        // GET odata/SegmenDetail(5)/Segmen
        [EnableQuery]
        public SingleResult<Segmen> GetSegmen([FromODataUri] int key)
        {
            // Returns the parent Segmen of the detail row with the same key lookup.
            return SingleResult.Create(_service.Queryable().Where(m => m.SegmenDetailId == key).Select(m => m.Segmen));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The unit of work is disposed together with the controller at the end of the
                // request.
                _unitOfWorkAsync.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool SegmenDetailExists(int key)
        {
            // A fresh existence query, used only after a failed save, to separate a deleted row
            // from a real conflict.
            return _service.Query(e => e.SegmenDetailId == key).Select().Any();
        }
    }
}
