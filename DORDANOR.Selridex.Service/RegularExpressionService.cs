/*
 * Provides the generic Service operations for RegularExpression entities through the injected
 * repository, adding no behaviour of its own.
 */
using Repository.Pattern.Repositories;
using Service.Pattern;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository.Repositories;

namespace DORDANOR.Selridex.Service
{
    public class RegularExpressionService : Service<RegularExpression>, IRegularExpressionService
    {
        private readonly IRepositoryAsync<RegularExpression> _repository;
        public RegularExpressionService(IRepositoryAsync<RegularExpression> repository)
            : base(repository)
        {
            _repository = repository;
        }
    }
}
