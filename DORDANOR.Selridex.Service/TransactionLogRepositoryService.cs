/*
 * Produces transaction-log view rows by joining each log entry with the user who created it. It
 * adds that user's display name and tidies the process type and column name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORDANOR.Selridex.Model.Entities;
using Repository.Pattern.Repositories;
using Service.Pattern;
using System.Linq.Expressions;
using DORDANOR.Selridex.Model.StoredProcedures.Model;

namespace DORDANOR.Selridex.Service
{
    public class TransactionLogRepositoryService : Service<TransactionLogRepository>, ITransactionLogRepositoryService
    {
        private readonly IRepositoryAsync<TransactionLogRepository> _repository;

        public TransactionLogRepositoryService(IRepositoryAsync<TransactionLogRepository> repository)
            : base(repository)
        {
            _repository = repository;
        }
        public IEnumerable<TransactionLogRepositoryCustom> GetTransactionLogRepository()
        {
            // Both tables are read fully into memory and joined there. Entries whose CreatedBy
            // matches no UserId are dropped by the inner join.
            var listUser = _repository.GetRepository<User>().Queryable().ToList();
            var listTransactionLogRepository = _repository.Queryable().ToList();
            var query = from a in listTransactionLogRepository
                        join b in listUser on a.CreatedBy equals b.UserId
                        select new TransactionLogRepositoryCustom
                        {
                            Id = a.Id,
                            SegmenId = a.SegmenId,
                            ProcessType = a.ProcessType.TrimEnd(),
                            TableName = a.TableName,
                            PK = a.PK,
                            ColumName = a.ColumName.Replace("[", "").Replace("]", ""),
                            OldValue = a.OldValue,
                            NewValue = a.NewValue,
                            CreatedDate = a.CreatedDate,
                            CreatedBy = a.CreatedBy,
                            ModifiedByName= b.DisplayName
                        };
            // The query is deferred, so the rows are rebuilt each time the caller enumerates the
            // result.
            return query;
        }
    }
}
