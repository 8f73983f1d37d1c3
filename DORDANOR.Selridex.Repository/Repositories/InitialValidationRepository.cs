/*
 * Stages inserts and updates of an InitialConditional together with its detail rows, without
 * saving. InsertValidation takes the detail list off the entity, attaches the entity as Added, and
 * then attaches each detail as Added with the parent's id. UpdateValidation loads the stored
 * conditional with its details and marks each stored detail Deleted. It then marks each incoming
 * detail Added, marks the parent Modified and copies the incoming scalar values onto it. Both
 * return without change when the context is null.
 */
using DORDANOR.Selridex.Model.Entities;
using Repository.Pattern.DataContext;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace DORDANOR.Selridex.Repository.Repositories
{
    public static class InitialValidationRepository
    {
        public static void InsertValidation(this global::Repository.Pattern.Repositories.IRepository<InitialConditional> repository, InitialConditional entity)
        {
            // The details are captured here because the navigation property is cleared below and
            // the loop still needs them.
            var details = entity.InitialConditionalDetail.ToList();
            var context = repository.GetContext();
            if (context == null) return;
            var dbSet = ((DbContext)context).Set<InitialConditional>();
            // Clearing the collection keeps Attach from taking the details along with the parent's
            // graph; the details are attached one by one below instead.
            entity.InitialConditionalDetail = null;
            entity.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Added;
            dbSet.Attach(entity);
            context.SyncObjectState<InitialConditional>(entity);

            var dbSetDetail = ((DbContext)context).Set<InitialConditionalDetail>();

            foreach (var detail in details)
            {
                // Each detail is linked to the parent's id as it stands after the parent was
                // attached.
                detail.InitialConditionalId = entity.InitialConditionalId;
                detail.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Added;
                dbSetDetail.Attach(detail);
                context.SyncObjectState<InitialConditionalDetail>(detail);
            }
        }

        public static void UpdateValidation(this global::Repository.Pattern.Repositories.IRepository<InitialConditional> repository, InitialConditional entity)
        {
            var context = repository.GetContext();
            if (context == null) return;

            var dbEntity = repository.Queryable()
                          .Include("InitialConditionalDetail")
                          .FirstOrDefault(o=>o.InitialConditionalId == entity.InitialConditionalId);
            // If no stored conditional has this id, nothing is staged.
            if(dbEntity == null) return;

            var dbSetDetail = ((DbContext)context).Set<InitialConditionalDetail>();

            // ToList takes a snapshot, so marking details Deleted does not disturb the loop over
            // the navigation collection.
            foreach (var dbDetail in dbEntity.InitialConditionalDetail.ToList())
            {
                ((DbContext)context).Entry(dbDetail).State = System.Data.Entity.EntityState.Deleted;
                dbDetail.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Deleted;
                dbSetDetail.Attach(dbDetail);
                context.SyncObjectState<InitialConditionalDetail>(dbDetail);
            }

            // Every incoming detail is added as a new row, so a detail that did not change is
            // still deleted and inserted again.
            foreach (var dbDetail in entity.InitialConditionalDetail.ToList())
            {
                dbDetail.InitialConditionalId = entity.InitialConditionalId;
                ((DbContext)context).Entry(dbDetail).State = System.Data.Entity.EntityState.Added;
                dbDetail.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Added;
                if (((DbContext)context).Entry(dbDetail).State == System.Data.Entity.EntityState.Detached)
                    dbSetDetail.Attach(dbDetail);
                context.SyncObjectState<InitialConditionalDetail>(dbDetail);
            }

            ((DbContext)context).Entry(dbEntity).State = System.Data.Entity.EntityState.Modified;
            dbEntity.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Modified;
            
            var dbEntry = ((DbContext)context).Entry(dbEntity);
            // SetValues copies only scalar properties onto the tracked stored entity; the detail
            // collection is handled by the two loops above.
            dbEntry.CurrentValues.SetValues(entity);
        }
    }
}
