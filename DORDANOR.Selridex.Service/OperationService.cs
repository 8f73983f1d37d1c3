/*
 * Serves Operation entities through the generic Service base; the class is internal, so only code
 * in this assembly can name it, and all its behaviour is inherited.
 */
using Repository.Pattern.Repositories;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository.Repositories;
using Repository.Pattern.Ef6;
using Service.Pattern;

namespace DORDANOR.Selridex.Service
{
    internal class OperationService : Service<Operation>, IOperationService
    {
        private readonly IRepositoryAsync<Operation> _repository;

        public OperationService(IRepositoryAsync<Operation> repository)
            : base(repository)
        {
            _repository = repository;
        }
    }
}
