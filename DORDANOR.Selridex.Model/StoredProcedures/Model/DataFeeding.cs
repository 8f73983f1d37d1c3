/*
 * Describes one segment's run state: code and name, status and message, when and by whom it last
 * ran, a generate status, and nullable archived and summary flags.
 */
using System;

namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class DataFeeding
    {
        public int SegmenId { get; set; }
        public string SegmenCode { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
        public string Message { get; set; }
        public DateTime? LastRunDate { get; set; }
        public string LastRunBy { get; set; }
        public string GenerateStatus { get; set; }
        public bool? IsArchived { get; set; }
        public bool? IsSummary { get; set; }
    }
}
