/*
 * Exposes CompanyReportingType entities through the generic Service base, passing the injected
 * repository to it and adding no behaviour of its own.
 */
using Repository.Pattern.Repositories;
using Service.Pattern;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository.Repositories;

namespace DORDANOR.Selridex.Service
{
    public class CompanyReportingTypeService : Service<CompanyReportingType>, ICompanyReportingTypeService
    {
        private readonly IRepositoryAsync<CompanyReportingType> _repository;
        public CompanyReportingTypeService(IRepositoryAsync<CompanyReportingType> repository)
            : base(repository)
        {
            _repository = repository;
        }
    }
}
