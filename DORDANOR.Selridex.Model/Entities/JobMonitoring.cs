/*
 * Records one monitored run of a job step: the job and step by Guid, the step's sequence number,
 * its start time, and its outcome and message as text. Duration and LastRunBy are strings here,
 * unlike the int LastRunBy on Job.
 */
using System;
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class JobMonitoring : Entity
    {
        public int JobMonitoringId { get; set; }
        public System.Guid JobGuid { get; set; }
        public Nullable<System.Guid> StepGuid { get; set; }
        public string StepName { get; set; }
        public int JobStepSeq { get; set; }
        public Nullable<System.DateTime> Start { get; set; }
        public string Duration { get; set; }
        public string ResultStatus { get; set; }
        public string message { get; set; }
        public Nullable<System.DateTime> LastRunDate { get; set; }
        public string LastRunBy { get; set; }
    }
}
