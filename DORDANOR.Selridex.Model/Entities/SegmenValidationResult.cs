/*
 * Entity for one validation run over a segment and period, holding its type, result text, start
 * and end times, failed and warning counts and who ran it. It owns a collection of detail rows and
 * references its segment and a user.
 */
using Repository.Pattern.Ef6;
using System;
using System.Collections.Generic;

namespace DORDANOR.Selridex.Model.Entities
{
    public partial class SegmenValidationResult : Entity
    {
        /// <summary>
        /// The collection starts as an empty HashSet, so a newly built result can take detail rows
        /// at once without a null check.
        /// </summary>
        public SegmenValidationResult()
        {
            this.SegmenValidationResultDetail = new HashSet<SegmenValidationResultDetail>();
        }
    
        public int SegmenValidationResultId { get; set; }
        public Nullable<int> SegmenId { get; set; }
        public Nullable<int> Period { get; set; }
        public string Type { get; set; }
        public string Result { get; set; }
        public Nullable<System.DateTime> Start { get; set; }
        public Nullable<System.DateTime> End { get; set; }
        public Nullable<int> TotalFailed { get; set; }
        public Nullable<int> TotalWarning { get; set; }
        public Nullable<int> ProcessBy { get; set; }
    
        public virtual ICollection<SegmenValidationResultDetail> SegmenValidationResultDetail { get; set; }
        public virtual Segmen Segmen { get; set; }
        public virtual User User { get; set; }
    }
}
