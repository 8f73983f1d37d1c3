/*
 * A rule attached to one segment detail through the required SegmenDetailId. It may point to an
 * operation, carries active, warning and default flags, and owns a set of ConditionalDetail rows.
 */
using System.Collections.Generic;
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class Conditional : Entity
    {
        public Conditional()
        {
            this.ConditionalDetail = new HashSet<ConditionalDetail>();
        }

        public int ConditionalId { get; set; }
        public int SegmenDetailId { get; set; }
        /// <summary>
        /// EF's foreign-key convention matches this name with Operation1's key, OperationId, so the
        /// column links to Operation1 without explicit mapping.
        /// </summary>
        public int? OperationId { get; set; }
        public string Type { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// IsWarning and IsDefault are nullable, unlike IsActive.
        /// </summary>
        public bool? IsWarning { get; set; }
        public bool? IsDefault { get; set; }

        public virtual SegmenDetail SegmenDetail { get; set; }
        public virtual Operation1 Operation1 { get; set; }
        public virtual ICollection<ConditionalDetail> ConditionalDetail { get; set; }
    }
}
