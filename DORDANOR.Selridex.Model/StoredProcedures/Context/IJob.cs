/*
 * Declares job operations. These create, run, delete and stop jobs, feed segment data manually or
 * for several segments, list data feedings and queued jobs, and generate data reports.
 */
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DORDANOR.Selridex.Model.StoredProcedures.Context
{
    public interface IJob
    {
        /// <summary>
        /// processBy is nullable here, unlike the plain int processBy used by most other members.
        /// </summary>
        Task<int> ExecuteJob(int jobId, int? processBy);
        Task<int> DeleteJob(int jobId);
        Task<int> CreateJob(int? jobId);
        void FeedingDataManual(int? segmenId, int? processBy, int? period);
        void MultipleFeedingData(int? segmenId, int? processBy, int? period);
        Data<DataFeeding> GetListDataFeeding(int? companyId, int pageNumber, int pageSize);
        void GenerateDataReport(GenerateParam generateParam);
        IEnumerable<JobQueue> GetListJobQueue();
        void KillProccessJob(string segmenIds, string jobType);
    }
}
