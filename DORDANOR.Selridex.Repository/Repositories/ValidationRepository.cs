/*
 * Extension methods on the generic repository stage inserts, updates and deletes of Conditional
 * records and their ConditionalDetail rows. Each casts the repository's context to an Entity
 * Framework DbContext, sets both the EF entry state and the pattern's ObjectState, then calls
 * SyncObjectState. Nothing is written until the shared context is saved elsewhere, and every
 * method returns silently when there is no context.
 */
using System.Data.Entity;
using System.Linq;
using DORDANOR.Selridex.Model.Entities;
using Repository.Pattern.Infrastructure;
using Repository.Pattern.Repositories;

namespace DORDANOR.Selridex.Repository.Repositories
{
    public static class ValidationRepository
    {
        #region Conditional

        public static void InsertConditional(this IRepository<Conditional> repository, Conditional entity)
        {
            // The details are copied and the navigation cleared before attaching, so the child
            // graph does not come in with the parent. This happens before the context check, and a
            // null ConditionalDetail makes ToList throw.
            var tempDetail = entity.ConditionalDetail.ToList();
            entity.ConditionalDetail = null;
            var context = repository.GetContext();
            if (context == null) return;
            entity.IsActive = true;
            //Save Conditional
            var dbSetConditional = ((DbContext)context).Set<Conditional>();
            entity.ObjectState = ObjectState.Added;
            dbSetConditional.Attach(entity);
            context.SyncObjectState(entity);
            //Save Conditional Detail
            var dbSetConditionalDetail = ((DbContext)context).Set<ConditionalDetail>();
            tempDetail.ForEach(item =>
            {
                item.Operation1 = null;
                // Each detail takes the parent's ConditionalId as it stands when this runs.
                item.ConditionalId = entity.ConditionalId;
                item.ObjectState = ObjectState.Added;
                dbSetConditionalDetail.Attach(item);
                context.SyncObjectState(item);
            });
        }

        public static void UpdateConditional(this IRepository<Conditional> repository, Conditional entity)
        {
            var context = repository.GetContext();
            if (context == null) return;
            var dbSetConditional = ((DbContext)context).Set<Conditional>();
            var dbSetConditionalDetail = ((DbContext)context).Set<ConditionalDetail>();
            // Precondition: a stored Conditional with this id must exist, otherwise dbEntity is
            // null and the code below throws.
            var dbEntity = repository.Queryable().Include("ConditionalDetail").FirstOrDefault(o => o.ConditionalId == entity.ConditionalId);
            // Details are replaced wholesale only when the incoming entity carries some: every
            // stored detail is marked Deleted and every incoming one Added. An empty incoming list
            // leaves the stored details untouched.
            if (entity.ConditionalDetail.Any())
            {
                var tempDetail = entity.ConditionalDetail.ToList();
                entity.ConditionalDetail = null;
                //Delete detail
                dbEntity.ConditionalDetail.ToList().ForEach(o =>
                {
                    ((DbContext)context).Entry(o).State = EntityState.Deleted;
                    o.ObjectState = ObjectState.Deleted;
                    dbSetConditionalDetail.Attach(o);
                    context.SyncObjectState(o);
                });
                //New detail
                tempDetail.ForEach(item =>
                {
                    item.Operation1 = null;
                    item.ConditionalId = entity.ConditionalId;
                    ((DbContext)context).Entry(item).State = EntityState.Added;
                    item.ObjectState = ObjectState.Added;
                    if (((DbContext)context).Entry(item).State == EntityState.Detached)
                        dbSetConditionalDetail.Attach(item);
                    context.SyncObjectState(item);
                });
            }
            // This is set on the incoming entity so that SetValues below copies IsActive = true
            // onto the stored row.
            entity.IsActive = true;
            //update
            ((DbContext)context).Entry(dbEntity).State = EntityState.Modified;
            dbEntity.ObjectState = ObjectState.Modified;
            var entry = ((DbContext)context).Entry(dbEntity);
            // SetValues copies scalar properties only, so the detail collection is not touched
            // here.
            entry.CurrentValues.SetValues(entity);
        }

        public static void DeleteConditional(this IRepository<Conditional> repository, int conditionalId)
        {
            var context = repository.GetContext();
            if (context == null) return;

            var dbSetConditional = ((DbContext)context).Set<Conditional>();
            // Only the parent row is marked, and DeleteConditionalDetail handles its details. A
            // missing id makes Entry(null) throw.
            var entity = repository.Queryable().FirstOrDefault(o => o.ConditionalId == conditionalId);
            ((DbContext)context).Entry(entity).State = EntityState.Deleted;
            entity.ObjectState = ObjectState.Deleted;
            dbSetConditional.Attach(entity);
            context.SyncObjectState(entity);
        }

        public static void DeleteConditionalDetail(this IRepository<ConditionalDetail> repository, int conditionalId)
        {
            var context = repository.GetContext();
            if (context == null) return;
            var dbSetConditionalDetail = ((DbContext)context).Set<ConditionalDetail>();
            // Every detail whose ConditionalId matches is marked Deleted, and no match stages
            // nothing.
            var entities = repository.GetRepository<ConditionalDetail>().Queryable().Where(y => y.ConditionalId == conditionalId);
            foreach (var item in entities)
            {
                ((DbContext)context).Entry(item).State = EntityState.Deleted;
                item.ObjectState = ObjectState.Deleted;
                dbSetConditionalDetail.Attach(item);
                context.SyncObjectState(item);
            }
        }

        #endregion
    }
}
