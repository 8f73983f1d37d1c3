/*
 * Declares per-segment repository operations: a paged search, a single item lookup, a correction
 * of one row and a rollback to the previous period.
 */
using DORDANOR.Selridex.Model.StoredProcedures.Model;

namespace DORDANOR.Selridex.Model.StoredProcedures.Context
{
    public interface ISelridexRepository
    {
        Data<DynamicDto> GetListDataRepository(int segmenId, string parameterSearch, int pageNumber, int pageSize);
        DynamicDto GetDataRepositoryItem(int segmenId, int dataId);
        /// <summary>
        /// dataId is a long here but an int in GetDataRepositoryItem.
        /// </summary>
        void CorrectionDataRepository(int segmenId, long dataId, string columnNames, string columnValues, int processBy);
        void RollBackRepositoryToPreviousPeriod(int segmenId, int processBy);


      
    }
}
