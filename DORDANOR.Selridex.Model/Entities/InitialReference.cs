/*
 * EF6 entity holding only its key, InitialReferenceId.
 */
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class InitialReference : Entity
    {
        public int InitialReferenceId { get; set; }
    }
}
