/*
 * Publishes Regulator records as an OData entity set and adds two navigation reads, one for a
 * regulator's reporting types and one for its companies. Reads return unexecuted queryables that
 * OData's EnableQuery refines. Put, Post, Patch and Delete stage changes through the injected
 * service, set the entity's ObjectState flag, and commit with the injected unit of work. Read
 * actions name three roles in the authorize attribute, and write actions name only Sys Admin and
 * Admin.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Service;
using Repository.Pattern.Infrastructure;
using Repository.Pattern.Repositories;
using Repository.Pattern.UnitOfWork;
using System;
using System.Linq;
using System.Web.Http;
using Microsoft.AspNet.OData;

namespace DORDANOR.Selridex.API.Controllers
{
    public class RegulatorController : SelridexODataController
    {
        /// <summary>
        /// Queries and stages changes; nothing is written until the unit of work saves.
        /// </summary>
        private readonly IRegulatorService _service;
        /// <summary>
        /// Commits staged changes and is disposed by this controller.
        /// </summary>
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;

        public RegulatorController(IUnitOfWorkAsync unitOfWorkAsync, IRegulatorService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
        }

        [WebApiAuthorize(new string[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public IQueryable<Regulator> GetRegulator()
        {
            // OData applies the request's query options to this queryable before it executes.
            return _service.Queryable();
        }

        [WebApiAuthorize(new string[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery]
        public SingleResult<Regulator> GetRegulator([FromODataUri] int key)
        {
            // Filters by RegulatorId; SingleResult turns an empty match into 404.
            return SingleResult.Create(_service.Queryable().Where(regulator => regulator.RegulatorId == key));
        }

        [WebApiAuthorize(new string[] { "Sys Admin", "Admin" })]
        public async System.Threading.Tasks.Task<IHttpActionResult> Put(int key, Regulator regulator)
        {
            // Invalid bodies are refused with their validation errors.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // A mismatch between URL key and body RegulatorId, such as 10 against 12, yields 400
            // with nothing saved.
            if (key != regulator.RegulatorId)
            {
                return BadRequest();
            }

            // The Modified flag is set before Update so the save treats the entity as an update.
            regulator.ObjectState = ObjectState.Modified;
            _service.Update(regulator);

            try
            {
                
                // A concurrency exception signals that the expected row was not updated as
                // planned.
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateConcurrencyException)
            {
                // A missing row becomes 404; if the row still exists the conflict is rethrown.
                if (!RegulatorExists(key))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return Updated(regulator);
        }

        [WebApiAuthorize(new string[] { "Sys Admin", "Admin" })]
        public async System.Threading.Tasks.Task<IHttpActionResult> Post(Regulator regulator)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // Marked Added with no key check, then staged for insert.
            regulator.ObjectState = ObjectState.Added;
            _service.Insert(regulator);
            // Not wrapped in a try block, so save errors reach the caller.
            await _unitOfWorkAsync.SaveChangesAsync();
			
			return Created(regulator);
        }

        [WebApiAuthorize(new string[] { "Sys Admin", "Admin" })]
        [AcceptVerbs("PATCH", "MERGE")]
        public async System.Threading.Tasks.Task<IHttpActionResult> Patch([FromODataUri] int key, Delta<Regulator> patch)
        {
            // Validates the values carried by the delta before the lookup.
            Validate(patch.GetInstance());

            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // A null lookup result means no regulator has this key.
            var regulator = await _service.FindAsync(key);
            if (regulator == null)
            {
                return NotFound();
            }

            // Properties absent from the request keep their stored values.
            patch.Patch(regulator);
            regulator.ObjectState = ObjectState.Modified;

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateConcurrencyException)
            {
                if (!RegulatorExists(key))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return Updated(regulator);
        }

        [WebApiAuthorize(new string[] { "Sys Admin", "Admin" })]
        public async System.Threading.Tasks.Task<IHttpActionResult> Delete([FromODataUri] int key)
        {
            // Loaded first so an unknown key returns 404.
            var regulator = await _service.FindAsync(key);
            if (regulator == null)
            {
                return NotFound();
            }

            regulator.ObjectState = ObjectState.Deleted;
            _service.Delete(regulator);
            await _unitOfWorkAsync.SaveChangesAsync();
            
            // 204 signals success with no body.
            return StatusCode(System.Net.HttpStatusCode.NoContent);
        }

        [WebApiAuthorize(new string[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public IQueryable<RegulatorReportingType> GetRegulatorReportingType([FromODataUri] int key)
        {
            // SelectMany flattens the matching regulator's RegulatorReportingType collection; an
            // unknown key gives an empty set, not 404, because no regulator row matches.
            return _service.Queryable().Where(m => m.RegulatorId == key).SelectMany(m => m.RegulatorReportingType);
        }

        [WebApiAuthorize(new string[] { "Sys Admin", "Admin", "User" })]
        [EnableQuery()]
        public IQueryable<Company> GetCompany([FromODataUri] int key)
        {
            // Returns the Company collection of the regulator with this key, flattened by
            // SelectMany; like the reporting-type read, an unknown key yields an empty result.
            return _service.Queryable().Where(m => m.RegulatorId == key).SelectMany(m => m.Company);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes the injected unit of work that this controller owns.
                _unitOfWorkAsync.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool RegulatorExists(int key)
        {
            // Used only after a concurrency exception, to decide between 404 and rethrowing.
            return _service.Query(e => e.RegulatorId == key).Select().Any();
        }
    }
}
