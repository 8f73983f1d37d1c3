/*
 * Provides the generic Service operations for Regulator entities through the injected repository,
 * adding no behaviour of its own.
 */
using Repository.Pattern.Repositories;
using Service.Pattern;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository.Repositories;

namespace DORDANOR.Selridex.Service
{
    public class RegulatorService : Service<Regulator>, IRegulatorService
    {
        private readonly IRepositoryAsync<Regulator> _repository;
        public RegulatorService(IRepositoryAsync<Regulator> repository)
            : base(repository)
        {
            _repository = repository;
        }
    }
}
