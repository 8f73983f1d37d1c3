/*
 * Serves InitialFileNameHeader entities through the generic Service base, passing it the injected
 * asynchronous repository; all behaviour is inherited from that base, because this class neither
 * adds nor overrides any member.
 */
using Repository.Pattern.Repositories;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository.Repositories;
using Repository.Pattern.Ef6;
using Service.Pattern;

namespace DORDANOR.Selridex.Service
{
    public class InitialFileNameHeaderService : Service<InitialFileNameHeader>, IInitialFileNameHeaderService
    {
        private readonly IRepositoryAsync<InitialFileNameHeader> _repository;

        public InitialFileNameHeaderService(IRepositoryAsync<InitialFileNameHeader> repository)
            : base(repository)
        {
            _repository = repository;
        }
    }
}
