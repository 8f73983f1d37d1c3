/*
 * Data entity for a role: an integer key, a name, and collections of linked Navigation and User
 * records.
 */
using System.Collections.Generic;
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class Role : Entity
    {
        /// <summary>
        /// Both collections start as empty sets so items can be added before anything is loaded.
        /// </summary>
        public Role()
        {
            this.Navigation = new HashSet<Navigation>();
            this.User = new HashSet<User>();
        }
    
        public int RoleId { get; set; }
        public string Name { get; set; }
    
        public virtual ICollection<Navigation> Navigation { get; set; }
        public virtual ICollection<User> User { get; set; }
    }
}
