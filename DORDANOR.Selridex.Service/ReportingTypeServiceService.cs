using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository;
using Repository.Pattern.Repositories;
using Service.Pattern;

namespace DORDANOR.Selridex.Service
{
    /// <summary>
    /// Uses only the generic service operations for reporting types; no extra rules are added here.
    /// </summary>
    public class ReportingTypeServiceService : Service<ReportingType>, IReportingTypeService
    {
        private readonly IRepositoryAsync<ReportingType> _repository;

        public ReportingTypeServiceService(IRepositoryAsync<ReportingType> repository) : base(repository)
        {
            _repository = repository;
        }
    }
}
