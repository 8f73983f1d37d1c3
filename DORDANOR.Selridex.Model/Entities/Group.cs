/*
 * EF6 entity for a company's user group with name, description, active flag and audit fields. The
 * users in it are the User2 collection, and it also carries Permission and NavigationDetail
 * collections.
 */
using System;
using System.Collections.Generic;
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class Group : Entity
    {
        public Group()
        {
            // All three collections start empty rather than null, so a new group can take users,
            // permissions and navigation entries before it is saved.
            this.User2 = new HashSet<User>();
            this.Permission = new HashSet<Permission>();
            this.NavigationDetail = new HashSet<NavigationDetail>();
        }

        public int GroupId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
        public int? CompanyId { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
        public int? LastModifiedBy { get; set; }
        public DateTime? LastModifiedDate { get; set; }

        public virtual Company Company { get; set; }
        public virtual User User { get; set; }
        public virtual User User1 { get; set; }
        public virtual ICollection<User> User2 { get; set; }
        public virtual ICollection<Permission> Permission { get; set; }
        public virtual ICollection<NavigationDetail> NavigationDetail { get; set; }
    }
}
