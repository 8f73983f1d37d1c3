/*
 * Soft-deletes a data source when the incoming model is flagged as deleted. Every segment detail
 * that points at the source is unbound and reset, and each segment owning such a detail is marked
 * unpublished. The stored data source row is then overwritten with the model's values, IsDeleted
 * included. CastModel provides the flat entity copy used for that overwrite. The context and sets
 * are kept in thread-static fields that each call overwrites, and all changes are only staged.
 */
using DORDANOR.Selridex.Model.Context;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using Repository.Pattern.DataContext;
using Repository.Pattern.Ef6;
using Repository.Pattern.Repositories;
using System;
using System.Data.Entity;
using System.Linq;

namespace DORDANOR.Selridex.Repository.Repositories
{
    public static class DataSourceRepository
    {
        /// <summary>
        /// These static fields are kept per thread and overwritten on each call.
        /// </summary>
        [ThreadStatic] private static IDataContextAsync _context;
        [ThreadStatic] private static DbSet<DataSource> _dbSetDataSource;
        [ThreadStatic] private static DbSet<SegmenDetail> _dbSet;
        [ThreadStatic] private static DbSet<Segmen> _dbSetSegmen;

        public static void DeleteDataSource(this IRepository<DataSource> repository, DataSourceCustomModel dataSource)
        {
            // Models that are not flagged IsDeleted are ignored, so a data source that is still
            // live is never altered here.
            if (!dataSource.IsDeleted)
                return;

            var entity = dataSource.CastModel();

            var existing = repository.Queryable().FirstOrDefault(o => o.DataSourceId == entity.DataSourceId);
            entity.SegmenDetail = null;

            _context = repository.GetContext();
            _dbSet = ((DbContext)_context).Set<SegmenDetail>();
            _dbSetSegmen = ((DbContext)_context).Set<Segmen>();

            if (_context == null)
                return;

            // The details are loaded into a list before any of them is changed, so the set being
            // reset stays fixed during the loop.
            var details = repository.GetRepository<SegmenDetail>().Queryable().Where(o => o.DataSourceId == entity.DataSourceId).ToList();

            foreach (var detail in details)
            {
                detail.DataSourceId = null;
                detail.SourceTableName = null;
                detail.SourceColumnName = null;
                detail.IsReplaceActive = false;
                detail.ModifiedDate = DateTime.Now;
                detail.ModifiedBy = entity.ModifiedBy;
                detail.Version = 0;

                ((DbContext)_context).Entry(detail).State = EntityState.Modified;
                // Marking the entry Modified makes EF write every scalar column of the detail,
                // including the source fields set to null above.
                detail.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Modified;

                var dbEntityEntry = ((DbContext)_context).Entry(detail);
                dbEntityEntry.CurrentValues.SetValues(detail);
            }

            // Grouping yields each distinct SegmenId once. For example, details in segments 5, 5
            // and 8 give 5 and 8, so each segment is unpublished a single time.
            var segmenIds = details.GroupBy(o => o.SegmenId).Select(x => x.First().SegmenId);
            foreach (var segmenId in segmenIds)
            {
                // Each segment is looked up separately, and an id with no matching row is skipped.
                var segmenEntity = repository.GetRepository<Segmen>().Queryable().FirstOrDefault(o => o.SegmenId == segmenId);
                if (segmenEntity != null)
                {
                    segmenEntity.IsPublished = false;
                    segmenEntity.ModifiedBy = entity.ModifiedBy;
                    segmenEntity.ModifiedDate = DateTime.Now;
                    repository.GetRepository<Segmen>().Update(segmenEntity);
                }
            }

            ((DbContext)_context).Entry(existing).State = EntityState.Modified;
            // The stored row loaded at the start receives every scalar of the cast model, so
            // IsDeleted, CreatedBy and CreatedDate all come from the incoming model.
            existing.ObjectState = global::Repository.Pattern.Infrastructure.ObjectState.Modified;

            var dbEntityEntryDataSource = ((DbContext)_context).Entry(existing);
            dbEntityEntryDataSource.CurrentValues.SetValues(entity);
        }

        public static DataSource CastModel(this DataSourceCustomModel entity)
        {
            // This is a field-by-field copy with no navigation properties. A property on
            // DataSource that is not listed here keeps its default, and that default is what
            // SetValues writes.
            return new DataSource
            {
                DataSourceId = entity.DataSourceId,
                DelimiterId = entity.DelimiterId,
                Type = entity.Type,
                Name = entity.Name,
                ServerName = entity.ServerName,
                DatabaseName = entity.DatabaseName,
                UserName = entity.UserName,
                Password = entity.Password,
                FirstRow = entity.FirstRow,
                IsDeleted = entity.IsDeleted,
                LinkServer = entity.LinkServer,
                Path = entity.Path,
                Port = entity.Port,
                ServiceName_SID = entity.ServiceName_SID,
                SchemaName = entity.SchemaName,
                IsConnected = entity.IsConnected,
                ModifiedBy = entity.ModifiedBy,
                ModifiedDate = entity.ModifiedDate,
                CreatedBy = entity.CreatedBy,
                CreatedDate = entity.CreatedDate,
                CompanyId = entity.CompanyId,
            };
        }
    }
}
