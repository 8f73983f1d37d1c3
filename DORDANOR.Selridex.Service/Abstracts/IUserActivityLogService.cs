/*
 * Contract for UserActivityLog entities plus read-only log views: validation logs per company,
 * transaction logs, and process times filtered by segmen, period and type. ClearActivityLog
 * removes one numeric log type for a company.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using Service.Pattern;
using System.Collections.Generic;

namespace DORDANOR.Selridex.Service.Abstracts
{
    public interface IUserActivityLogService : IService<UserActivityLog>
    {
        void ClearActivityLog(int typeLog, int companyId);
        IEnumerable<ValidationLog> GetValidationActivityLog(int companyId);
        IEnumerable<TransactionLog> GetTransactionActivityLog();
        IEnumerable<ViewTransactionLog> GetViewTransactionLog();
        IEnumerable<ProcessTime> GetListProcessTime(int segmenId, int period, string type);
    }
}
