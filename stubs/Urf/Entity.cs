// Stand-in for URF's Repository.Pattern.Ef6.Entity (not served by any registry): the base of every
// entity, carrying its ObjectState outside the mapped columns.
using System.ComponentModel.DataAnnotations.Schema;
using Repository.Pattern.Infrastructure;

namespace Repository.Pattern.Ef6
{
    public abstract class Entity : IObjectState
    {
        [NotMapped]
        public ObjectState ObjectState { get; set; }
    }
}
