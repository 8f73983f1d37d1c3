/*
 * Extension methods that rewrite a stored header and its detail rows inside the repository's
 * Entity Framework context, for two parallel entity pairs: the header and the initial header. Each
 * method loads the stored header with its details by id and copies the incoming header's scalar
 * values onto it. It then marks every stored detail deleted and marks every incoming detail added,
 * giving each a fresh Order starting at 1. Nothing is written to the database here, and the
 * changes stay pending in the context until the caller saves it. If there is no context or the
 * header id is not found, the method returns without changing anything.
 */
#region using directives

using Repository.Pattern.Ef6;
using Repository.Pattern.Infrastructure;
using Repository.Pattern.Repositories;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using DORDANOR.Selridex.Model.Entities;

#endregion

namespace DORDANOR.Selridex.Repository.Repositories {
    public static class FileNameHeaderRepository {
        public static void SaveHeader(this IRepository<FileNameHeader> repository, FileNameHeader entity) {
            var dataContext = repository.GetContext();
            if (dataContext == null)
                return;

            // The details are included so the stored detail rows are loaded and can be marked
            // deleted below.
            var existing = repository.Queryable().Include("FileNameHeaderDetail").FirstOrDefault(o => o.FileNameHeaderId == entity.FileNameHeaderId);

            if (existing == null)
                return;

            // The cast throws if the repository's context is not a DbContext.
            var dbContext = (DbContext)dataContext;

            // The loaded header is marked as modified, so the values copied from the incoming
            // entity through its entry are saved.
            dbContext.Entry(existing).State = System.Data.Entity.EntityState.Modified;
            existing.ObjectState = ObjectState.Modified;
            var dbEntityEntry = dbContext.Entry(existing);
            dbEntityEntry.CurrentValues.SetValues(entity);

            var fileNameHeaderDetailDbSet = dbContext.Set<FileNameHeaderDetail>();
            // ToList takes a snapshot, so the loop is not disturbed when marking a detail deleted
            // changes the header's collection.
            foreach (var fileNameHeaderDetail in existing.FileNameHeaderDetail.ToList()) {
                dbContext.Entry(fileNameHeaderDetail).State = System.Data.Entity.EntityState.Deleted;
                fileNameHeaderDetail.ObjectState = ObjectState.Deleted;
                fileNameHeaderDetailDbSet.Attach(fileNameHeaderDetail);

                dataContext.SyncObjectState(fileNameHeaderDetail);
            }

            // Incoming details are renumbered in the order the collection yields them: three
            // details get Order 1, 2 and 3, whatever Order values they carried before.
            var order = 1;

            foreach (var fileNameHeaderDetail in entity.FileNameHeaderDetail.ToList()) {
                fileNameHeaderDetail.Order = order;
                dbContext.Entry(fileNameHeaderDetail).State = System.Data.Entity.EntityState.Added;
                fileNameHeaderDetail.ObjectState = ObjectState.Added;
                if (dbContext.Entry(fileNameHeaderDetail).State == System.Data.Entity.EntityState.Detached)
                    fileNameHeaderDetailDbSet.Attach(fileNameHeaderDetail);

                dataContext.SyncObjectState(fileNameHeaderDetail);
                order++;
            }
        }

        /// <summary>
        /// Same steps as SaveHeader, applied to the initial header and its detail type.
        /// </summary>
        public static void InitialSaveHeader(this IRepository<InitialFileNameHeader> repository, InitialFileNameHeader entity) {
            var dataContext = repository.GetContext();
            if (dataContext == null)
                return;

            var existing = repository.Queryable().Include("InitialFileNameHeaderDetail").FirstOrDefault(o => o.InitialFileNameHeaderId == entity.InitialFileNameHeaderId);

            if (existing == null)
                return;

            var dbContext = (DbContext)dataContext;

            dbContext.Entry(existing).State = System.Data.Entity.EntityState.Modified;
            existing.ObjectState = ObjectState.Modified;
            var dbEntityEntry = dbContext.Entry(existing);
            dbEntityEntry.CurrentValues.SetValues(entity);

            var fileNameHeaderDetailDbSet = dbContext.Set<InitialFileNameHeaderDetail>();
            foreach (var fileNameHeaderDetail in existing.InitialFileNameHeaderDetail.ToList()) {
                dbContext.Entry(fileNameHeaderDetail).State = System.Data.Entity.EntityState.Deleted;
                fileNameHeaderDetail.ObjectState = ObjectState.Deleted;
                fileNameHeaderDetailDbSet.Attach(fileNameHeaderDetail);

                dataContext.SyncObjectState(fileNameHeaderDetail);
            }

            var order = 1;

            foreach (var fileNameHeaderDetail in entity.InitialFileNameHeaderDetail.ToList()) {
                fileNameHeaderDetail.Order = order;
                dbContext.Entry(fileNameHeaderDetail).State = System.Data.Entity.EntityState.Added;
                fileNameHeaderDetail.ObjectState = ObjectState.Added;
                if (dbContext.Entry(fileNameHeaderDetail).State == System.Data.Entity.EntityState.Detached)
                    fileNameHeaderDetailDbSet.Attach(fileNameHeaderDetail);

                dataContext.SyncObjectState(fileNameHeaderDetail);
                order++;
            }
        }
    }
}
