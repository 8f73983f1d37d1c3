// Stand-in for URF's Repository.Pattern.Infrastructure (not served by any registry): the object
// state each entity carries so that the data context knows what to do with it on save.
namespace Repository.Pattern.Infrastructure
{
    public enum ObjectState
    {
        Unchanged,
        Added,
        Modified,
        Deleted
    }

    public interface IObjectState
    {
        ObjectState ObjectState { get; set; }
    }
}
