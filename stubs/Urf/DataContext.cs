// Stand-in for URF's data context (Repository.Pattern.DataContext / .Ef6), not served by any
// registry: an EF6 DbContext whose SaveChanges first turns each tracked entity's ObjectState into
// its EF entity state, then marks everything Unchanged again once saved.
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Repository.Pattern.Infrastructure;

namespace Repository.Pattern.DataContext
{
    public interface IDataContext : IDisposable
    {
        int SaveChanges();
        void SyncObjectState<TEntity>(TEntity entity) where TEntity : class, IObjectState;
    }

    public interface IDataContextAsync : IDataContext
    {
        Task<int> SaveChangesAsync();
        DbSet<TEntity> Set<TEntity>() where TEntity : class;
        DbEntityEntry<TEntity> Entry<TEntity>(TEntity entity) where TEntity : class;
    }
}

namespace Repository.Pattern.Ef6
{
    using Repository.Pattern.DataContext;

    public class DataContext : DbContext, IDataContextAsync
    {
        /// <summary>
        /// Related entities are loaded only where a query asks for them (Include); there are no
        /// lazy-loading proxies, so an entity that is serialised carries only what was loaded.
        /// </summary>
        public DataContext(string nameOrConnectionString) : base(nameOrConnectionString)
        {
            Configuration.LazyLoadingEnabled = false;
            Configuration.ProxyCreationEnabled = false;
        }

        public static EntityState ToEntityState(ObjectState state)
        {
            switch (state)
            {
                case ObjectState.Added: return EntityState.Added;
                case ObjectState.Modified: return EntityState.Modified;
                case ObjectState.Deleted: return EntityState.Deleted;
                default: return EntityState.Unchanged;
            }
        }

        public void SyncObjectState<TEntity>(TEntity entity) where TEntity : class, IObjectState
        {
            Entry(entity).State = ToEntityState(entity.ObjectState);
        }

        public override int SaveChanges()
        {
            SyncStatesBeforeSave();
            var changes = base.SaveChanges();
            MarkSaved();
            return changes;
        }

        public override async Task<int> SaveChangesAsync(CancellationToken cancellationToken)
        {
            SyncStatesBeforeSave();
            var changes = await base.SaveChangesAsync(cancellationToken);
            MarkSaved();
            return changes;
        }

        private void SyncStatesBeforeSave()
        {
            foreach (var entry in ChangeTracker.Entries<IObjectState>().ToList())
                entry.State = ToEntityState(entry.Entity.ObjectState);
        }

        private void MarkSaved()
        {
            foreach (var entry in ChangeTracker.Entries<IObjectState>())
                entry.Entity.ObjectState = ObjectState.Unchanged;
        }
    }
}
