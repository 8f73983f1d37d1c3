/*
 * Serves DataPartialDetail rows over OData and also exposes each row's DataPartial and Segmen as
 * single related entities. Reads hand IDataPartialDetailService queryables to the OData layer,
 * which applies the query options and runs them. PUT, POST, PATCH and DELETE each stage one entity
 * with an ObjectState flag and then call SaveChanges on the shared IUnitOfWorkAsync. Failed saves
 * are sorted into 404, 409 or a rethrow by DataPartialDetailExists. Invalid input and missing rows
 * are logged as warnings through Logger before the error result is returned.
 */
using DORDANOR.Selridex.Model;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Service;
using Repository.Pattern.Infrastructure;
using Repository.Pattern.UnitOfWork;
using System;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Spatial;
using System.Linq;
using System.Net;
using System.Web.Http;
using Microsoft.AspNet.OData;

namespace DORDANOR.Selridex.API.Controllers
{
    public class DataPartialDetailController : SelridexODataController
    {
        /// <summary>
        /// Holds the changes staged through _service until SaveChanges is called; it is disposed
        /// together with the controller.
        /// </summary>
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;
        private readonly IDataPartialDetailService _service;

        public DataPartialDetailController(IUnitOfWorkAsync unitOfWorkAsync, IDataPartialDetailService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
        }

        // GET: odata/DataPartialDetail
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public IQueryable<DataPartialDetail> GetDataPartialDetail()
        {
            // EnableQuery applies $filter, $select, $top and similar options to this queryable, so
            // the query reaches the database only after those options are added.
            return _service.Queryable();
        }

        // GET: odata/DataPartialDetail(5)
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public SingleResult<DataPartialDetail> GetDataPartialDetail([FromODataUri] int key)
        {
            // An empty match lets the OData layer reply 404; otherwise the single row with
            // DataPartialDetailId equal to the URL key is returned.
            return SingleResult.Create(_service.Queryable().Where(dataPartialDetail => dataPartialDetail.DataPartialDetailId == key));
        }

        // PUT: odata/DataPartialDetail(5)
        [WebApiAuthorize("Sys Admin", "Admin")]
        public IHttpActionResult Put(int key, DataPartialDetail dataPartialDetail)
        {
            if (!ModelState.IsValid)
            {
                // Model binding or validation failed for the body, so the warning is logged and
                // ModelState is sent back to explain the 400.
                Logger.Warning(LoggerController.Controller(typeof(DataPartialDetail)), LoggerMessage.TypeMessage.Update, null, "DataPartialDetail", "PUT", "PutDataPartialDetail");
                return BadRequest(ModelState);
            }

            // A body whose DataPartialDetailId differs from the URL key, such as key 3 with id 4,
            // is rejected before anything is staged.
            if (key != dataPartialDetail.DataPartialDetailId)
            {
                Logger.Warning(LoggerController.Controller(typeof(DataPartialDetail)), LoggerMessage.TypeMessage.Update, null, "DataPartialDetail", "PUT", "PutDataPartialDetail");
                return BadRequest();
            }

            // The bound body is not loaded from the store, so the Modified flag makes the unit of
            // work update the existing row with this id.
            dataPartialDetail.ObjectState = ObjectState.Modified;
            _service.Update(dataPartialDetail);

            try
            {
                _unitOfWorkAsync.SaveChanges();
            }
            catch (DbUpdateConcurrencyException)
            {
                // On a concurrency conflict, a missing row maps to 404; if the row still exists,
                // the exception is rethrown for the caller to handle.
                if (!DataPartialDetailExists(key))
                {
                    return NotFound();
                }
                throw;
            }

            return Updated(dataPartialDetail);
        }

