/*
 * Defines one navigation item under a menu and a role, with title, template, icon, URL, enable
 * flag and sort order, plus its detail rows and reporting types. It sits between Menu above and
 * NavigationDetail below, which links back through a required NavigationId.
 */
using System;
using System.Collections.Generic;
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class Navigation : Entity
    {
        public Navigation()
        {
            this.NavigationDetail = new HashSet<NavigationDetail>();
            this.ReportingType = new HashSet<ReportingType>();
        }
    
        public int NavigationId { get; set; }
        /// <summary>
        /// Both keys are nullable, so an item may have no menu or no role.
        /// </summary>
        public Nullable<int> MenuId { get; set; }
        public Nullable<int> RoleId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Template { get; set; }
        public string IconClass { get; set; }
        public Nullable<bool> IsEnable { get; set; }
        public string Url { get; set; }
        public Nullable<int> OrderNumber { get; set; }

        public virtual Menu Menu { get; set; }
        public virtual Role Role { get; set; }
        public virtual ICollection<NavigationDetail> NavigationDetail { get; set; }
        public virtual ICollection<ReportingType> ReportingType { get; set; }
    }
}
