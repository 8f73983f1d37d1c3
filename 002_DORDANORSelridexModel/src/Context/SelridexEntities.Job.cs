using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace DORDANOR.Selridex.Model.Context
{
    public partial class SelridexEntities : IJob
    {
        public Task<int> ExecuteJob(int jobId, int? processBy)
        {
            throw new NotImplementedException("ExecuteJob");
        }

        public Task<int> DeleteJob(int jobId)
        {
            throw new NotImplementedException("DeleteJob");
        }

        public Task<int> CreateJob(int? jobId)
        {
            throw new NotImplementedException("CreateJob");
        }

        public void FeedingDataManual(int? segmenId, int? processBy, int? period)
        {
            throw new NotImplementedException("FeedingDataManual");
        }

        public void MultipleFeedingData(int? segmenId, int? processBy, int? period)
        {
            throw new NotImplementedException("MultipleFeedingData");
        }

        public Data<DataFeeding> GetListDataFeeding(int? companyId, int pageNumber, int pageSize)
        {
            throw new NotImplementedException("GetListDataFeeding");
        }

        public void GenerateDataReport(GenerateParam GenerateParam)
        {
            throw new NotImplementedException("GenerateDataReport");
        }

        public IEnumerable<JobQueue> GetListJobQueue()
        {
            throw new NotImplementedException("GetListJobQueue");
        }

        public void KillProccessJob(string segmenIds, string jobType)
        {
            throw new NotImplementedException("KillProccessJob");
        }
    }
}
