/*
 * Entity logging one processed version of a segment, with its table, delimiter, data operation,
 * version number, reportable period, who processed it and when. It has navigations to each
 * referenced row.
 */
using Repository.Pattern.Ef6;
using System;

namespace DORDANOR.Selridex.Model.Entities
{
    public partial class SegmenVersionHistory : Entity
    {
        public int SegmenVersionHistoryId { get; set; }
        /// <summary>
        /// SegmenId and ProcessBy are non-nullable ints, so every history row must name both a
        /// segment and a processor.
        /// </summary>
        public int SegmenId { get; set; }
        public Nullable<int> ReportablePeriodId { get; set; }
        public string TableName { get; set; }
        public Nullable<int> DelimiterId { get; set; }
        public string DataOperation { get; set; }
        public Nullable<int> Version { get; set; }
        public int ProcessBy { get; set; }
        public Nullable<System.DateTime> ProcessDate { get; set; }
    
        public virtual ReportablePeriod ReportablePeriod { get; set; }
        public virtual Delimiter Delimiter { get; set; }
        public virtual Segmen Segmen { get; set; }
        public virtual User User { get; set; }
    }
}
