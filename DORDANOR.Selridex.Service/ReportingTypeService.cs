/*
 * Exposes ReportingType entities through the generic Service base, adding no operations of its
 * own.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository;
using Repository.Pattern.Repositories;
using Service.Pattern;

namespace DORDANOR.Selridex.Service
{
    public class ReportingTypeService : Service<ReportingType>, IReportingTypeService
    {
        private readonly IRepositoryAsync<ReportingType> _repository;

        /// <summary>
        /// The same repository instance goes to the base class and into the local field.
        /// </summary>
        public ReportingTypeService(IRepositoryAsync<ReportingType> repository) : base(repository)
        {
            _repository = repository;
        }
    }
}
