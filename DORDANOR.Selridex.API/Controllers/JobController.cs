/*
 * Serves Job entities over OData and keeps a companion job, handled by IJobService.CreateJob and
 * DeleteJob, in step with each saved row. The two GetJob actions and the User, User1 and JobStep
 * navigation endpoints pass "Sys Admin", "Admin" and "User" to WebApiAuthorize, while write
 * actions pass only the first two. Inserts and updates stamp the base controller's UserId and the
 * local time, commit through the unit of work, and then call CreateJob with the row's JobId.
 * Deletes call DeleteJob before the row is removed. On update paths, a concurrency failure on a
 * vanished row becomes 404.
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
    public class JobController : SelridexODataController
    {
        private readonly IJobService _service;
        /// <summary>
        /// Commits every write the service stages and is disposed along with the controller.
        /// </summary>
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;

        public JobController(
            IUnitOfWorkAsync unitOfWorkAsync,
            IJobService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
        }

        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public IQueryable<Job> GetJob()
        {
            // Returns the query unexecuted, so EnableQuery can apply the request's OData options
            // before it runs.
            return _service.Queryable();
        }

        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public SingleResult<Job> GetJob([FromODataUri] int key)
        {
            return SingleResult.Create(_service.Queryable().Where(job => job.JobId == key));
        }

        [WebApiAuthorize("Sys Admin", "Admin")]
        public async Task<IHttpActionResult> Put(int key, Job job)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // URL key and body id must agree: key 8 with JobId 9 returns 400 and neither the save
            // nor CreateJob runs.
            if (key != job.JobId)
            {
                return BadRequest();
            }

            // Only the modifier fields are stamped here, using the base controller's UserId and
            // the server's local clock; CreatedBy and CreatedDate keep whatever the body sent.
            job.ModifiedBy = UserId;
            job.ModifiedDate = DateTime.Now;
            job.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Modified;
            _service.Update(job);

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
                // CreateJob runs only after the commit succeeds and sits inside the same try, so a
                // DbUpdateConcurrencyException from either call goes through the existence check
                // below.
                await _service.CreateJob(job.JobId);
            }
            catch (DbUpdateConcurrencyException)
            {
                // A row deleted since it was read gives 404; any other conflict is rethrown.
                if (!JobExists(key))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            };

            return Updated(job);
        }

        [WebApiAuthorize("Sys Admin", "Admin")]
        public async Task<IHttpActionResult> Post(Job job)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // On insert only the creator fields are stamped; ModifiedBy and ModifiedDate stay as
            // sent.
            job.CreatedBy = UserId;
            job.CreatedDate = DateTime.Now;
            job.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Added;
            _service.Insert(job);

            await _unitOfWorkAsync.SaveChangesAsync();
            // Runs after the save, so the JobId it receives is the one on the stored entity; if it
            // throws, the row is already committed and the client gets an error instead of 201.
            await _service.CreateJob(job.JobId);

            return Created(job);
        }

        [WebApiAuthorize("Sys Admin", "Admin")]
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] int key, Delta<Job> patch)
        {
            // The delta's instance is validated into ModelState before the lookup, so an invalid
            // body returns 400 even for an unknown key.
            Validate(patch.GetInstance());

            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            Job job = await _service.FindAsync(key);
            if (job == null)
            {
                return NotFound();
            }

            // As PUT does, PATCH stamps the modifier and time and recreates the database-side job
            // from the saved row.
            patch.Patch(job);
            job.ModifiedBy = UserId;
            job.ModifiedDate = DateTime.Now;
            job.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Modified;

            try
            {
                await _unitOfWorkAsync.SaveChangesAsync();
                await _service.CreateJob(job.JobId);
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!JobExists(key))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return Updated(job);
        }

        [WebApiAuthorize("Sys Admin", "Admin")]
        public async Task<IHttpActionResult> Delete([FromODataUri] int key)
        {
            Job job = await _service.FindAsync(key);
            if (job == null)
            {
                return NotFound(); 
            }

            // Deletion order matters: the row is flagged Deleted, DeleteJob runs, and only then is
            // the row staged and committed.
            job.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Deleted;

            // If DeleteJob throws, SaveChangesAsync is never reached and the Job row stays in the
            // table.
            await _service.DeleteJob(job.JobId);

            _service.Delete(job);

            await _unitOfWorkAsync.SaveChangesAsync();

            return StatusCode(System.Net.HttpStatusCode.NoContent);
        }

        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public SingleResult<User> GetUser([FromODataUri] int key)
        {
            // Finds the job with the given key and projects its User navigation property; an
            // unknown key yields an empty result.
            return SingleResult.Create(_service.Queryable().Where(m => m.JobId == key).Select(m => m.User));
        }

        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public SingleResult<User> GetUser1([FromODataUri] int key)
        {
            // Works like GetUser but projects the User1 navigation property instead.
            return SingleResult.Create(_service.Queryable().Where(m => m.JobId == key).Select(m => m.User1));
        }

        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        [EnableQuery]
        public IQueryable<JobStep> GetJobStep([FromODataUri] int key)
        {
            // SelectMany flattens the matching job's JobStep collection; an unknown key or a job
            // without steps gives an empty set, and EnableQuery still applies query options to the
            // steps.
            return _service.Queryable().Where(m => m.JobId == key).SelectMany(m => m.JobStep);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The injected unit of work is disposed only on an explicit dispose, not from a
                // finalizer.
                _unitOfWorkAsync.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool JobExists(int key)
        {
            // Called only after a concurrency failure, this fresh query by JobId decides between
            // NotFound and rethrowing.
            return _service.Query(e => e.JobId == key).Select().Any();
        }
    }
}
