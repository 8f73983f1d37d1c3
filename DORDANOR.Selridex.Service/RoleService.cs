/*
 * Exposes Role entities through the generic Service base with no extra operations.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository;
using Repository.Pattern.Repositories;
using Service.Pattern;

namespace DORDANOR.Selridex.Service
{
    public class RoleService : Service<Role>, IRoleService
    {
        private readonly IRepositoryAsync<Role> _repository;

        /// <summary>
        /// One repository instance is shared between the base class and this field.
        /// </summary>
        public RoleService(IRepositoryAsync<Role> repository) : base(repository)
        {
            _repository = repository;
        }
    }
}
