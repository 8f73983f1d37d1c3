/*
 * Provides the generic Service operations for Delimiter entities over the injected repository and
 * adds no logic of its own.
 */
using Repository.Pattern.Repositories;
using Service.Pattern;
using DORDANOR.Selridex.Model.Entities;

namespace DORDANOR.Selridex.Service
{
    public class DelimiterService : Service<Delimiter>, IDelimiterService
    {
        private readonly IRepositoryAsync<Delimiter> _repository;
        public DelimiterService(IRepositoryAsync<Delimiter> repository)
            : base(repository)
        {
            _repository = repository;
        }
    }
}
