/*
 * Handles jobs by forwarding nearly every call. Job inserts and updates go to repository extension
 * methods, while execute, create, delete, feeding, report generation, queue listing, kill and
 * permission calls go to the ICustomStoredProcedure object. Its only logic is in two batch
 * methods: one splits a comma-separated id string and feeds each segment in turn, and the other
 * stamps the processing user on each enabled report parameter before generating it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repository.Pattern.Repositories;
using System.Threading.Tasks;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Repository.Repositories;
using Repository.Pattern.Ef6;
using DORDANOR.Selridex.Service.Abstracts;
using Service.Pattern;

namespace DORDANOR.Selridex.Service
{
    public class JobService : Service<Job>, IJobService, IPermission, IJob
    {
        private readonly IRepositoryAsync<Job> _repository;
        private readonly IRepositoryAsync<JobNotification> _repoJobNotification;
        private readonly ICustomStoredProcedure _customStoredProcedures;

        public JobService(IRepositoryAsync<Job> repository, IRepositoryAsync<JobNotification> repoJobNotification, ICustomStoredProcedure customStoredProcedures)
            : base(repository)
        {
            _repository = repository;
            _repoJobNotification = repoJobNotification;
            _customStoredProcedures = customStoredProcedures;
        }

        /// <summary>
        /// Insert and Update are overridden so that Job saves go through the InsertJob and
        /// UpdateJob repository extensions instead of the base behaviour.
        /// </summary>
        public override void Insert(Job entity)
        {
            _repository.InsertJob(entity);
        }

        public override void Update(Job entity)
        {
            _repository.UpdateJob(entity);
        }

        /// <summary>
        /// The task is returned without being awaited, so its result and any fault it carries reach
        /// the caller when it awaits.
        /// </summary>
        public Task<int> ExecuteJob(int jobId, int? processBy)
        {
            return _customStoredProcedures.ExecuteJob(jobId, processBy);
        }

        public void FeedingDataManual(int? segmenId, int? processBy, int? period)
        {
             _customStoredProcedures.FeedingDataManual(segmenId, processBy, period);
        }

        public Data<DataFeeding> GetListDataFeeding(int? companyId, int pageNumber, int pageSize)
        {
            return _customStoredProcedures.GetListDataFeeding(companyId, pageNumber,pageSize);
        }

        public bool IsPermitted(int userId, string navigationId, string accessName)
        {
            return _customStoredProcedures.IsPermitted(userId, navigationId, accessName);
        }

        public Task<int> DeleteJob(int jobId)
        {
            return _customStoredProcedures.DeleteJob(jobId);
        }

        public Task<int> CreateJob(int? jobId)
        {
            return _customStoredProcedures.CreateJob(jobId);
        }

        public void GenerateDataReport(GenerateParam generateParam)
        {
            _customStoredProcedures.GenerateDataReport(generateParam);
        }

        public void MultipleFeedingDataManual(string segmenIds, int? processBy, int? period)
        {
            // "3,7" runs MultipleFeedingData with 3 and then with 7. int.Parse accepts surrounding
            // spaces but throws FormatException on an empty entry, as in "3,,7" or a trailing
            // comma, and ids already fed stay fed. A null string throws before any feeding.
            foreach (var item in segmenIds.Split(','))
            {
                var segmenId = int.Parse(item);
                MultipleFeedingData(segmenId, processBy, period);
            }
        }

        public void MultipleFeedingData(int? segmenId, int? processBy, int? period)
        {
            _customStoredProcedures.MultipleFeedingData(segmenId, processBy, period);
        }



        public void ProcessGenerateData(IEnumerable<GenerateParam> generateParams, int processBy)
        {
            // ToList copies the sequence so that ForEach can run on it, but the items themselves
            // are changed in place, and callers see ProcessBy set on every item that passed the
            // check.
            generateParams.ToList().ForEach(item =>
            {
                // An item with none of the three flags enabled is skipped and keeps its original
                // ProcessBy.
                if (item.IsEnableDataType || item.IsEnableRegex || item.IsEnableTitle)
                {
                    // This assignment must come before GenerateDataReport so that the report
                    // receives the user passed in here rather than whatever the item held.
                    item.ProcessBy = processBy;
                    GenerateDataReport(item);
                }
            });

        }

        public IEnumerable<JobQueue> GetListJobQueue()
        {
            return _customStoredProcedures.GetListJobQueue();
        }

        public void KillProccessJob(string segmenIds, string jobType)
        {
            _customStoredProcedures.KillProccessJob(segmenIds, jobType);
        }
    }
}
