/*
 * Records one correction run keyed by a Guid: action, nullable start and end times, nullable
 * failed and warning totals, and who processed it.
 */
using System;

namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class ValidationCorrectionLog
    {
        public Guid CorrectionGuid { get; set; }
        public string Action { get; set; }
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
        public int? TotalFailed { get; set; }
        public int? TotalWarning { get; set; }
        public string ProcessBy { get; set; }
    }
}
