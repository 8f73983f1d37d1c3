/*
 * EF6 entity for a company's field delimiter, with creation and modification audit fields. Segmen
 * rows and SegmenVersionHistory rows both point to it through its two collections.
 */
using System;
using System.Collections.Generic;
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class Delimiter : Entity
    {
        public Delimiter()
        {
            // Both collections start empty rather than null, so related rows can be added to a new
            // delimiter before it is saved.
            this.Segmen = new HashSet<Segmen>();
            this.SegmenVersionHistory = new HashSet<SegmenVersionHistory>();
        }

        public int DelimiterId { get; set; }
        /// <summary>
        /// The text that separates the fields (MasterSegmen.DelimiterCode).
        /// </summary>
        public string Code { get; set; }
        public int? CompanyId { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
        public int? ModifiedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }

        public virtual Company Company { get; set; }
        public virtual ICollection<Segmen> Segmen { get; set; }
        public virtual ICollection<SegmenVersionHistory> SegmenVersionHistory { get; set; }
        public virtual User User { get; set; }
        public virtual User User1 { get; set; }
    }
}
