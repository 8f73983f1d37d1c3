// Stand-in for URF's repositories and unit of work (Repository.Pattern.Repositories /
// .UnitOfWork / .Ef6), not served by any registry: generic repositories over one EF6 data
// context that stage changes through ObjectState, saved by the unit of work on the same context.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Repository.Pattern.DataContext;
using Repository.Pattern.Infrastructure;
using Repository.Pattern.Repositories;
using Repository.Pattern.UnitOfWork;

namespace Repository.Pattern.Repositories
{
    /// <summary>
    /// URF's fluent query also offers OrderBy and paging; here only Include and a Select that lists
    /// every match.
    /// </summary>
    public interface IQueryFluent<TEntity> where TEntity : class, IObjectState
    {
        IQueryFluent<TEntity> Include(Expression<Func<TEntity, object>> expression);
        IEnumerable<TEntity> Select();
    }

    public interface IRepository<TEntity> where TEntity : class, IObjectState
    {
        TEntity Find(params object[] keyValues);
        void Insert(TEntity entity);
        void Update(TEntity entity);
        void Delete(object id);
        void Delete(TEntity entity);
        IQueryFluent<TEntity> Query();
        IQueryFluent<TEntity> Query(Expression<Func<TEntity, bool>> filter);
        IQueryable<TEntity> Queryable();
        IRepository<T> GetRepository<T>() where T : class, IObjectState;
        IDataContextAsync GetContext();
    }

    public interface IRepositoryAsync<TEntity> : IRepository<TEntity> where TEntity : class, IObjectState
    {
        Task<TEntity> FindAsync(params object[] keyValues);
    }
}

namespace Repository.Pattern.UnitOfWork
{
    public interface IUnitOfWork : IDisposable
    {
        int SaveChanges();
    }

    public interface IUnitOfWorkAsync : IUnitOfWork
    {
        Task<int> SaveChangesAsync();
    }
}

namespace Repository.Pattern.Ef6
{
    /// <summary>
    /// URF's unit of work also hands out repositories and runs transactions; this one only saves
    /// and disposes.
    /// </summary>
    public class UnitOfWork : IUnitOfWorkAsync
    {
        private readonly IDataContextAsync _dataContext;

        public UnitOfWork(IDataContextAsync dataContext)
        {
            _dataContext = dataContext;
        }

        public int SaveChanges()
        {
            return _dataContext.SaveChanges();
        }

        public Task<int> SaveChangesAsync()
        {
            return _dataContext.SaveChangesAsync();
        }

        public void Dispose()
        {
            _dataContext.Dispose();
        }
    }

    public class Repository<TEntity> : IRepositoryAsync<TEntity> where TEntity : class, IObjectState
    {
        private readonly IDataContextAsync _context;
        private readonly IUnitOfWorkAsync _unitOfWork;
        private readonly DbSet<TEntity> _dbSet;

        public Repository(IDataContextAsync context, IUnitOfWorkAsync unitOfWork)
        {
            _context = context;
            _unitOfWork = unitOfWork;
            _dbSet = context.Set<TEntity>();
        }

        public TEntity Find(params object[] keyValues)
        {
            return _dbSet.Find(keyValues);
        }

        public Task<TEntity> FindAsync(params object[] keyValues)
        {
            return _dbSet.FindAsync(keyValues);
        }

        public void Insert(TEntity entity)
        {
            Stage(entity, ObjectState.Added);
        }

        public void Update(TEntity entity)
        {
            Stage(entity, ObjectState.Modified);
        }

        public void Delete(object id)
        {
            Delete(_dbSet.Find(id));
        }

        public void Delete(TEntity entity)
        {
            Stage(entity, ObjectState.Deleted);
        }

        private void Stage(TEntity entity, ObjectState state)
        {
            entity.ObjectState = state;
            if (_context.Entry(entity).State == EntityState.Detached)
                _dbSet.Attach(entity);
            _context.SyncObjectState(entity);
        }

        public IQueryFluent<TEntity> Query()
        {
            return new QueryFluent<TEntity>(_dbSet, null);
        }

        public IQueryFluent<TEntity> Query(Expression<Func<TEntity, bool>> filter)
        {
            return new QueryFluent<TEntity>(_dbSet, filter);
        }

        public IQueryable<TEntity> Queryable()
        {
            return _dbSet;
        }

        /// <summary>
        /// Makes a new repository on each call, where URF's unit of work hands back one kept per
        /// entity type.
        /// </summary>
        public IRepository<T> GetRepository<T>() where T : class, IObjectState
        {
            return new Repository<T>(_context, _unitOfWork);
        }

        public IDataContextAsync GetContext()
        {
            return _context;
        }
    }

    public class QueryFluent<TEntity> : IQueryFluent<TEntity> where TEntity : class, IObjectState
    {
        private IQueryable<TEntity> _query;

        public QueryFluent(IQueryable<TEntity> source, Expression<Func<TEntity, bool>> filter)
        {
            _query = filter == null ? source : source.Where(filter);
        }

        public IQueryFluent<TEntity> Include(Expression<Func<TEntity, object>> expression)
        {
            _query = _query.Include(expression);
            return this;
        }

        public IEnumerable<TEntity> Select()
        {
            return _query.ToList();
        }
    }
}
