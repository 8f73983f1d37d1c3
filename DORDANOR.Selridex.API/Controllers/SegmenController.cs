/*
 * Serves the Segmen entity set over OData and stamps ownership and audit fields on each insert and
 * update. Reads return unexecuted queries from the segmen service, shaped by the client's OData
 * options, plus one query per navigation property. Inserts and updates take CompanyId and UserId
 * from the base controller instead of the request. POST sets both the created and the modified
 * stamps, while PUT and PATCH set only the modified ones. Every write commits through the unit of
 * work, and a concurrency failure becomes 404 when the row no longer exists.
 */
using System;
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
    public class SegmenController : SelridexODataController
    {
        private readonly ISegmenService _service;
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;

        public SegmenController(IUnitOfWorkAsync unitOfWorkAsync, ISegmenService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
        }

        // GET odata/Segmen
        [EnableQuery]
        public IQueryable<Segmen> GetSegmen()
        {
            return _service.Queryable();
        }

        // GET odata/Segmen(5)
        [EnableQuery]
        public SingleResult<Segmen> GetSegmen([FromODataUri] int key)
        {
            // SingleResult answers 404 when no Segmen has the key and lets $select and $expand
            // apply to the single row.
            return SingleResult.Create(_service.Queryable().Where(segmen => segmen.SegmenId == key));
        }

        // PUT odata/Segmen(5)
        public async Task<IHttpActionResult> Put([FromODataUri] int key, Segmen segmen)
        {
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            // A body that could not be bound arrives as null, and this path answers it with 404
            // rather than 400.
            if (segmen == null)
                return NotFound();

            // The URL key must equal the body's SegmenId, e.g. PUT Segmen(5) with SegmenId 7 gets
            // 400.
            if (key != segmen.SegmenId)
                return BadRequest();

            // Company and modifier come from the caller's context and override any values in the
            // body; CreatedBy and CreatedDate are kept as sent.
            segmen.CompanyId = CompanyId;
            segmen.ModifiedBy = UserId;
            segmen.ModifiedDate = DateTime.Now;

            _service.Update(segmen);

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // An update that affected no row ends in 404 if the Segmen was deleted meanwhile;
                // any other conflict is rethrown.
                if (!SegmenExists(key))
                    return NotFound();
                throw;
            }

            return Updated(segmen);
        }

        // POST odata/Segmen
        public async Task<IHttpActionResult> Post(Segmen segmen)
        {
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            // Flags the entity for insertion before Insert, so the unit of work's save adds it as
            // a new row.
            segmen.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Added;
            // The company and both user stamps come from the request context, not the body. Each
            // DateTime.Now call reads the server's local clock separately, so the created and
            // modified times can differ by a few ticks.
            segmen.CompanyId = CompanyId;
            segmen.CreatedBy = UserId;
            segmen.CreatedDate = DateTime.Now;
            segmen.ModifiedBy = UserId;
            segmen.ModifiedDate = DateTime.Now;

            _service.Insert(segmen);
            await _unitOfWorkAsync.SaveChangesAsync();

            // Created answers 201 with the saved entity.
            return Created(segmen);
        }

        // PATCH odata/Segmen(5)
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] int key, Delta<Segmen> patch)
        {
            // Validates the sent values and fills ModelState, so bad input returns 400 before the
            // row is loaded.
            Validate(patch.GetInstance());

            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            var segmen = await _service.FindAsync(key);
            if (segmen == null)
                return NotFound();

            // The patch copies only the sent properties. The stamps run after it, so a patch body
            // cannot change CompanyId, ModifiedBy or ModifiedDate.
            patch.Patch(segmen);
            segmen.CompanyId = CompanyId;
            segmen.ModifiedBy = UserId;
            segmen.ModifiedDate = DateTime.Now;
            // The entity came from FindAsync, and this flag makes the next save write it as an
            // update.
            segmen.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Modified;

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!SegmenExists(key))
                    return NotFound();
                throw;
            }

            return Updated(segmen);
        }

        // DELETE odata/Segmen(5)
        public async Task<IHttpActionResult> Delete([FromODataUri] int key)
        {
            var segmen = await _service.FindAsync(key);
            if (segmen == null)
                return NotFound();

            // Nothing is removed until SaveChangesAsync; if the key is unknown the method has
            // already returned 404.
            segmen.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Deleted;
            _service.Delete(segmen);
            await _unitOfWorkAsync.SaveChangesAsync();

            return StatusCode(HttpStatusCode.NoContent);
        }

        // GET odata/Segmen(5)/Company
        [EnableQuery]
        public SingleResult<Company> GetCompany([FromODataUri] int key)
        {
            // Projects the Company of the matching Segmen; an unknown key yields an empty result
            // and so 404.
            return SingleResult.Create(_service.Queryable().Where(m => m.SegmenId == key).Select(m => m.Company));
        }

        // GET odata/Segmen(5)/User
        [EnableQuery]
        public SingleResult<User> GetUser([FromODataUri] int key)
        {
            // User and User1 are separate navigation properties of the same type, and each has its
            // own endpoint with the same 404 behaviour on an unknown key.
            return SingleResult.Create(_service.Queryable().Where(m => m.SegmenId == key).Select(m => m.User));
        }

        // GET odata/Segmen(5)/User1
        [EnableQuery]
        public SingleResult<User> GetUser1([FromODataUri] int key)
        {
            return SingleResult.Create(_service.Queryable().Where(m => m.SegmenId == key).Select(m => m.User1));
        }

        // GET odata/Segmen(5)/ReportablePeriod
        [EnableQuery]
        public SingleResult<ReportablePeriod> GetReportablePeriod([FromODataUri] int key)
        {
            // Projects the single ReportablePeriod linked to the matching Segmen.
            return SingleResult.Create(_service.Queryable().Where(m => m.SegmenId == key).Select(m => m.ReportablePeriod));
        }

        // GET odata/Segmen(5)/SegmenDetail
        [EnableQuery]
        public IQueryable<SegmenDetail> GetSegmenDetail([FromODataUri] int key)
        {
            // Flattens the Segmen's SegmenDetail collection; an unknown key gives an empty list
            // rather than 404.
            return _service.Queryable().Where(m => m.SegmenId == key).SelectMany(m => m.SegmenDetail);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The unit of work is disposed with the controller, so it lasts one request.
                _unitOfWorkAsync.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool SegmenExists(int key)
        {
            // Queries the database again after a failed save to tell a missing Segmen from a
            // genuine conflict.
            return _service.Query(e => e.SegmenId == key).Select().Any();
        }
    }
}
