/*
 * EF6 entity for one part of a FileNameHeader: a required header key, an optional OtherReference
 * and an optional Order position.
 */
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class FileNameHeaderDetail : Entity
    {
        public int FileNameHeaderDetailId { get; set; }
        public int FileNameHeaderId { get; set; }
        public int? OtherReferenceId { get; set; }
        public int? Order { get; set; }

        public virtual FileNameHeader FileNameHeader { get; set; }
        public virtual OtherReference OtherReference { get; set; }
    }
}
