/*
 * Carries one segment's transaction log entry from a stored procedure: code, name, process, last
 * process time, duration, status and error message.
 */
using System;

namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class ViewTransactionLog
    {
        public int SegmenId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Process { get; set; }
        public Nullable<DateTime> LastTimeProcess { get; set; }
        public string Duration { get; set; }
        public string Status { get; set; }
        public string ErrorMessage { get; set; }
    }
}
