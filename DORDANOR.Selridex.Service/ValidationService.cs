/*
 * Runs segment validation for a period and reads back its results, mostly by forwarding to
 * ICustomStoredProcedure. RunValidationProcess validates nothing itself: it raises the company's
 * JobNotification counter and flags feeding-history rows as Running through the entity
 * repositories, while the stored-procedure runs happen in ValidationProcess and
 * ValidationPartialProcess, one call per id. Segment ids arrive as comma-separated strings. Result
 * reads either project SegmenValidationResult rows from the repository or combine stored-procedure
 * output with User lookups. Changes are only registered with Update; nothing in this class commits
 * them.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Repository;
using Repository.Pattern.Repositories;
using Service.Pattern;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using DORDANOR.Selridex.Repository.Enum;

namespace DORDANOR.Selridex.Service
{
    /// <summary>
    /// Service to handle validation process in this application
    /// </summary>
    public class ValidationService : Service<Conditional>, IValidationService
    {
        /// <summary>
        /// Base repository for Conditional; it is also the gateway, through GetRepository, to the
        /// SegmenValidationResult and User sets read by both GetListValidationResult overloads.
        /// </summary>
        private readonly IRepositoryAsync<Conditional> _repository;
        /// <summary>
        /// Holds the per-company notification row whose JobValidationCount RunValidationProcess
        /// raises.
        /// </summary>
        private readonly IRepositoryAsync<JobNotification> _repositoryJobNotification;
        /// <summary>
        /// Searched by segment and period to find the row whose validation status gets flagged.
        /// </summary>
        private readonly IRepositoryAsync<SegmenFeedingHistory> _repositorySegmenFeedingHistory;
        /// <summary>
        /// Read only by ListColumnErrorValidation, for the result rows of one segment and period.
        /// </summary>
        private readonly IRepositoryAsync<SegmenValidationResult> _repositorySegmenValidationResult;
        /// <summary>
        /// Target of every pass-through read and of both per-id validation loops.
        /// </summary>
        private readonly ICustomStoredProcedure _customStoredProcedures;
        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationService"/> class.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="repositoryJobNotification">The repository job notification.</param>
        /// <param name="repositorySegmenFeedingHistory">The repository segmen feeding history.</param>
        /// <param name="customStoredProcedures">The custom stored procedures.</param>
        /// <param name="repositoryConfig">The repository configuration.</param>
        public ValidationService(IRepositoryAsync<Conditional> repository,
            IRepositoryAsync<JobNotification> repositoryJobNotification,
            IRepositoryAsync<SegmenFeedingHistory> repositorySegmenFeedingHistory,
            ICustomStoredProcedure customStoredProcedures,IRepositoryAsync<AppConfig> repositoryConfig, 
            IRepositoryAsync<SegmenValidationResult> repositorySegmenValidationResult
            ) : base(repository)
        {
            _repository = repository;
            _repositoryJobNotification = repositoryJobNotification;
            _repositorySegmenFeedingHistory = repositorySegmenFeedingHistory;
            _customStoredProcedures = customStoredProcedures;
            _repositorySegmenValidationResult = repositorySegmenValidationResult;
        }

        /// <summary>
        /// Gets the list validation information process.
        /// </summary>
        /// <param name="segmenId">The segmen identifier.</param>
        /// <param name="period">The period.</param>
        /// <param name="companyId">The company identifier.</param>
        /// <returns></returns>
        public IEnumerable<ValidationInformationProcess> GetListValidationInformationProcess(string segmenId, int period, int companyId)
        {
            return _customStoredProcedures.GetListValidationInformationProcess(segmenId, period,companyId);
        }

        /// <summary>
        /// Runs the validation process.
        /// </summary>
        /// <param name="segmenIds">The segmen ids.</param>
        /// <param name="period">The period.</param>
        /// <param name="processBy">The process by.</param>
        /// <param name="companyId">The company identifier.</param>
        public void RunValidationProcess(string segmenIds, int period, int processBy,int companyId,bool isPartial)
        {
            // The company must have a JobNotification row: the increment below dereferences the
            // result without a null check, so a missing row throws before any status is touched.
            var jobNotif = _repositoryJobNotification.Queryable().FirstOrDefault(o => o.CompanyId == companyId);
            // Each comma-separated piece is parsed as an int and the counter goes up once per
            // piece, so "4,7" raises JobValidationCount by exactly 2 whatever the history lookups
            // find.
            var idSegmenIds = segmenIds.Split(',');
            foreach (var id in idSegmenIds)
            {
                // An empty or non-numeric piece, as from "4,,7" or a trailing comma, makes
                // Int32.Parse throw; the exception leaves the loop, and the JobNotification update
                // after it is never registered.
                int segmenId = Int32.Parse(id);
                jobNotif.JobValidationCount = jobNotif.JobValidationCount + 1;
                // The feeding history row is matched on both segment and period; a segment with no
                // history for this period has no status to mark, and is still validated and counted.
                var segmenFeedingHistory =
                     _repositorySegmenFeedingHistory.Queryable().FirstOrDefault(o => o.SegmenId == segmenId && o.Period == period);
                if (segmenFeedingHistory == null) continue;

                // isPartial picks which of the two status columns becomes Running; the other
                // column on the same row keeps its value.
                if(isPartial)
                {
                    segmenFeedingHistory.ValidationPartialStatus = "Running";
                }
                else
                {
                    segmenFeedingHistory.ValidationStatus = "Running";
                }

                _repositorySegmenFeedingHistory.Update(segmenFeedingHistory);
            }
            // Registered once, after the loop, so the single update carries the increments for all
            // ids.
            _repositoryJobNotification.Update(jobNotif);
        }


        /// <summary>
        /// Validations the process.
        /// </summary>
        /// <param name="segmenIds">The segmen ids.</param>
        /// <param name="period">The period.</param>
        /// <param name="processBy">The process by.</param>
        public void ValidationProcess(string segmenIds, int period,int processBy)
        {
            // Ids go to the stored procedure as raw strings, not parsed, so "4,7" gives two
            // sequential calls with "4" and "7"; an empty segmenIds still yields one call with an
            // empty string, because splitting "" returns one empty element.
            var idSegmenIds = segmenIds.Split(',');
            foreach (var id in idSegmenIds)
            {
                _customStoredProcedures.ValidationProcess(id, period,processBy);
            }
        }

        /// <summary>
        /// Validations the process Partial.
        /// </summary>
        /// <param name="segmenIds">The segmen ids.</param>
        /// <param name="period">The period.</param>
        /// <param name="processBy">The process by.</param>
        public void ValidationPartialProcess(string segmenIds, int period, int processBy)
        {
            // Splits the same way as ValidationProcess, but each id goes to the partial stored
            // procedure.
            var idSegmenIds = segmenIds.Split(',');
            foreach (var id in idSegmenIds)
            {
                _customStoredProcedures.ValidationPartialProcess(id, period, processBy);
            }
        }

        /// <summary>
        /// Gets the list validation data set error.
        /// </summary>
        /// <param name="segmenValidationResultId">The segmen validation result identifier.</param>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <returns>Get List of SegmenValidationResultDetail</returns>
        public Data<SegmenValidationResultDetail> GetListValidationFailedMessage(int segmenValidationResultId,
            int pageNumber, int pageSize, string columnName)
        {
            return _customStoredProcedures.GetListValidationFailedMessage(segmenValidationResultId, pageNumber, pageSize, columnName);
        }


        #region Repository Validation

        public IEnumerable<SegmenValidationResult> GetListValidationResult(int segmenId)
        {
            // Returns the segment's results for every period, since there is no period filter.
            // ToList runs the query with the User join first; the Select then builds new,
            // untracked copies in memory, which Entity Framework 6 would reject inside a LINQ to
            // Entities query because it cannot construct mapped entity types there. The copied
            // User keeps only UserId, UserName and DisplayName.
            return _repository.GetRepository<SegmenValidationResult>().Queryable()
                .Where(o => o.SegmenId == segmenId).Include(o => o.User).ToList()
                .Select(o => new SegmenValidationResult()
                {
                    SegmenValidationResultId = o.SegmenValidationResultId,
                    SegmenId = segmenId,
                    Period = o.Period,
                    Type = o.Type,
                    Result = o.Result,
                    Start = o.Start,
                    End = o.End,
                    ProcessBy = o.ProcessBy,
                    User = o.User != null
                        ? new User()
                        {
                            UserId = o.User.UserId,
                            UserName = o.User.UserName,
                            DisplayName = o.User.DisplayName
                        }
                        : null
                });
        }



        public IEnumerable<SegmenValidationResult> GetListValidationResult(int segmenId, int year, int month, int companyId)
        {
            // The period key is the year followed by the month padded to two digits; the year is
            // not padded, so year 1 with month 3 gives "103" and the int 103, and a month above 99
            // adds digits instead of failing.
            int period = Int32.Parse(year.ToString() + month.ToString("D2"));

            // users is a deferred query: in the Select below, each row with a ProcessBy runs its
            // own FirstOrDefault against it, so user lookups happen once per row every time the
            // result is enumerated, and each yields the full User entity, not the trimmed copy the
            // other overload builds.
            var users = _repository.GetRepository<User>().Queryable();
            // Reuses the stored procedure behind GetListValidationInformationProcess, passing the
            // single segmenId in its string form.
            return _customStoredProcedures.GetListValidationInformationProcess(segmenId.ToString(), period, companyId)
                .Select(o => new SegmenValidationResult()
                {
                    SegmenValidationResultId = o.SegmenValidationResultId,
                    SegmenId = segmenId,
                    Period = o.Period,
                    Type = o.Type,
                    Result = o.Result,
                    Start = o.Start,
                    End = o.End,
                    ProcessBy = o.ProcessBy,
                    User = o.ProcessBy != null
                        ? users.Where(p => p.UserId == o.ProcessBy.Value).FirstOrDefault()
                        : null
                });
        }
        #endregion

        public bool TechnicalValidationExcel(int segmenId, string fileName, int period)
        {
            return _customStoredProcedures.TechnicalValidationExcel(segmenId,fileName,period);
        }

        public ColumnErrorValidation ListColumnErrorValidation(int segmenId, int period)
        {
            // Only rows whose Result is set and is not "NONE" count as errors. The query is not
            // run here: the returned object holds it unexecuted, and it runs when the caller
            // enumerates SegmenValidationResult.
            var validationResults = _repositorySegmenValidationResult.Queryable().Where(o => o.SegmenId == segmenId && o.Period == period && o.Result != null && o.Result != "NONE");
            return new ColumnErrorValidation()
            {
                SegmenValidationResult = validationResults,
                ColumnLogValidation =  GetListColumnErrorValidation(segmenId)
            };
        }

        public IEnumerable<ColumnLogValidation> GetListColumnErrorValidation(int segmenId)
        {
            return _customStoredProcedures.GetListColumnErrorValidation(segmenId);
        }

        public DynamicDto GetListCalculationValidationResult(int segmenId, int period)
        {
            return _customStoredProcedures.GetListCalculationValidationResult(segmenId,period);
        }

        
        public Data<DynamicDto> GetCIFErrorValidation(int segmenId, int period, int processBy, int pageIndex, int pageSize, int action)
        {
            // pageIndex, pageSize and action go to the stored procedure unchanged; this method
            // adds no paging or checks of its own.
            return _customStoredProcedures.GetCIFErrorValidation(segmenId, period, processBy, pageIndex, pageSize,action);
        }

        
        public Data<DynamicDto> GetCalculationCIFDebitur(int segmenId, int period)
        {
            return _customStoredProcedures.GetCalculationCIFDebitur(segmenId, period);
        }

        public Data<DynamicDto> GetRowInformationCount(int segmenId, int period)
        {
            return _customStoredProcedures.GetRowInformationCount(segmenId, period);
        }

    }

    

}
