using DORDANOR.Selridex.Model.Entities;
using Service.Pattern;
using System.Collections.Generic;
using System;
using DORDANOR.Selridex.Model.StoredProcedures.Model;

namespace DORDANOR.Selridex.Service
{
    /// <summary>
    /// Class SegmenFeedingHistory Service Interface
    /// </summary>
    public interface ISegmenFeedingHistoryService : IService<SegmenFeedingHistory>
    {
        /// <summary>
        /// Gets the list system date.
        /// </summary>
        /// <returns>IEnumerable&lt;SystemDateModel&gt;.</returns>
        IEnumerable<SystemDateModel> GetListSystemDate();

        /// <summary>
        /// Gets the data period exist archive.
        /// </summary>
        /// <returns>System.Object.</returns>
        object GetDataPeriodExistArchive();
    }
}
