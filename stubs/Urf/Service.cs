// Stand-in for URF's Service.Pattern (not served by any registry): a service base that hands
// each call to its repository.
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Repository.Pattern.Infrastructure;
using Repository.Pattern.Repositories;

namespace Service.Pattern
{
    /// <summary>
    /// Declares fewer members than URF's IService, which also has InsertRange, InsertOrUpdateGraph,
    /// InsertGraphRange, DeleteAsync and Query overloads taking a query object or nothing; code
    /// calling those will not compile against this stub.
    /// </summary>
    public interface IService<TEntity> where TEntity : class, IObjectState
    {
        TEntity Find(params object[] keyValues);
        Task<TEntity> FindAsync(params object[] keyValues);
        void Insert(TEntity entity);
        void Update(TEntity entity);
        void Delete(object id);
        void Delete(TEntity entity);
        IQueryFluent<TEntity> Query(Expression<Func<TEntity, bool>> filter);
        IQueryable<TEntity> Queryable();
    }

    public abstract class Service<TEntity> : IService<TEntity> where TEntity : class, IObjectState
    {
        private readonly IRepositoryAsync<TEntity> _repository;

        protected Service(IRepositoryAsync<TEntity> repository)
        {
            _repository = repository;
        }

        public virtual TEntity Find(params object[] keyValues) { return _repository.Find(keyValues); }
        public virtual Task<TEntity> FindAsync(params object[] keyValues) { return _repository.FindAsync(keyValues); }
        public virtual void Insert(TEntity entity) { _repository.Insert(entity); }
        public virtual void Update(TEntity entity) { _repository.Update(entity); }
        public virtual void Delete(object id) { _repository.Delete(id); }
        public virtual void Delete(TEntity entity) { _repository.Delete(entity); }
        public IQueryFluent<TEntity> Query(Expression<Func<TEntity, bool>> filter) { return _repository.Query(filter); }
        public virtual IQueryable<TEntity> Queryable() { return _repository.Queryable(); }
    }
}
