/*
 * Returns navigation entries, each with its NavigationDetail rows, filtered by role for a company.
 * Both public methods go through one shared filter: a role id of 0 selects every entry not tied to
 * role 1, and any other id selects just that role's entries. Companies not on the extended version
 * get the output of GetNavigationLiteVersion instead of the full list.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Repository.Utilities;
using Repository.Pattern.Repositories;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Collections.Generic;
using System.Data.Entity;
using DORDANOR.Selridex.Model.Context;
using System.Linq.Expressions;

namespace DORDANOR.Selridex.Repository.Repositories
{
    public static class NavigationRepository
    {
        #region SERVICE
        public static IEnumerable<Navigation> GetAllNavigation(this IRepository<Navigation> repository, int userId, int companyId)
        {
            return ExtendedVersionFeature(repository, 0, companyId);
        }

        public static IEnumerable<Navigation> GetNavigationPermission(this IRepository<Navigation> repository, int roleId, int companyId)
        {
            return ExtendedVersionFeature(repository, roleId, companyId);
        }
        #endregion

        #region GLOBAL
        /// <summary>
        /// The whole navigation table with its details is loaded into memory before any filtering,
        /// and a new SelridexEntities context is created just to check the company's version.
        /// </summary>
        private static IEnumerable<Navigation> ExtendedVersionFeature(this IRepository<Navigation> repository, int roleId, int companyId)
        {
            bool isExtended = new SelridexEntities().IsExtendedVersion(companyId);
            IEnumerable<Navigation> allEntities = new List<Navigation>();
            var entities = repository.Queryable()
                .Include("NavigationDetail")
                .ToList();

            if (!isExtended)
                allEntities = entities.GetNavigationLiteVersion().ToList();
            else
                allEntities = entities;

            IEnumerable<Navigation> data = new List<Navigation>();
            // Zero acts as the all-roles value: entries with RoleId 1 are left out, while entries
            // with a null RoleId are kept.
            if (roleId == 0)
                data = allEntities
                    .Where(o => o.RoleId != 1 || o.RoleId == null)
                    .OrderBy(x => x.RoleId);
            else
                data = allEntities
                    .Where(o => o.RoleId == roleId)
                    .OrderBy(x => x.RoleId);

            // Entries with no NavigationDetail rows are dropped after ordering by RoleId; this
            // filter runs lazily when the result is enumerated.
            return data
                .Where(o => o.NavigationDetail.Count > 0);

        }
        #endregion
    }
}
