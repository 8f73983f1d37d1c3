/*
 * Declares a service contract that pairs ISelridexRepository with the generic service over
 * TransactionLogRepository. SearchData returns a string for a SelridexRepository, submit and
 * delete each take a SelridexRepositoryCorrection plus a processBy id, and AddNewRepository
 * returns Data<DynamicDto> for one segmenId.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using Service.Pattern;

namespace DORDANOR.Selridex.Service
{
    /// <summary>
    /// Class SelridexRepository Service Interface
    /// </summary>
    public interface ISelridexRepositoryService : ISelridexRepository, IService<TransactionLogRepository>
    {
        string SearchData(SelridexRepository entity);
        void SubmitRepository(SelridexRepositoryCorrection entity, int processBy);
        void DeleteRepository(SelridexRepositoryCorrection entity, int processBy);

        Data<DynamicDto> AddNewRepository(int segmenId);

        void NotifyBackupRollBackRepository();
    }
}
