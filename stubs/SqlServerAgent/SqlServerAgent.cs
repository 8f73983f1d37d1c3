// Stand-in for the SQL Server Agent and its msdb job procedures (sp_add_job with its schedule,
// sp_start_job, sp_delete_job), which MariaDB does not have. It runs inside the process that
// starts it: it keeps each job by its job Guid with its schedule (whether the job is due in a
// given minute), looks every few seconds for the minutes that passed and starts the jobs due in
// them, and starts a job at once on StartJob. Running a job means calling the job runner handed to
// Start with the job's Guid and the user who started it (null for the schedule); a job runs once
// at a time, as the Agent refuses to start a job that is running.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SqlServerAgent
{
    public static class Agent
    {
        private static readonly Dictionary<Guid, Func<DateTime, bool>> Jobs = new Dictionary<Guid, Func<DateTime, bool>>();
        private static readonly Dictionary<Guid, Task> Running = new Dictionary<Guid, Task>();
        private static Action<Guid, int?> _runJob;
        private static Timer _timer;
        private static DateTime _checked;

        /// <summary>
        /// Starts the agent: from now on it starts the jobs due in each minute that passes.
        /// </summary>
        public static void Start(Action<Guid, int?> runJob)
        {
            lock (Jobs)
            {
                _runJob = runJob;
                _checked = Minute(DateTime.Now);
                _timer = _timer ?? new Timer(_ => StartDueJobs(), null, 5000, 5000);
            }
        }

        /// <summary>
        /// Adds the job, or replaces the schedule of the job with this Guid.
        /// </summary>
        public static void AddJob(Guid jobGuid, Func<DateTime, bool> schedule)
        {
            lock (Jobs)
                Jobs[jobGuid] = schedule;
        }

        public static void DeleteJob(Guid jobGuid)
        {
            lock (Jobs)
                Jobs.Remove(jobGuid);
        }

        /// <summary>
        /// Starts the job now on a thread of its own; the task ends when the job has run.
        /// </summary>
        public static Task StartJob(Guid jobGuid, int? startedBy)
        {
            lock (Jobs)
            {
                if (!Jobs.ContainsKey(jobGuid))
                    throw new InvalidOperationException("The specified job " + jobGuid + " does not exist.");
                if (Running.TryGetValue(jobGuid, out var running) && !running.IsCompleted)
                    throw new InvalidOperationException("Request to run job " + jobGuid + " refused because the job is already running.");
                return Running[jobGuid] = Task.Run(() => _runJob(jobGuid, startedBy));
            }
        }

        private static void StartDueJobs()
        {
            var now = Minute(DateTime.Now);
            lock (Jobs)
            {
                var jobs = Jobs.ToList();
                for (var minute = _checked.AddMinutes(1); minute <= now; minute = minute.AddMinutes(1))
                    foreach (var job in jobs)
                        try
                        {
                            if (job.Value(minute))
                                StartJob(job.Key, null);
                        }
                        catch (Exception)
                        {
                            // Still running from its last start, or a schedule that fails: skipped.
                        }
                _checked = now;
            }
        }

        private static DateTime Minute(DateTime time)
        {
            return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0);
        }
    }
}
