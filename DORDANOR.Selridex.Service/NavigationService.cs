/*
 * Supplies navigation entries in three ways. One query runs through a stored procedure and returns
 * its own result model. The other two use NavigationRepository helpers on the Navigation entity
 * repository, filtered within a company by user or by role.
 */
using Repository.Pattern.Repositories;
using Service.Pattern;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Repository.Repositories;
using System.Collections.Generic;

namespace DORDANOR.Selridex.Service
{
    public class NavigationService : Service<Navigation>, INavigationService, INavigation
    {
        private readonly IRepositoryAsync<Navigation> _repository;
        private readonly ICustomStoredProcedure _customStoredProcedures;

        public NavigationService(IRepositoryAsync<Navigation> repository, ICustomStoredProcedure customStoredProcedures)
            : base(repository)
        {
            _repository = repository;
            _customStoredProcedures = customStoredProcedures;
        }

        /// <summary>
        /// The fully qualified return type is the stored-procedure Navigation model, not the entity
        /// of the same name that the other two methods return.
        /// </summary>
        public IEnumerable<DORDANOR.Selridex.Model.StoredProcedures.Model.Navigation> GetNavigationByUserAndType(int? userId, int? typeId)
        {
            return _customStoredProcedures.GetNavigationByUserAndType(userId, typeId);

        }

        public IEnumerable<Navigation> GetAllNavigation(int userId, int companyId)
        {
            return NavigationRepository.GetAllNavigation(_repository, userId, companyId);

        }

        public IEnumerable<Navigation> GetNavigationPermission(int roleId, int companyId)
        {
            return NavigationRepository.GetNavigationPermission(_repository, roleId, companyId);
        }
    }
}
