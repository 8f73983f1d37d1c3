/*
 * Provides the generic Service operations for Permission entities through the injected repository,
 * adding no behaviour of its own.
 */
using Repository.Pattern.Repositories;
using Service.Pattern;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository.Repositories;

namespace DORDANOR.Selridex.Service
{
    public class PermissionService : Service<Permission>, IPermissionService
    {
        private readonly IRepositoryAsync<Permission> _repository;
        public PermissionService(IRepositoryAsync<Permission> repository)
            : base(repository)
        {
            _repository = repository;
        }
    }
}
