/*
 * Registers job inserts and updates, together with their ordered steps, in the repository's Entity
 * Framework context, as extension methods on the job repository. Both methods only set tracking
 * states through Attach, Entry and SyncObjectState; nothing here calls SaveChanges, so the changes
 * stay pending in the context. Steps are always renumbered from 1 in list order. When GetContext
 * returns null, both methods leave the database alone: insert also clears the entity's steps, and
 * both stamp ModifiedDate.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository.Utilities;
using Repository.Pattern.Repositories;
using System.Linq.Expressions;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using DORDANOR.Selridex.Model.Context;

namespace DORDANOR.Selridex.Repository.Repositories
{
    public static class JobRepository
    {
        #region SERVICE
        /// <summary>
        /// Throws ArgumentException when another job already has the same name, compared
        /// case-insensitively, so "Backup" and "BACKUP" count as duplicates; otherwise the job and
        /// its steps are attached as Added.
        /// </summary>
        public static void InsertJob(this IRepository<Job> repository, Job entity)
        {
            // The steps are copied out and the navigation property is cleared before attaching, so
            // attaching the job does not pull the steps in with it; they are attached one by one
            // below with their sequence numbers.
            List<JobStep> jobStep = entity.JobStep.ToList();
            entity.JobStep = null;
            entity.ModifiedDate = DateTime.Now;

            var context = repository.GetContext();
            if (context != null)
            {
                var jobExist = repository.Queryable().FirstOrDefault(o => o.Name.ToLower().Equals(entity.Name.ToLower()));
                if (jobExist == null)
                {
                    var set = ((DbContext)context).Set<Job>();
                    entity.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Added;
                    set.Attach(entity);
                    context.SyncObjectState(entity);

                    var setDetail = ((DbContext)context).Set<JobStep>();

                    // Seq follows list order, so three incoming steps get 1, 2 and 3, and each
                    // step takes the job's current JobId.
                    int seq = 1;
                    foreach (var item in jobStep)
                    {
                        item.JobId = entity.JobId;
                        item.Seq = seq;
                        item.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Added;
                        setDetail.Attach(item);
                        context.SyncObjectState(item);
                        seq++;
                    }
                }
                else
                {
                    throw new ArgumentException("Job Name Already Exist");
                }
            }

        }

        /// <summary>
        /// Replaces the stored job's steps wholesale and copies the incoming job's values onto the
        /// stored row; if no job with that JobId exists, nothing is changed.
        /// </summary>
        public static void UpdateJob(this IRepository<Job> repository, Job entity)
        {
            var context = repository.GetContext();
            entity.ModifiedDate = DateTime.Now;
            if (context != null)
            {
                var dbContext = (DbContext)context;
                var jobDetailExist = repository
                    .Queryable()
                    .Include("JobStep")
                    .FirstOrDefault(o => o.JobId == entity.JobId);

                if (jobDetailExist != null)
                {
                    // Copying the creation fields into the incoming entity keeps SetValues below
                    // from overwriting them with whatever the caller sent.
                    entity.CreatedBy = jobDetailExist.CreatedBy;
                    entity.CreatedDate = jobDetailExist.CreatedDate;
                    var setDetail = dbContext.Set<JobStep>();

                    // Every stored step is marked Deleted, and the incoming list is then added in
                    // full, so no step is ever updated in place.
                    foreach (var detail in jobDetailExist.JobStep.ToList())
                    {
                        dbContext.Entry(detail).State = System.Data.Entity.EntityState.Deleted;
                        detail.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Deleted;
                        setDetail.Attach(detail);
                        context.SyncObjectState(detail);
                    }

                    int seq = 1;
                    foreach (var detail in entity.JobStep.ToList())
                    {
                        detail.Seq = seq;
                        detail.JobId = entity.JobId;
                        dbContext.Entry(detail).State = System.Data.Entity.EntityState.Added;
                        detail.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Added;
                        if (dbContext.Entry(detail).State == System.Data.Entity.EntityState.Detached)
                            setDetail.Attach(detail);
                        context.SyncObjectState(detail);
                        seq++;
                    }

                    // The tracked stored job is marked Modified and takes the incoming job's
                    // property values through SetValues, so its columns are written from the
                    // incoming entity.
                    dbContext.Entry(jobDetailExist).State = System.Data.Entity.EntityState.Modified;
                    jobDetailExist.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Modified;
                    var dbEntityEntry = dbContext.Entry(jobDetailExist);
                    dbEntityEntry.CurrentValues.SetValues(entity);
                }
            }
        }
        #endregion
    }
}
