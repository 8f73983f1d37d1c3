/*
 * Data entity recording one feeding entry per SegmenFeedingHistoryId: the period, row counts for
 * source and destination, and string status fields for generation, Excel and text files,
 * validation, upload and archiving. Unlike the other entities it has no constructor, no navigation
 * properties and no created-by columns. SegmenId is a plain nullable int, so a row may have no
 * linked Segmen.
 */
using System;
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class SegmenFeedingHistory : Entity
    {
            
        public int SegmenFeedingHistoryId { get; set; }
        public Nullable<int> SegmenId { get; set; }
        public string FeedingType { get; set; }
        public Nullable<int> Period { get; set; }
        public string FeedingStatus { get; set; }
        public string GenerateStatus { get; set; }
        /// <summary>
        /// Both row counts are nullable, so a missing count is null rather than zero; compare them
        /// only when both have values.
        /// </summary>
        public Nullable<int> TotalRowSource { get; set; }
        public Nullable<int> TotalRowDestination { get; set; }
        public string FileExcelStatus { get; set; }
        public string FileExcelErrorStatus { get; set; }
        public string FileExcelPartialStatus { get; set; }
        public string FileTextStatus { get; set; }
        public string FileTextPartialStatus { get; set; }
        public string ValidationStatus { get; set; }
        public string ValidationPartialStatus { get; set; }
        public string UploadExcelStatus { get; set; }
        public string RoolbackRepository { get; set; }
        public Nullable<int> VersionUsed { get; set; }
        public string TableUsed { get; set; }
        public string TableSource { get; set; }
        public string ArchiveStatus { get; set; }
        public string ArchivePartialStatus { get; set; }
        public Nullable<int> ArchiveBy { get; set; }
        public Nullable<System.DateTime> ArchiveDate { get; set; }
        public string ArchiveDB { get; set; }
        public string ArchiveTable { get; set; }
        public Nullable<System.DateTime> ModifiedDate { get; set; }
        public Nullable<int> ModifiedBy { get; set; }
    }
}
