using DORDANOR.Selridex.Model.Entities;
using System.Collections.Generic;
using Service.Pattern;
using DORDANOR.Selridex.Model.StoredProcedures.Context;

namespace DORDANOR.Selridex.Service
{
    /// <summary>
    /// Class Navigation Service Interface
    /// </summary>
    public interface INavigationService : IService<Navigation>, INavigation
    {
        /// <summary>
        /// Get All Navigation
        /// </summary>
        /// <param name="userId">Navigation user id</param>
        /// <param name="companyId">The company identifier</param>
        /// <returns>Get List Navigation</returns>
        IEnumerable<Navigation> GetAllNavigation(int userId, int companyId);

        /// <summary>
        /// Get Navigation Permission
        /// </summary>
        /// <param name="roleId">Navigation role id</param>
        /// <param name="companyId">The company identifier</param>
        /// <returns>Get List Navigation</returns>
        IEnumerable<Navigation> GetNavigationPermission(int roleId, int companyId);

    }

  
}
