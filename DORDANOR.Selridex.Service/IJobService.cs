/*
 * Declares the job service contract over Job, IPermission and IJob; MultipleFeedingDataManual
 * takes segmenIds as one string with optional processBy and period, and ProcessGenerateData takes
 * a batch of GenerateParam.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Service.Abstracts;
using Service.Pattern;
using System.Collections.Generic;

namespace DORDANOR.Selridex.Service
{
    public interface IJobService : IService<Job>, IPermission, IJob
    {
        void MultipleFeedingDataManual(string segmenIds, int? processBy, int? period);
        void ProcessGenerateData(IEnumerable<GenerateParam> generateParams, int processBy);

    }
}
