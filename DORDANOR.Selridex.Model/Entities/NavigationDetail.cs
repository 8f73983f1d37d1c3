/*
 * Names one detail under a navigation item and holds the groups linked to it. Unlike
 * Navigation.MenuId, its NavigationId is non-nullable, so each detail belongs to exactly one item.
 */
using System.Collections.Generic;
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class NavigationDetail : Entity
    {
        public NavigationDetail()
        {
            this.Group = new HashSet<Group>();
        }
    
        public int NavigationDetailId { get; set; }
        public int NavigationId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public virtual Navigation Navigation { get; set; }
        public virtual ICollection<Group> Group { get; set; }
    }
}
