using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using System.Collections.Generic;
using System.Linq;

namespace DORDANOR.Selridex.Model.Context
{
    public partial class SelridexEntities : INavigation
    {
        /// <summary>
        /// The menu: the Menu rows (Id MenuId, no ParentId) over their navigations (Id
        /// NavigationId, ParentId MenuId), by OrderNumber. typeId 0 (User) takes the navigations of
        /// no role or of a role other than Sys Admin (RoleId 1), 1 (SysAdmin) those of RoleId 1, 2
        /// (AllUser) every one. IsEnable is 1 for an enabled navigation of which an active group of
        /// the user holds a NavigationDetail, and for an enabled menu over such a navigation; else 0.
        /// </summary>
        public IEnumerable<Navigation> GetNavigationByUserAndType(int? userId, int? typeId)
        {
            var permitted = Group.Where(g => g.IsActive && g.User2.Any(u => u.UserId == userId))
                .SelectMany(g => g.NavigationDetail).Select(d => d.NavigationId).Distinct().ToList();
            var navigations = Navigation.Where(o => typeId == 2 || (typeId == 1 ? o.RoleId == 1 : o.RoleId != 1 || o.RoleId == null)).ToList()
                .Select(o => new Navigation
                {
                    Id = o.NavigationId, ParentId = o.MenuId, Title = o.Title, Description = o.Description, Template = o.Template,
                    IconClass = o.IconClass, Url = o.Url, RoleId = o.RoleId, OrderNumber = o.OrderNumber ?? 0,
                    IsEnable = o.IsEnable == true && permitted.Contains(o.NavigationId) ? 1 : 0
                }).ToList();
            var menus = Menu.ToList().Where(m => navigations.Any(n => n.ParentId == m.MenuId))
                .Select(m => new Navigation
                {
                    Id = m.MenuId, Title = m.Title, Description = m.Description, IconClass = m.IconClass, OrderNumber = m.OrderNumber ?? 0,
                    IsEnable = m.IsEnable == true && navigations.Any(n => n.ParentId == m.MenuId && n.IsEnable == 1) ? 1 : 0
                });
            return menus.Concat(navigations).OrderBy(o => o.OrderNumber).ToList();
        }
    }
}
