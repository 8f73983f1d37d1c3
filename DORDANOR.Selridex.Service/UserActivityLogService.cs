/*
 * Reads and clears user, validation and transaction activity logs. The base generic service and
 * the first repository both work on UserActivityLog. Two further repositories serve the validation
 * and transaction logs. Clearing, the transaction-log view and the process-time lists all go
 * through the stored-procedure gateway, while the two plain log reads query the repositories
 * directly.
 */
using System.Collections.Generic;
using System.Linq;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Repository.Enum;
using DORDANOR.Selridex.Repository.Repositories;
using DORDANOR.Selridex.Repository.Utilities;
using DORDANOR.Selridex.Service.Abstracts;
using Repository.Pattern.Repositories;
using Service.Pattern;

namespace DORDANOR.Selridex.Service
{
    /// <summary>
    /// The constructor passes the user activity repository to the base service and also keeps its
    /// own reference to it.
    /// </summary>
    public class UserActivityLogService : Service<UserActivityLog>, IUserActivityLogService
    {
        private readonly IRepositoryAsync<UserActivityLog> _repository;
        private readonly IRepositoryAsync<ValidationLog> _repositoryValidationLog;
        private readonly IRepositoryAsync<TransactionLog> _repositoryTransactionLog;
        private readonly ICustomStoredProcedure _customStoredProcedures;

        public UserActivityLogService(IRepositoryAsync<UserActivityLog> repository,
            IRepositoryAsync<ValidationLog> repositoryValidationLog, IRepositoryAsync<TransactionLog> repositoryTransactionLog,
            ICustomStoredProcedure customStoredProcedures) : base(repository)
        {
            _repository = repository;
            _repositoryValidationLog = repositoryValidationLog;
            _repositoryTransactionLog = repositoryTransactionLog;
            _customStoredProcedures = customStoredProcedures;
        }

        /// <summary>
        /// Only typeLog values 1 (user activity), 2 (validation) and 3 (transaction) do anything.
        /// Any other value returns without clearing or raising an error. The company id is passed
        /// to the stored procedure as given.
        /// </summary>
        public void ClearActivityLog(int typeLog, int companyId)
        {            
             switch (typeLog)
             {
                 //UserActivity
                 case 1:  
                    _customStoredProcedures.ClearUserActivityLog(companyId);
                    break;

                 //Validation
                 case 2:
                        _customStoredProcedures.ClearValidationActivityLog(companyId);
                        break;

                //Transaction
                case 3:
                    _customStoredProcedures.ClearTransactionActivityLog(companyId);
                    break;
            }
        }

        public IEnumerable<ValidationLog> GetValidationActivityLog(int companyId)
        {
            // The query is limited to the given company.
            return _repositoryValidationLog.Query(o => o.CompanyId == companyId).Select();
        }

        public IEnumerable<TransactionLog> GetTransactionActivityLog()
        {
            // No filter is applied, so this returns transaction logs for every company.
            return _repositoryTransactionLog.Query().Select();
        }

        public IEnumerable<ViewTransactionLog> GetViewTransactionLog()
        {
            return _customStoredProcedures.GetViewTransactionLog();
        }

        public IEnumerable<ProcessTime> GetListProcessTime(int segmenId, int period, string type)
        {
            // The arguments go to the stored procedure unchanged, and the result is returned as it
            // comes back.
            return _customStoredProcedures.GetListProcessTime(segmenId, period, type);
        }
    }
}
