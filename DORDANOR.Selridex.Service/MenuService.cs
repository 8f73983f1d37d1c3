/*
 * Provides the generic Service operations for Menu entities over the injected repository and adds
 * nothing of its own.
 */
using Repository.Pattern.Repositories;
using Service.Pattern;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository.Repositories;

namespace DORDANOR.Selridex.Service
{
    public class MenuService : Service<Menu>, IMenuService
    {
        private readonly IRepositoryAsync<Menu> _repository;
        public MenuService(IRepositoryAsync<Menu> repository) : base(repository)
        {
            _repository = repository;
        }
    }
}
