/*
 * Exposes Theme entities as an OData entity set. Reads return queryables that EnableQuery shapes
 * with the request's query options. Writes stage a change through the theme service and commit it
 * with SaveChangesAsync on the unit of work that every action shares. When a save fails on
 * concurrency, ThemeExists decides between answering 404 for a vanished row and rethrowing for a
 * real conflict. The unit of work is disposed together with the controller.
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
    public class ThemeController : SelridexODataController
    {
        private readonly IThemeService _service;
        /// <summary>
        /// Shared by every action of this controller instance; service calls only stage changes,
        /// and nothing reaches the store until SaveChangesAsync is called on this object.
        /// </summary>
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;

        public ThemeController(IUnitOfWorkAsync unitOfWorkAsync, IThemeService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
        }

        // GET: odata/Theme
		[EnableQuery]
        public IQueryable<Theme> GetTheme()
        {
            return _service.Queryable();
        }

        // GET: odata/Theme(5)
        [EnableQuery]
        public SingleResult<Theme> GetTheme([FromODataUri] int key)
        {
            // Wrapping the filtered query in SingleResult lets EnableQuery answer 404 when no
            // theme has the key, while still applying $select or $expand to the single row.
            return SingleResult.Create(_service.Queryable().Where(theme => theme.ThemeId == key));
        }

        // PUT: odata/Theme(5)
        public async Task<IHttpActionResult> Put([FromODataUri] int key, Theme theme)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // A missing body is answered with 404 here, before the key comparison below is
            // reached.
            if (theme == null)
            {
                return NotFound();
            }

            // The URL key must equal the body's ThemeId, so PUT Theme(5) carrying ThemeId 6 ends
            // with 400 and nothing is staged.
            if (key != theme.ThemeId)
            {
                return BadRequest();
            }

            _service.Update(theme);

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure means no row was changed; if the theme no longer exists
                // the client gets 404, otherwise the exception propagates unchanged.
                if (!ThemeExists(key))
                {
                    return NotFound();
                }
                throw;
            }

            return Updated(theme);
        }

        // POST: odata/Theme
        public async Task<IHttpActionResult> Post(Theme theme)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // Setting the Added state tells the unit of work to insert this entity on the next
            // save.
            theme.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Added;
            _service.Insert(theme);
            await _unitOfWorkAsync.SaveChangesAsync();

            return Created(theme);
        }

        // PATCH: odata/Theme(5)
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] int key, Delta<Theme> patch)
        {
            // Delta carries only the properties the client sent; validating its instance fills
            // ModelState before the entity is looked up.
            Validate(patch.GetInstance());

            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            Theme theme = await _service.FindAsync(key);
            if (theme == null)
            {
                return NotFound();
            }

            // Only the changed properties are copied onto the loaded theme; marking it Modified
            // makes the save write them.
            patch.Patch(theme);
            theme.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Modified;

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!ThemeExists(key))
                {
                    return NotFound();
                }
                throw;
            }

            return Updated(theme);
        }

        // DELETE: odata/Theme(5)
        public async Task<IHttpActionResult> Delete([FromODataUri] int key)
        {
            Theme theme = await _service.FindAsync(key);
            if (theme == null)
            {
                return NotFound();
            }

            theme.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Deleted;
            _service.Delete(theme);

            await _unitOfWorkAsync.SaveChangesAsync();

            return StatusCode(HttpStatusCode.NoContent);
        }

        // GET: odata/Theme(5)/Company
        [EnableQuery]
        public SingleResult<Company> GetCompany([FromODataUri] int key)
        {
            // Navigates from the matching theme to its company; an unknown key gives an empty
            // query, which SingleResult turns into 404.
            return SingleResult.Create(_service.Queryable().Where(m => m.ThemeId == key).Select(m => m.Company));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Runs only on explicit disposal, so the unit of work's lifetime ends with the
                // controller's.
                _unitOfWorkAsync.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool ThemeExists(int key)
        {
            // Queries the store by key, so it reports whether the row still exists after a failed
            // save.
            return _service.Query(e => e.ThemeId == key).Select().Any();
        }
    }
}
