/*
 * Holds one scheduled job as a persisted entity: its identity, name, type and period, a spread of
 * recurring and one-time schedule fields, audit columns, and links to its segments, its steps and
 * two users. Each JobStep points back to its job through JobId and Job, and Segmen items are
 * reachable both from the job and from each step. Nearly every scalar can be null, so readers must
 * handle missing values, while the two collections start empty rather than null.
 */
using System;
using System.Collections.Generic;
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class Job : Entity
    {
        /// <summary>
        /// Starts both collections as empty sets, so code can add segments or steps right after
        /// construction without a null check; the public setters still let them be replaced later.
        /// </summary>
        public Job()
        {
            this.Segmen = new HashSet<Segmen>();
            this.JobStep = new HashSet<JobStep>();
        }

        public int JobId { get; set; }
        /// <summary>
        /// Nullable here, while JobMonitoring.JobGuid is a required Guid, so a job whose JobGuid is
        /// null can never equal the JobGuid of any monitoring row.
        /// </summary>
        public Nullable<System.Guid> JobGuid { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public string Period { get; set; }
        public Nullable<bool> Status { get; set; }
        public Nullable<bool> IsNotification { get; set; }
        public Nullable<int> RecurringRecursEvery { get; set; }
        public string RecurringWeeklyDay { get; set; }
        public Nullable<int> RecurringMonthlyDay { get; set; }
        public string RecurringMonthlyTheWeek { get; set; }
        public string RecurringMonthlyTheDay { get; set; }
        public Nullable<int> RecurringMonthlyOfEvery { get; set; }
        public Nullable<System.TimeSpan> RecurringDailyFrequencyOccursOnceAt { get; set; }
        public Nullable<int> RecurringDailyFrequencyOccursEvery { get; set; }
        public Nullable<System.TimeSpan> RecurringDailyFrequencyOccursEveryStartingAt { get; set; }
        public Nullable<System.TimeSpan> RecurringDailyFrequencyOccursEveryEndingAt { get; set; }
        public Nullable<System.DateTime> RecurringDurationStartDate { get; set; }
        public Nullable<System.DateTime> RecurringDurationEndDate { get; set; }
        public Nullable<bool> RecurringIsDurationNoEndDate { get; set; }
        public Nullable<System.DateTime> OneTimeOccurenceDate { get; set; }
        public Nullable<System.TimeSpan> OneTimeOccurenceTime { get; set; }
        public Nullable<int> CompanyId { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> ModifiedBy { get; set; }
        public Nullable<System.DateTime> ModifiedDate { get; set; }
        public Nullable<int> LastRunBy { get; set; }
        public Nullable<int> PeriodData { get; set; }
    
        public virtual ICollection<Segmen> Segmen { get; set; }
        public virtual ICollection<JobStep> JobStep { get; set; }
        public virtual User User { get; set; }
        public virtual User User1 { get; set; }
    }
}
