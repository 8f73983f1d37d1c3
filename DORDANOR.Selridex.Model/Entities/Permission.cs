/*
 * Names one permission and links it to a collection of Group entities, which the constructor
 * starts as an empty HashSet so groups can be added to a new permission directly.
 */
namespace DORDANOR.Selridex.Model.Entities
{
    using System.Collections.Generic;
    
    public class Permission : Repository.Pattern.Ef6.Entity
    {
        private int _permissionId;
        private string _name;
        private ICollection<Group> _group;

        public Permission()
        {
            this.Group = new HashSet<Group>();
        }

        public int PermissionId { get => _permissionId; set => _permissionId = value; }
        public string Name { get => _name; set => _name = value; }

        public virtual ICollection<Group> Group { get => _group; set => _group = value; }
    }
}