        // POST: odata/DataPartialDetail
        [WebApiAuthorize("Sys Admin", "Admin")]
        public IHttpActionResult Post(DataPartialDetail dataPartialDetail)
        {
            if (!ModelState.IsValid)
            {
                Logger.Warning(LoggerController.Controller(typeof(DataPartialDetail)), LoggerMessage.TypeMessage.Insert, null, "DataPartialDetail", "POST", "PostDataPartialDetail");
                return BadRequest(ModelState);
            }

            dataPartialDetail.ObjectState = ObjectState.Added;
            _service.Insert(dataPartialDetail);

            try
            {
                // The insert reaches the database only here; the staged Added entity is only in
                // memory before this call.
                _unitOfWorkAsync.SaveChanges();
            }
            catch (Exception)
            {
                // A failure of any type is caught, but it turns into 409 only when a row with the
                // posted id is already present; every other failure propagates.
                if (DataPartialDetailExists(dataPartialDetail.DataPartialDetailId))
                {
                    return Conflict();
                }
                throw;
            }

            return Created(dataPartialDetail);
        }

        // PATCH: odata/DataPartialDetail(5)
        [WebApiAuthorize("Sys Admin", "Admin")]
        [AcceptVerbs("PATCH", "MERGE")]
        public IHttpActionResult Patch([FromODataUri] int key, Delta<DataPartialDetail> patch)
        {
            // Validating the Delta's instance runs the model's validation rules against the
            // patched values before the stored row is read.
            Validate(patch.GetInstance());

            if (!ModelState.IsValid)
            {
                Logger.Warning(LoggerController.Controller(typeof(DataPartialDetail)), LoggerMessage.TypeMessage.Update, null, "DataPartialDetail", "PUT", "PutDataPartialDetail");
                return BadRequest(ModelState);
            }

            // Find looks the row up by primary key; a null result means no row has this key and
            // ends the request with 404.
            DataPartialDetail dataPartialDetail = _service.Find(key);
            if (dataPartialDetail == null)
            {
                Logger.Warning(LoggerController.Controller(typeof(DataPartialDetail)), LoggerMessage.TypeMessage.Update, null, "DataPartialDetail", "PUT", "PutDataPartialDetail");
                return NotFound();
            }

            // Only the properties the client supplied are copied onto the loaded row; the others
            // keep their stored values.
            patch.Patch(dataPartialDetail);
            dataPartialDetail.ObjectState = ObjectState.Modified;
            try
            {
                _unitOfWorkAsync.SaveChanges();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!DataPartialDetailExists(key))
                {
                    return NotFound();
                }
                throw;
            }

            return Updated(dataPartialDetail);
        }

        // DELETE: odata/DataPartialDetail(5)
        [WebApiAuthorize("Sys Admin", "Admin")]
        public IHttpActionResult Delete([FromODataUri] int key)
        {
            DataPartialDetail dataPartialDetail = _service.Find(key);
            if (dataPartialDetail == null)
            {
                Logger.Warning(LoggerController.Controller(typeof(DataPartialDetail)), LoggerMessage.TypeMessage.Delete, null, "DataPartialDetail", "DELETE", "DeleteDataPartialDetail");
                return NotFound();
            }

            // The row is flagged Deleted and passed to the service, and the removal is committed
            // by the SaveChanges call that follows.
            dataPartialDetail.ObjectState = ObjectState.Deleted;
            _service.Delete(dataPartialDetail);

            try
            {
                _unitOfWorkAsync.SaveChanges();
            }
            catch (Exception)
            {
                throw;
            }

            return StatusCode(HttpStatusCode.NoContent);
        }

        // GET: odata/DataPartialDetail(5)/DataPartial
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public SingleResult<DataPartial> GetDataPartial([FromODataUri] int key)
        {
            // Follows the DataPartial navigation of the matching row; an unknown key leaves the
            // result empty, so the client gets 404.
            return SingleResult.Create(_service.Queryable().Where(m => m.DataPartialDetailId == key).Select(m => m.DataPartial));
        }

        // GET: odata/DataPartialDetail(5)/Segmen
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public SingleResult<Segmen> GetSegmen([FromODataUri] int key)
        {
            // Works like GetDataPartial but follows the Segmen navigation instead.
            return SingleResult.Create(_service.Queryable().Where(m => m.DataPartialDetailId == key).Select(m => m.Segmen));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The unit of work is disposed only on an explicit dispose, not from a finalizer,
                // and the base controller is disposed after it.
                _unitOfWorkAsync.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool DataPartialDetailExists(int key)
        {
            // Used only after a failed SaveChanges, to check whether the key still exists in the
            // store.
            return _service.Query(e => e.DataPartialDetailId == key).Select().Any();
        }
    }
}
