/*
 * Serves Delimiter records over OData. The two GET actions return unexecuted queries, and
 * EnableQuery applies the client's query options to them. PUT, POST, PATCH and DELETE carry
 * WebApiAuthorize for the Sys Admin and Admin roles. Each write marks or stages the entity through
 * the delimiter service and then calls SaveChangesAsync on the injected unit of work. When PUT or
 * PATCH hit a concurrency exception, DelimiterExists re-queries the key to choose between a 404
 * and rethrowing.
 */
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.AspNet.OData;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Service;
using Repository.Pattern.Ef6;
using Repository.Pattern.Infrastructure;
using Repository.Pattern.UnitOfWork;

namespace DORDANOR.Selridex.API.Controllers
{
    public class DelimiterController : SelridexODataController
    {
        private readonly IDelimiterService _service;
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;

        /// <summary>
        /// TrueSync API Controller
        /// </summary>
        /// <param name="unitOfWorkAsync">Optimistic Concurrency Control</param>
        /// <param name="service"></param>
        public DelimiterController(IUnitOfWorkAsync unitOfWorkAsync, IDelimiterService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
        }

        // GET odata/Delimiter
        [EnableQuery]
        public IQueryable<Delimiter> GetDelimiter()
        {
            // The query is not run here, so $filter, $top and similar options become part of the
            // one query sent to the store.
            return _service.Queryable();
        }

        // GET odata/Delimiter(5)
        [EnableQuery]
        public SingleResult<Delimiter> GetDelimiter([FromODataUri] int key)
        {
            // SingleResult lets the OData pipeline return 404 when the filter matches no row, and
            // still apply $select and $expand to a match.
            return SingleResult.Create(_service.Queryable().Where(delimiter => delimiter.DelimiterId == key));
        }

        // PUT odata/Delimiter(5)
        [WebApiAuthorize("Sys Admin", "Admin")]
        public async Task<IHttpActionResult> Put([FromODataUri] int key, Delimiter delimiter)
        {
            // Binding and validation errors are reported as 400 before the body is checked for
            // null.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // An absent body yields 404 here, not 400.
            if (delimiter == null)
            {
                return NotFound();
            }

            // The URL key must match the body's id. For example, PUT odata/Delimiter(5) with
            // DelimiterId 6 returns 400, so only the addressed row can change.
            if (key != delimiter.DelimiterId)
            {
                return BadRequest();
            }

            _service.Update(delimiter);

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A conflict on a row that no longer exists becomes 404. Any other conflict is
                // rethrown, so the request fails instead of overwriting.
                if (!DelimiterExists(key))
                {
                    return NotFound();
                }
                throw;
            }

            return Updated(delimiter);
        }

        // POST odata/Delimiter
        [WebApiAuthorize("Sys Admin", "Admin")]
        public async Task<IHttpActionResult> Post(Delimiter delimiter)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The Added state tells the repository layer to insert this entity when the unit of
            // work saves.
            delimiter.ObjectState = ObjectState.Added;
            _service.Insert(delimiter);
            await _unitOfWorkAsync.SaveChangesAsync();

            // This runs after the save, so the 201 response carries any values the save assigned.
            return Created(delimiter);
        }

        // PATCH odata/Delimiter(5)
        [WebApiAuthorize("Sys Admin", "Admin")]
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] int key, Delta<Delimiter> patch)
        {
            // Validate runs data-annotation checks on the entity held by the delta and records
            // failures in ModelState.
            Validate(patch.GetInstance());

            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            var delimiter = await _service.FindAsync(key);
            if (delimiter == null)
            {
                return NotFound();
            }

            // Only properties present in the request body are copied onto the loaded entity. The
            // rest keep their stored values.
            patch.Patch(delimiter);

            // The entity came from FindAsync, so it is marked Modified explicitly to make the save
            // issue an update.
            delimiter.ObjectState = ObjectState.Modified;

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!DelimiterExists(key))
                {
                    return NotFound();
                }
                throw;
            }

            return Updated(delimiter);
        }

        // DELETE odata/Delimiter(5)
        [WebApiAuthorize("Sys Admin", "Admin")]
        public async Task<IHttpActionResult> Delete([FromODataUri] int key)
        {
            var delimiter = await _service.FindAsync(key);
            if (delimiter == null)
            {
                return NotFound();
            }

            // The entity must exist first, so an unknown key yields 404 rather than a failed
            // delete.
            delimiter.ObjectState = ObjectState.Deleted;
            _service.Delete(delimiter);

            await _unitOfWorkAsync.SaveChangesAsync();

            return StatusCode(HttpStatusCode.NoContent);
        }

        /// <summary>
        /// When disposing is true, the unit of work is disposed before the base controller.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _unitOfWorkAsync.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Used only after a concurrency exception, to tell a deleted row from a conflicting edit.
        /// </summary>
        private bool DelimiterExists(int key)
        {
           return _service.Query(e => e.DelimiterId == key).Select().Any();
        }
    }
}
