/*
 * Carries per-job integer counters for feeding, Excel and text files, validation, generation,
 * upload and archiving, under an optional company. Every counter is a non-nullable int, so a new
 * instance starts at zero.
 */
using System;
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class JobNotification : Entity
    {
        public int JobId { get; set; }
        public int JobFeedingCount { get; set; }
        public int JobFileExcelCount { get; set; }
        public int JobFileTextCount { get; set; }
        public int JobFileExcelErrorCount { get; set; }
        public int JobValidationCount { get; set; }
        public int JobGenerateCount { get; set; }
        public int JobUploadExcelCount { get; set; }
        public int JobArchiveCount { get; set; }
        public Nullable<int> CompanyId { get; set; }
    }
}
