/*
 * Data entity for a Segmen record: scalar columns keyed by SegmenId, foreign-key ids alongside
 * virtual reference properties, and six child collections. The constructor fills every collection
 * with an empty HashSet, so children can be attached to a new instance before it is saved. Marking
 * the navigation properties virtual lets Entity Framework substitute lazy-loading proxies when
 * proxy creation is enabled.
 */
using System;
using System.Collections.Generic;
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class Segmen : Entity
    {
        public Segmen()
        {
            this.SegmenFileHistory = new HashSet<SegmenFileHistory>();
            this.SegmenValidationResult = new HashSet<SegmenValidationResult>();
            this.SegmenVersionHistory = new HashSet<SegmenVersionHistory>();
            this.DataPartialDetail = new HashSet<DataPartialDetail>();
            this.SegmenDetail = new HashSet<SegmenDetail>();
            this.JobStep = new HashSet<JobStep>();
        }
    
        public int SegmenId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int ReportablePeriodId { get; set; }
        public string TableName { get; set; }
        /// <summary>
        /// Nullable, unlike the required ReportablePeriodId and CompanyId, so a Segmen may exist
        /// with no JobId set.
        /// </summary>
        public Nullable<int> JobId { get; set; }
        public bool IsPublished { get; set; }
        /// <summary>
        /// Null is a third state distinct from false, so code testing IsActive, IsSummary or
        /// IsDebitur must handle null.
        /// </summary>
        public Nullable<bool> IsActive { get; set; }
        public Nullable<int> DelimiterId { get; set; }
        /// <summary>
        /// A required int here, while SegmenDetail.Version is nullable.
        /// </summary>
        public int Version { get; set; }
        public string DataOperation { get; set; }
        public Nullable<bool> IsSummary { get; set; }
        public Nullable<bool> IsDebitur { get; set; }
        public int CompanyId { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public int CreatedBy { get; set; }
        public Nullable<System.DateTime> ModifiedDate { get; set; }
        public Nullable<int> ModifiedBy { get; set; }
    
        public virtual ReportablePeriod ReportablePeriod { get; set; }
        public virtual Delimiter Delimiter { get; set; }
        public virtual Job Job { get; set; }
        public virtual ICollection<SegmenFileHistory> SegmenFileHistory { get; set; }
        public virtual ICollection<SegmenValidationResult> SegmenValidationResult { get; set; }
        public virtual ICollection<SegmenVersionHistory> SegmenVersionHistory { get; set; }
        public virtual Company Company { get; set; }
        public virtual ICollection<DataPartialDetail> DataPartialDetail { get; set; }
        public virtual ICollection<SegmenDetail> SegmenDetail { get; set; }
        public virtual ICollection<JobStep> JobStep { get; set; }
        /// <summary>
        /// Two independent User references, each with its own relationship.
        /// </summary>
        public virtual User User { get; set; }
        public virtual User User1 { get; set; }
    }
}
