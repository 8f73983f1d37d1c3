/*
 * Provides the generic Service operations for RegulatorReportingType entities through the injected
 * repository, adding no behaviour of its own.
 */
using Repository.Pattern.Repositories;
using Service.Pattern;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository.Repositories;

namespace DORDANOR.Selridex.Service
{
    public class RegulatorReportingTypeService : Service<RegulatorReportingType>, IRegulatorReportingTypeService
    {
        private readonly IRepositoryAsync<RegulatorReportingType> _repository;
        public RegulatorReportingTypeService(IRepositoryAsync<RegulatorReportingType> repository)
            : base(repository)
        {
            _repository = repository;
        }
    }
}
