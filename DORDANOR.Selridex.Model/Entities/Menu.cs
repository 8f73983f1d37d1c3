/*
 * Defines a top-level menu entry with title, description, icon, enable flag and sort order. It
 * owns the navigation items whose MenuId points at it, and that set starts empty.
 */
using System;
using System.Collections.Generic;
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class Menu : Entity
    {
        public Menu()
        {
            this.Navigation = new HashSet<Navigation>();
        }

        public int MenuId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string IconClass { get; set; }
        public Nullable<bool> IsEnable { get; set; }
        public Nullable<int> OrderNumber { get; set; }

        public virtual ICollection<Navigation> Navigation { get; set; }
    }
}
