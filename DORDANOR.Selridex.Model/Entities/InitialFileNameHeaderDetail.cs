/*
 * EF6 entity for one part of an InitialFileNameHeader: a required header key, an optional
 * OtherReference and an optional Order, shaped like FileNameHeaderDetail.
 */
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class InitialFileNameHeaderDetail : Entity
    {
        public int InitialFileNameHeaderDetailId { get; set; }
        public int InitialFileNameHeaderId { get; set; }
        public int? OtherReferenceId { get; set; }
        public int? Order { get; set; }

        public virtual InitialFileNameHeader InitialFileNameHeader { get; set; }
        public virtual OtherReference OtherReference { get; set; }
    }
}
