/*
 * Serves the Conditional entity as an OData endpoint. Read actions return unexecuted queryables
 * from IConditionalService, and the OData layer filters, orders and pages them. Write actions
 * check ModelState, set the entity's ObjectState, hand the entity to the service and commit
 * through the injected IUnitOfWorkAsync with a synchronous SaveChanges. Reads admit the Sys Admin,
 * Admin and User roles, while writes admit only Sys Admin and Admin. After a failed save,
 * ConditionalExists queries the store again to choose between NotFound, Conflict and rethrowing.
 */
using DORDANOR.Selridex.Service;
using DORDANOR.Selridex.Service.Abstracts;
using Repository.Pattern.Infrastructure;
using Repository.Pattern.UnitOfWork;
using System;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net;
using System.Web.Http;
using Microsoft.AspNet.OData;
using DORDANOR.Selridex.Model;
using DORDANOR.Selridex.Model.Entities;

namespace DORDANOR.Selridex.API.Controllers
{
    public class ConditionalController : SelridexODataController
    {
        /// <summary>
        /// Commits the changes that the actions stage through _service; the controller disposes it
        /// in Dispose.
        /// </summary>
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;
        private readonly IConditionalService _service;

        public ConditionalController(IUnitOfWorkAsync unitOfWorkAsync, IConditionalService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
        }

        // GET: odata/Conditional
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public IQueryable<Model.Entities.Conditional> GetConditional()
        {
            // Returned without running, so EnableQuery can apply the request's $filter, $orderby,
            // $top and similar options before the database is queried.
            return _service.Queryable();
        }

        // GET: odata/Conditional(5)
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public SingleResult<Model.Entities.Conditional> GetConditional([FromODataUri] int key)
        {
            // SingleResult lets the OData layer answer 404 when no row has this key and otherwise
            // return the one match; the key is the integer in the URL, as in Conditional(5).
            return SingleResult.Create(_service.Queryable().Where(conditional => conditional.ConditionalId == key));
        }

        // PUT: odata/Conditional(5)
        [WebApiAuthorize("Sys Admin", "Admin")]
        public IHttpActionResult Put(int key, Model.Entities.Conditional conditional)
        {
            if (!ModelState.IsValid)
            {
                Logger.Warning(LoggerController.Controller(typeof(Model.Entities.Conditional)), LoggerMessage.TypeMessage.Update, null, "Conditional", "PUT", "PutConditional");
                return BadRequest(ModelState);
            }

            // The URL key and the body id must agree; for example, PUT Conditional(5) with
            // ConditionalId 7 in the body gets a 400 and nothing is saved.
            if (key != conditional.ConditionalId)
            {
                Logger.Warning(LoggerController.Controller(typeof(Model.Entities.Conditional)), LoggerMessage.TypeMessage.Update, null, "Conditional", "PUT", "PutConditional");
                return BadRequest();
            }

            // The body is a new object, not one loaded from the store, so it is flagged Modified
            // to make the save an update of the existing row rather than an insert.
            conditional.ObjectState = ObjectState.Modified;
            _service.Update(conditional);

            try
            {
                _unitOfWorkAsync.SaveChanges();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure on a row that no longer exists becomes 404; a concurrency
                // failure on a row that still exists is rethrown unchanged.
                if (!ConditionalExists(key))
                {
                    return NotFound();
                }
                throw;
            }

            return Updated(conditional);
        }

        // POST: odata/Conditional
        [WebApiAuthorize("Sys Admin", "Admin")]
        public IHttpActionResult Post(Model.Entities.Conditional conditional)
        {
            if (!ModelState.IsValid)
            {
                Logger.Warning(LoggerController.Controller(typeof(Model.Entities.Conditional)), LoggerMessage.TypeMessage.Insert, null, "Conditional", "POST", "PostConditional");
                return BadRequest(ModelState);
            }

            conditional.ObjectState = ObjectState.Added;
            _service.Insert(conditional);

            try
            {
                _unitOfWorkAsync.SaveChanges();
            }
            catch (Exception)
            {
                // Every kind of save failure is caught here, but it becomes 409 only when a row
                // with the posted ConditionalId already exists; otherwise the original exception
                // propagates.
                if (ConditionalExists(conditional.ConditionalId))
                {
                    return Conflict();
                }
                throw;
            }

            return Created(conditional);
        }

        // PATCH: odata/Conditional(5)
        [WebApiAuthorize("Sys Admin", "Admin")]
        [AcceptVerbs("PATCH", "MERGE")]
        public IHttpActionResult Patch([FromODataUri] int key, Delta<Model.Entities.Conditional> patch)
        {
            // The Delta holds only the properties the client sent; validating its instance fills
            // ModelState before any row is loaded.
            Validate(patch.GetInstance());

            if (!ModelState.IsValid)
            {
                Logger.Warning(LoggerController.Controller(typeof(Model.Entities.Conditional)), LoggerMessage.TypeMessage.Update, null, "Conditional", "PUT", "PutConditional");
                return BadRequest(ModelState);
            }

            var conditional = _service.Find(key);
            if (conditional == null)
            {
                Logger.Warning(LoggerController.Controller(typeof(Model.Entities.Conditional)), LoggerMessage.TypeMessage.Update, null, "Conditional", "PUT", "PutConditional");
                return NotFound();
            }

            // Copies only the properties present in the request onto the loaded entity; no Update
            // call follows, because the entity came from Find and only its state flag is set
            // before saving.
            patch.Patch(conditional);
            conditional.ObjectState = ObjectState.Modified;
            try
            {
                _unitOfWorkAsync.SaveChanges();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!ConditionalExists(key))
                {
                    return NotFound();
                }
                throw;
            }

            return Updated(conditional);
        }

        // DELETE: odata/Conditional(5)
        [WebApiAuthorize("Sys Admin", "Admin")]
        public IHttpActionResult Delete([FromODataUri] int key)
        {
            var conditional = _service.Find(key);
            if (conditional == null)
            {
                Logger.Warning(LoggerController.Controller(typeof(Model.Entities.Conditional)), LoggerMessage.TypeMessage.Delete, null, "Conditional", "DELETE", "DeleteConditional");
                return NotFound();
            }

            conditional.ObjectState = ObjectState.Deleted;
            _service.Delete(conditional);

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

        // GET: odata/Conditional(5)/ConditionalDetail
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public IQueryable<ConditionalDetail> GetConditionalDetail([FromODataUri] int key)
        {
            // An unknown key yields an empty collection rather than 404, because SelectMany over
            // no matching parent produces no rows.
            return _service.Queryable().Where(m => m.ConditionalId == key).SelectMany(m => m.ConditionalDetail);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The injected unit of work is disposed together with the controller, so it must
                // not be used after this controller is disposed.
                _unitOfWorkAsync.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool ConditionalExists(int key)
        {
            // Runs a new query against the store; the actions call it only after a save has
            // thrown, to pick the status code.
            return _service.Query(e => e.ConditionalId == key).Select().Any();
        }
    }
}
