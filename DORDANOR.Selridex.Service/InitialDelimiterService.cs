/*
 * Serves InitialDelimiter entities through the generic Service base, which receives the injected
 * asynchronous repository; every operation comes from that base, since this class adds or
 * overrides nothing of its own.
 */
using Repository.Pattern.Repositories;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository.Repositories;
using Repository.Pattern.Ef6;
using Service.Pattern;

namespace DORDANOR.Selridex.Service
{
    public class InitialDelimiterService : Service<InitialDelimiter>, IInitialDelimiterService
    {
        private readonly IRepositoryAsync<InitialDelimiter> _repository;

        public InitialDelimiterService(IRepositoryAsync<InitialDelimiter> repository)
            : base(repository)
        {
            _repository = repository;
        }
    }
}
