using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using System;

namespace DORDANOR.Selridex.Model.Context
{
    public partial class SelridexEntities : ISelridexRepository
    {
        public Data<DynamicDto> GetListDataRepository(int segmenId, string parameterSearch, int pageNumber, int pageSize)
        {
            throw new NotImplementedException("GetListDataRepository");
        }

        public DynamicDto GetDataRepositorItem(int segmenId, int dataId)
        {
            throw new NotImplementedException("GetDataRepositorItem");
        }

        public void CorrectionDataRepository(int segmenId, long dataId, string columnNames, string columnValues, int processBy)
        {
            throw new NotImplementedException("CorrectionDataRepository");
        }

        public void RollBackRepositoryToPreviousPeriod(int segmenId, int processBy)
        {
            throw new NotImplementedException("RollBackRepositoryToPreviousPeriod");
        }
    }
}
