/*
 * Serves FileNameHeader records and their related User, User1 and FileNameHeaderDetail data over
 * OData. Each read action carries WebApiAuthorize for the Sys Admin, Admin and User roles, and
 * each write action for Sys Admin and Admin. Reads return unexecuted queries that EnableQuery
 * finishes with the client's options. Writes set the entity's ObjectState and stage it through the
 * header service, then commit with SaveChangesAsync on the injected unit of work. When PUT or
 * PATCH hit a concurrency exception, FileNameHeaderExists decides between 404 and rethrowing.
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
    public class FileNameHeaderController : SelridexODataController
    {
        private readonly IFileNameHeaderService _service;
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;

        /// <summary>
        /// TrueSync API Controller
        /// </summary>
        /// <param name="unitOfWorkAsync">Optimistic Concurrency Control</param>
        /// <param name="service"></param>
        public FileNameHeaderController(IUnitOfWorkAsync unitOfWorkAsync, IFileNameHeaderService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
        }

        // GET odata/FileNameHeader
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery]
        public IQueryable<FileNameHeader> GetFileNameHeader()
        {
            // The unexecuted query lets $filter, $orderby and paging run in the store rather than
            // in memory.
            return _service.Queryable();
        }

        // GET odata/FileNameHeader(5)
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery]
        public SingleResult<FileNameHeader> GetFileNameHeader([FromODataUri] int key)
        {
            // An empty result becomes 404 through SingleResult. A match can still be shaped by
            // $select and $expand.
            return SingleResult.Create(_service.Queryable().Where(fileNameHeader => fileNameHeader.FileNameHeaderId == key));
        }

        // PUT odata/FileNameHeader(5)
        [WebApiAuthorize(new[] { "Sys Admin", "Admin" })]
        public async Task<IHttpActionResult> Put(int key, FileNameHeader fileNameHeader)
        {
            // Binding and validation errors return 400 before the key is compared.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The body's id must equal the URL key. For example, key 5 with FileNameHeaderId 7
            // returns 400.
            if (key != fileNameHeader.FileNameHeaderId)
            {
                return BadRequest();
            }

            // Marking the entity Modified makes the save write every mapped column from the
            // request body.
            fileNameHeader.ObjectState = ObjectState.Modified;
            _service.Update(fileNameHeader);

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A missing row after a conflict gives 404. A conflict on a still-existing row is
                // rethrown.
                if (!FileNameHeaderExists(key))
                {
                    return NotFound();
                }
                throw;
            }

            return Updated(fileNameHeader);
        }

        // POST odata/FileNameHeader
        [WebApiAuthorize(new[] { "Sys Admin", "Admin" })]
        public async Task<IHttpActionResult> Post(FileNameHeader fileNameHeader)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The Added state makes the save insert the row, and the 201 response is built after
            // it.
            fileNameHeader.ObjectState = ObjectState.Added;
             _service.Insert(fileNameHeader);
            await _unitOfWorkAsync.SaveChangesAsync();

            return Created(fileNameHeader);
        }

        // PATCH odata/FileNameHeader(5)
        [WebApiAuthorize(new[] { "Sys Admin", "Admin" })]
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] int key, Delta<FileNameHeader> patch)
        {
            // Checks the delta's entity instance against data annotations so failures show in
            // ModelState.
            Validate(patch.GetInstance());

            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            var fileNameHeader = await _service.FindAsync(key);
            if (fileNameHeader == null)
            {
                return NotFound();
            }

            // Only the properties sent in the request overwrite the values loaded by FindAsync.
            patch.Patch(fileNameHeader);

            // This explicit Modified state is what makes the save issue an update for the patched
            // entity.
            fileNameHeader.ObjectState = ObjectState.Modified;

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!FileNameHeaderExists(key))
                {
                    return NotFound();
                }
                throw;
            }

            return Updated(fileNameHeader);
        }

        // DELETE odata/FileNameHeader(5)
        [WebApiAuthorize(new[] { "Sys Admin", "Admin" })]
        public async Task<IHttpActionResult> Delete([FromODataUri] int key)
        {
            // Loading first means an unknown key returns 404 before any delete is staged.
            var fileNameHeader = await _service.FindAsync(key);
            if (fileNameHeader == null)
            {
                return NotFound();
            }

            fileNameHeader.ObjectState = ObjectState.Deleted;
            _service.Delete(fileNameHeader);

            await _unitOfWorkAsync.SaveChangesAsync();

            return StatusCode(HttpStatusCode.NoContent);
        }

        /// <summary>
        /// Narrows to the header with this key and projects its User navigation. An unknown key
        /// yields an empty result, which SingleResult turns into 404.
        /// </summary>
        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery]
        public SingleResult<User> GetUser([FromODataUri] int key)
        {
            return SingleResult.Create(_service.Queryable().Where(m => m.FileNameHeaderId == key).Select(m => m.User));
        }

        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery]
        public SingleResult<User> GetUser1([FromODataUri] int key)
        {
            // Same as GetUser, but projects the header's second user navigation, User1.
            return SingleResult.Create(_service.Queryable().Where(m => m.FileNameHeaderId == key).Select(m => m.User1));
        }

        [WebApiAuthorize(new[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery]
        public IQueryable<FileNameHeaderDetail> GetFileNameHeaderDetail([FromODataUri] int key)
        {
            // SelectMany flattens the header's detail collection. An unknown key yields an empty
            // list, not 404.
            return _service.Queryable().Where(m => m.FileNameHeaderId == key).SelectMany(m => m.FileNameHeaderDetail);
        }

        /// <summary>
        /// When disposing is true, the unit of work is disposed before the base controller releases
        /// its own resources.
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
        /// The lookup runs after a concurrency exception, so it reports whether the row still
        /// exists in the store.
        /// </summary>
        private bool FileNameHeaderExists(int key)
        {
            return _service.Query(e => e.FileNameHeaderId == key).Select().Any();
        }
    }
}
