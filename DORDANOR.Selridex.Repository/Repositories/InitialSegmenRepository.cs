/*
 * Replaces the full detail list of an existing InitialSegmen and stages the changes in the context
 * without saving. SaveColumns loads the stored segment with its details and marks each stored
 * detail Deleted. It then marks each incoming detail Added, numbering them from 1, and through
 * InsertValidation marks that detail's conditionals and their details Added. Last, it marks the
 * parent Modified and copies the incoming scalar values onto it. InsertValidation reads the
 * thread-static context and sets, so it only works after SaveColumns has assigned them on the same
 * thread.
 */
using DORDANOR.Selridex.Model.Entities;
using Repository.Pattern.DataContext;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace DORDANOR.Selridex.Repository.Repositories
{
    /// <summary>
    /// The context and sets are kept in static fields of each thread, set again on each
    /// SaveColumns call.
    /// </summary>
    public static class InitialSegmenRepository
    {
        /// <summary>
        /// ThreadStatic gives each thread its own copy, so calls running on different threads do
        /// not overwrite each other's context or sets.
        /// </summary>
        [ThreadStatic] static IDataContextAsync _context;
        [ThreadStatic] static DbSet<InitialSegmenDetail> _dbSet;
        [ThreadStatic] static DbSet<InitialConditional> _dbSetConditional;
        [ThreadStatic] static DbSet<InitialConditionalDetail> _dbSetConditionalDetail;

        /// <summary>
        /// Marks each conditional as a new row tied to segmenDetailId, and each of its details as a
        /// new row tied to that conditional, using the sets SaveColumns assigned.
        /// </summary>
        static void InsertValidation(int segmenDetailId, IEnumerable<InitialConditional> conditionals)
        {
            // ADD VALIDATION

            foreach (var validation in conditionals)
            {
                validation.InitialSegmenDetailId = segmenDetailId;
                validation.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Added;
                if (((DbContext)_context).Entry(validation).State == System.Data.Entity.EntityState.Detached)
                    _dbSetConditional.Attach(validation);
                _dbSetConditional.Attach(validation);
                // SyncObjectState comes after ObjectState is set, so the context receives the
                // Added state that was just assigned.
                _context.SyncObjectState<InitialConditional>(validation);

                foreach (var detail in validation.InitialConditionalDetail)
                {
                    // The detail takes the conditional's id as it stands at this point in the
                    // loop.
                    detail.InitialConditionalId = validation.InitialConditionalId;
                    detail.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Added;
                    if (((DbContext)_context).Entry(validation).State == System.Data.Entity.EntityState.Detached)
                        _dbSetConditionalDetail.Attach(detail);
                    _dbSetConditionalDetail.Attach(detail);
                    _context.SyncObjectState<InitialConditionalDetail>(detail);
                }
            }
        }

        /// <summary>
        /// Extension method on the InitialSegmen repository; the caller still has to save the
        /// context afterwards.
        /// </summary>
        public static void SaveColumns(this global::Repository.Pattern.Repositories.IRepository<InitialSegmen> repository, InitialSegmen entity)
        {
            // Context and sets are reassigned on every call, so InsertValidation works against
            // this call's context and not one left over from an earlier call.
            _context = repository.GetContext();
            _dbSet = ((DbContext)_context).Set<InitialSegmenDetail>();
            _dbSetConditional = ((DbContext)_context).Set<InitialConditional>();
            _dbSetConditionalDetail = ((DbContext)_context).Set<InitialConditionalDetail>();
            if (_context == null) return;
            // Include loads the stored detail rows so they can be marked Deleted below.
            var dbEntity = repository.Queryable()
                .Include("InitialSegmenDetail")
                .FirstOrDefault(o => o.InitialSegmenId == entity.InitialSegmenId);
            var details = entity.InitialSegmenDetail.ToList();

            // If no stored segment has this id, nothing is staged.
            if (dbEntity == null) return;

            // REMOVE ALL
            foreach (var dbDetail in dbEntity.InitialSegmenDetail.ToList())
            {
                ((DbContext)_context).Entry(dbDetail).State = System.Data.Entity.EntityState.Deleted;
                // The loop walks a ToList copy, so state changes that alter the navigation
                // collection do not disturb the iteration.
                dbDetail.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Deleted;
                _dbSet.Attach(dbDetail);
                _context.SyncObjectState<InitialSegmenDetail>(dbDetail);
            }

            // INSERT ALL
            int sequence = 1;
            foreach (var dbDetail in details)
            {
                // Sequence follows list order: three incoming details get 1, 2 and 3, whatever
                // values they arrived with.
                dbDetail.Sequence = sequence;
                dbDetail.InitialSegmenId = entity.InitialSegmenId;
                ((DbContext)_context).Entry(dbDetail).State = System.Data.Entity.EntityState.Added;
                dbDetail.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Added;
                if (((DbContext)_context).Entry(dbDetail).State == System.Data.Entity.EntityState.Detached)
                    _dbSet.Attach(dbDetail);
                _context.SyncObjectState<InitialSegmenDetail>(dbDetail);
                sequence++;

                // Each detail's conditionals are staged right after that detail.
                InsertValidation(dbDetail.InitialSegmenDetailId, dbDetail.InitialConditional);
            }

            
            
            ((DbContext)_context).Entry(dbEntity).State = System.Data.Entity.EntityState.Modified;
            dbEntity.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Modified;

            var dbEntry = ((DbContext)_context).Entry(dbEntity);
            // SetValues copies scalar properties of the incoming entity onto the tracked stored
            // one; navigation collections are not copied this way.
            dbEntry.CurrentValues.SetValues(entity);
        }
    }
}
