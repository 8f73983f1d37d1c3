/*
 * Exposes theme entity operations through the generic Service base, which receives the async
 * repository from the constructor; the class adds no members of its own.
 */
using DORDANOR.Selridex.Service.Abstracts;

namespace DORDANOR.Selridex.Service
{
    using global::Repository.Pattern.Repositories;
    using global::Service.Pattern;
    using Model.Entities;
    using DORDANOR.Selridex.Service.Abstracts;

    public class ThemeService : Service<Theme>, IThemeService
    {
        /// <summary>
        /// Holds the same repository instance that is handed to the base constructor.
        /// </summary>
        private readonly IRepositoryAsync<Theme> _repository;
        public ThemeService(IRepositoryAsync<Theme> repository) : base(repository)
        {
            _repository = repository;        
        }
        
    }
}
