/*
 * Exposes ReportablePeriod entities through the generic Service base; the class adds no operations
 * beyond its constructor.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository;
using Repository.Pattern.Repositories;
using Service.Pattern;

namespace DORDANOR.Selridex.Service
{
    public class ReportablePeriodService : Service<ReportablePeriod>, IReportablePeriodService
    {
        private readonly IRepositoryAsync<ReportablePeriod> _repository;

        /// <summary>
        /// The injected repository is handed to the base constructor and also kept in a local
        /// field.
        /// </summary>
        public ReportablePeriodService(IRepositoryAsync<ReportablePeriod> repository) : base(repository)
        {
            _repository = repository;
        }
    }
}
