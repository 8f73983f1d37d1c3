/*
 * Declares the reporting-period-file service contract over ReportingPeriodFile and
 * IReportingPeriodFile; GetListPeriod returns PeriodModel items, and
 * GetListDataReportingPeriodFiles takes a nullable int period, so a caller may pass null instead
 * of a value.
 */
using DORDANOR.Selridex.Model.Entities;
using Service.Pattern;
using System.Collections.Generic;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;

namespace DORDANOR.Selridex.Service
{
    /// <summary>
    /// Class ReportingPeriodFile Service Interface
    /// </summary>
    public interface IReportingPeriodFileService : IService<ReportingPeriodFile>, IReportingPeriodFile
    {
        IEnumerable<PeriodModel> GetListPeriod();

        IEnumerable<ReportingPeriodFile> GetListDataReportingPeriodFiles(int? period);
    }

}
