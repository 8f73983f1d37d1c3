/*
 * EF6 entity for one detail of an InitialConditional: a required parent key and an optional
 * operation reached as Operation1.
 */
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class InitialConditionalDetail : Entity
    {
        public int InitialConditionalDetailId { get; set; }
        public int InitialConditionalId { get; set; }
        public int? OperationId { get; set; }

        public virtual InitialConditional InitialConditional { get; set; }
        public virtual Operation1 Operation1 { get; set; }
    }
}
