/*
 * A child row of a Conditional that may name one more operation. Its required ConditionalId links
 * it to its parent Conditional.
 */
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class ConditionalDetail : Entity
    {
        public int ConditionalDetailId { get; set; }
        public int ConditionalId { get; set; }
        public int? OperationId { get; set; }

        public virtual Conditional Conditional { get; set; }
        public virtual Operation1 Operation1 { get; set; }
    }
}
