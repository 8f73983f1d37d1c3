/*
 * Contract for TransactionLogRepository entities that adds one read returning
 * TransactionLogRepositoryCustom rows instead of the entity type.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using Service.Pattern;
using System.Collections.Generic;

namespace DORDANOR.Selridex.Service
{
    public interface ITransactionLogRepositoryService : IService<TransactionLogRepository>
    {
        IEnumerable<TransactionLogRepositoryCustom> GetTransactionLogRepository();
    }
}
