/*
 * Serves DataSource records over OData with async writes. Unlike plain entity writes, PUT binds a
 * DataSourceCustomModel and passes it to IDataSourceService.UpdateDataSource. DELETE is left to
 * the service's DeleteDataSource, which receives the key and the inherited UserId. When a source's
 * Type is ORACLE, PUT and POST also call AddOracleServerLink with its DataSourceId. Saves go
 * through the injected IUnitOfWorkAsync with SaveChangesAsync, and DataSourceExists turns a
 * concurrency failure into 404 when the row is gone.
 */
using System;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.AspNet.OData;
using DORDANOR.Selridex.Model;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Service;
using Repository.Pattern.Infrastructure;
using Repository.Pattern.UnitOfWork;
using DORDANOR.Selridex.Model.StoredProcedures.Model;

namespace DORDANOR.Selridex.API.Controllers
{
    public class DataSourceController : SelridexODataController
    {
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;
        private readonly IDataSourceService _service;

        public DataSourceController(IUnitOfWorkAsync unitOfWorkAsync, IDataSourceService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
        }

        // GET: odata/DataSource
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public IQueryable<DataSource> GetDataSource()
        {
            // The OData layer applies the request's query options to this queryable before it is
            // run.
            return _service.Queryable();
        }

        // GET: odata/DataSource(5)
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public SingleResult<DataSource> GetDataSource([FromODataUri] int key)
        {
            // Yields 404 through SingleResult when no DataSource has the URL key.
            return SingleResult.Create(_service.Queryable().Where(dataSource => dataSource.DataSourceId == key));
        }

        // PUT: odata/DataSource(5)
        [WebApiAuthorize("Sys Admin", "Admin")]
        public async Task<IHttpActionResult> Put(int key, DataSourceCustomModel dataSource)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // A body whose DataSourceId differs from the URL key gets a 400 before any update is
            // staged.
            if (key != dataSource.DataSourceId)
            {
                return BadRequest();
            }

            dataSource.ObjectState = ObjectState.Modified;
            // The custom model, not the DataSource entity, is handed to the service, which
            // performs the update itself.
            _service.UpdateDataSource(dataSource);

            // string.Equals is ordinal and case-sensitive, so only the exact value ORACLE adds the
            // server link, and the link call comes before SaveChangesAsync.
            if (dataSource.Type.Equals("ORACLE")) _service.AddOracleServerLink(dataSource.DataSourceId);

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure for a key that is no longer stored becomes 404; in any
                // other case the exception is rethrown.
                if (!DataSourceExists(key))
                {
                    return NotFound();
                }
                throw;
            }

            return Updated(dataSource);
        }

        // POST: odata/DataSource
        [WebApiAuthorize("Sys Admin", "Admin")]
        public async Task<IHttpActionResult> Post(DataSource dataSource)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            dataSource.ObjectState = ObjectState.Added;
            _service.Insert(dataSource);
            // This save runs before the ORACLE check, so AddOracleServerLink receives the
            // DataSourceId that the entity holds after the insert has been committed.
            await _unitOfWorkAsync.SaveChangesAsync();

            if (dataSource.Type.Equals("ORACLE")) _service.AddOracleServerLink(dataSource.DataSourceId);

            _service.Insert(dataSource);

            return Created(dataSource);
        }

        // PATCH: odata/DataSource(5)
        [WebApiAuthorize("Sys Admin", "Admin")]
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] int key, Delta<DataSource> patch)
        {
            // ModelState is filled from the patched values carried by the Delta before the stored
            // row is fetched.
            Validate(patch.GetInstance());

            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            var dataSource = await _service.FindAsync(key);
            if (dataSource == null)
            {
                return NotFound();
            }

            // Only the properties sent by the client are written onto the row loaded by FindAsync;
            // the Modified flag and SaveChangesAsync then persist them.
            patch.Patch(dataSource);
            dataSource.ObjectState = ObjectState.Modified;
            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!DataSourceExists(key))
                {
                    return NotFound();
                }
                throw;
            }

            return Updated(dataSource);
        }

        // DELETE: odata/DataSource(5)
        [WebApiAuthorize("Sys Admin", "Admin")]
        public async Task<IHttpActionResult> Delete([FromODataUri] int key)
        {
            // The lookup only decides whether to reply 404; this action calls no SaveChanges of
            // its own.
            var dataSource = await _service.FindAsync(key);
            if (dataSource == null)
            {
                return NotFound();
            }

            await _service.DeleteDataSource(key, UserId);

            return StatusCode(HttpStatusCode.NoContent);
        }

        // GET: odata/DataSource(5)/Company
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public SingleResult<Company> GetCompany([FromODataUri] int key)
        {
            // Follows the Company navigation of the matching source; an unknown key gives an empty
            // result and therefore 404.
            return SingleResult.Create(_service.Queryable().Where(m => m.DataSourceId == key).Select(m => m.Company));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _unitOfWorkAsync.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool DataSourceExists(int key)
        {
            // Queries the store again after a concurrency failure to check whether the key is
            // still present.
            return _service.Query(e => e.DataSourceId == key).Select().Any();
        }
    }
}
