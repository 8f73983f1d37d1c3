/*
 * Manages segment (Segmen) definitions and their report data. It checks that segment names are
 * unique within a company, publishes draft column mappings under a new version number, and passes
 * most read, export, import, correction and archive work to the stored-procedure wrapper or to
 * static SegmenRepository helpers. Many methods build a yyyyMM integer period from a year and a
 * month and use it to find a segment's SegmenFeedingHistory row. When a job is queued, status text
 * on that row and counters on a JobNotification row move to "Exporting" or "Archiving", and they
 * move back to "Export" when the job ends. Report readers combine a stored-procedure result with
 * the segment's column list, and each column gets its Reference entries by category.
 */
using Service.Pattern;
using Repository.Pattern.Repositories;
using DORDANOR.Selridex.Repository.Repositories;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using System.Data;
using System;
using System.Collections;
using DORDANOR.Selridex.Model.StoredProcedures;
using System.Linq;
using DORDANOR.Selridex.Service.Utilities;
using System.Collections.Generic;
using System.Threading.Tasks;
using DORDANOR.Selridex.Repository.Enum;

namespace DORDANOR.Selridex.Service
{
    /// <summary>
    /// Extends the generic Service over Segmen, so any member not overridden here runs against the
    /// Segmen repository given to the base constructor.
    /// </summary>
    public class SegmenService : Service<Segmen>, ISegmenService
    {
        /// <summary>
        /// Each entity has its own injected repository, and _repository.GetRepository&lt;T&gt;() is
        /// also used for other entities. Both routes appear side by side in the methods below.
        /// </summary>
        private readonly IRepositoryAsync<SegmenDetail> _repositorySegmenDetail;
        private readonly IRepositoryAsync<Segmen> _repository;
        private readonly ICustomStoredProcedure _customStoredProcedures;
        private readonly IRepositoryAsync<AppConfig> _repositoryAppConfig;
        private readonly IRepositoryAsync<SegmentRelation> _repositorySegmentRelation;
        private readonly IRepositoryAsync<JobNotification> _repositoryJobNotification;
        private readonly IRepositoryAsync<SegmenFeedingHistory> _repositorySegmenFeedingHistory;

        public SegmenService(IRepositoryAsync<Segmen> repository, IRepositoryAsync<SegmenDetail> repositorySegmenDetail, ICustomStoredProcedure customStoredProcedures, IRepositoryAsync<AppConfig> repositoryAppConfig, IRepositoryAsync<SegmentRelation> repositorySegmentRelation, IAppConfigService configService, IRepositoryAsync<JobNotification> repositoryJobNotification, IRepositoryAsync<SegmenFeedingHistory> repositorySegmenFeedingHistory)
            : base(repository)
        {
            _repository = repository;
            _customStoredProcedures = customStoredProcedures;
            _repositorySegmenDetail = repositorySegmenDetail;
            _repositoryAppConfig = repositoryAppConfig;
            _repositorySegmentRelation = repositorySegmentRelation;
            _repositoryJobNotification = repositoryJobNotification;
            _repositorySegmenFeedingHistory = repositorySegmenFeedingHistory;
        }

        public override void Insert(Segmen entity)
        {
            // A new segment is rejected when its company already has a segment of the same name,
            // as on update.
            if (_repository.Queryable().Any(o => o.CompanyId == entity.CompanyId && o.Name == entity.Name))
                throw new Exception("Segmen Name must be unique !!");

            // A new segment is saved through SegmenRepository.SaveNewSegmen, not base.Insert, and
            // only after the name check passes.
            SegmenRepository.SaveNewSegmen(_repository, entity);
        }

        public override void Update(Segmen entity)
        {
            // On update the check is on company and name alone, excluding this segment itself.
            if (_repository.Queryable().Any(o => o.CompanyId == entity.CompanyId && o.SegmenId != entity.SegmenId && o.Name == entity.Name))
                throw new Exception("Segmen Name must be unique !!");

            // The base update runs only after the uniqueness check passes, so a duplicate name
            // leaves the entity untouched.
            base.Update(entity);
        }

        /// <summary>
        /// Promotes a segment's draft mapping, held as SegmenDetail rows with Version 0, to a new
        /// numbered version. Example: a segment at Version 2 gets a history row for version 2,
        /// moves to Version 3, and every Version 0 detail is restamped as version 3. At Version 0,
        /// which is the first publish, no history row is written.
        /// </summary>
        public void Publish(Segmen entity)
        {
            /* count segmen detail */
            var countSegmenHeader = _repository.GetRepository<SegmenDetail>().Queryable().Where(o => o.SegmenId == entity.SegmenId && o.Version == 0 && o.SourceColumnName == null).Count();
            // The first count is the draft details with no source column, and the second is all
            // draft details. When the two are equal, no draft detail has a source column, and
            // publishing is refused. This also happens when there are no draft details at all,
            // because 0 equals 0.
            var countSegmenData = _repository.GetRepository<SegmenDetail>().Queryable().Where(o => o.SegmenId == entity.SegmenId && o.Version == 0).Count();

            if (countSegmenHeader == countSegmenData)
                throw new Exception("Segmen belum termapping !!");

            // The history row takes the segment's values as they were passed in, before Version
            // changes below. ProcessBy and ProcessDate come from the created fields, not the
            // modified ones.
            if (entity.Version > 0)
            {
                //Save Version to History
                _repository.GetRepository<SegmenVersionHistory>().Insert(new SegmenVersionHistory
                {
                    SegmenId = entity.SegmenId,
                    ReportablePeriodId = entity.ReportablePeriodId,
                    TableName = entity.TableName,
                    DelimiterId = entity.DelimiterId,
                    DataOperation = entity.DataOperation,
                    Version = entity.Version,
                    ProcessBy = entity.CreatedBy,
                    ProcessDate = entity.CreatedDate,
                });
            }
            //Version Number
            entity.Version = entity.Version + 1;
            // The increment must come before the detail loop, because the loop copies
            // entity.Version onto each detail.
            entity.IsPublished = true;

            //Insert & Update Version to 0 BY New version
            var details = _repository.GetRepository<SegmenDetail>().Query(o => o.SegmenId == entity.SegmenId && o.Version == 0).Select().ToList();
            // After this loop, none of the rows read here have Version 0, so they drop out of the
            // draft counts used at the top of this method.
            details.ForEach(o =>
            {
                o.Version = entity.Version;
                o.ModifiedDate = DateTime.Now;
                o.ModifiedBy = entity.ModifiedBy;
                _repository.GetRepository<SegmenDetail>().Update(o);
            });

            // The segment is updated last. This method calls no save itself; it only queues
            // updates on the repositories.
            _repository.Update(entity);
        }

        public async Task<int> GenerateTable(Segmen segmen){
            // Only the segment id reaches the stored-procedure wrapper, and its integer result is
            // awaited and returned.
            return await _customStoredProcedures.GenerateTable(segmen.SegmenId);
        }

        public void SaveMapping(Segmen segmen)
        {
            SegmenRepository.SaveMapping(_repository, segmen);
        }

        public void SaveHeader(FileNameHeader fileNameHeader)
        {
            var fileNameHeaderRepository = _repository.GetRepository<FileNameHeader>();
            FileNameHeaderRepository.SaveHeader(fileNameHeaderRepository, fileNameHeader);
        }

        public async Task<int> Restore(int segmenId, int version, int userId)
        {
            // Awaits the wrapper. RestoreSegmen below calls the same wrapper method with nullable
            // arguments and returns its task without awaiting it.
            return await _customStoredProcedures.RestoreSegmen(segmenId, version, userId);
        }

        public bool IsPermitted(int userId, string navigationId, string accessName)
        {
            return _customStoredProcedures.IsPermitted(userId, navigationId, accessName);
        }

        public Task<int> RestoreSegmen(int? segmenId, int? version, int? userId)
        {
            return _customStoredProcedures.RestoreSegmen(segmenId, version, userId);
        }

        /// <summary>
        /// Gets one page of full report rows (isPartial false). It then replaces the result's
        /// column list with the segment's columns for that year and month, each carrying its
        /// Reference codes and descriptions. The defaults, searchSegmenDetailId 0 and a null
        /// searchContain, are passed straight through as filters.
        /// </summary>
        public Data<DynamicDto> GetListDataReport(int segmenId, int year, int month, int pageNumber, int pageSize, int version, int searchSegmenDetailId = 0, string searchContain = null)
        {
            var entity = _customStoredProcedures.GetDataReport(segmenId, year, month, false, pageNumber, pageSize, version, searchSegmenDetailId, searchContain);
            var columns = _customStoredProcedures.GetListSegmenColumn(segmenId, year, month).ToList();

            // One Reference query runs per column, so a segment with 30 columns makes 30 queries.
            // Category.Name is set even when no reference matches, which leaves an empty
            // References list.
            columns.ForEach(o =>
            {
                //GET Reference By Category
                List<ColumnReference> references = _repository.GetRepository<Reference>().Queryable()
                    .Where(r => r.Category.Equals(o.ReferenceCategory))
                    .Select(rc => new ColumnReference
                    {
                        Code = rc.Code, Description = rc.Description
                    }).ToList();

                o.Category = new Category
                {
                    Name = o.ReferenceCategory, References = references
                };
            });

            // The column list from GetDataReport is overwritten here, so the response always shows
            // the columns from GetListSegmenColumn.
            entity.Content.Column = columns;

            return entity;
        }

        public Data<DynamicDto> GetListDataPartialReport(int segmenId, int year, int month, int pageNumber, int pageSize, int version, int searchSegmenDetailId = 0, string searchContain = null)
        {
            // Same flow as GetListDataReport, but the stored procedure is asked for partial data
            // (isPartial true).
            var entity = _customStoredProcedures.GetDataReport(segmenId, year, month, true, pageNumber, pageSize, version, searchSegmenDetailId, searchContain);
            var columns = _customStoredProcedures.GetListSegmenColumn(segmenId, year, month).ToList();

            columns.ForEach(o =>
            {
                List<ColumnReference> references = _repository.GetRepository<Reference>().Queryable()
                    .Where(r => r.Category.Equals(o.ReferenceCategory))
                    .Select(rc => new ColumnReference
                    {
                        Code = rc.Code,
                        Description = rc.Description
                    }).ToList();

                o.Category = new Category
                {
                    Name = o.ReferenceCategory,
                    References = references
                };
            });

            entity.Content.Column = columns;

            return entity;
        }

        public Data<DynamicDto> GetDataReport(int segmenId, int year, int month, bool isPartial, int pageNumber, int pageSize, int version, int searchSegmenDetailId = 0, string searchContain = null)
        {
            // Returns the stored procedure's result as it is, without Reference data on its
            // columns.
            return _customStoredProcedures.GetDataReport(segmenId, year, month, isPartial, pageNumber, pageSize, version, searchSegmenDetailId, searchContain);
        }

        public void SaveColumns(Segmen segmen)
        {
            SegmenRepository.SaveColumns(_repository, segmen);
        }

        public async Task<int> CorrectionDataReport(int segmenId, string data, int processBy, int period)
        {
            return await _customStoredProcedures.CorrectionDataReport(segmenId, data, processBy, period);
        }

        public Data<DataVersionReport> GetListDataVersionReport(int segmenId, int year, int month, int pageIndex, int pageSize)
        {
            return _customStoredProcedures.GetListDataVersionReport(segmenId, year, month, pageIndex, pageSize);
        }

        public Task<int> Validate(int segmenId)
        {
            return _customStoredProcedures.Validate(segmenId);
        }

        public IEnumerable<Column> GetListSegmenColumn(int segmenId, int year, int month)
        {
            return _customStoredProcedures.GetListSegmenColumn(segmenId, year, month);
        }

        public IEnumerable<FileExport> GetListFileExport(int segmenId, int year, int month)
        {
            return _customStoredProcedures.GetListFileExport(segmenId, year, month);
        }

        public DataTable GetColumnTemplate(int segmenId, int year, int month)
        {
            return _customStoredProcedures.GetColumnTemplate(segmenId, year, month);
        }

        public Data<DataSegmen> GetListDataSegmen(int companyId, int year, int month, int pageNumber, int pageSize)
        {
            return _customStoredProcedures.GetListDataSegmen(companyId, year, month, pageNumber, pageSize);
        }

        public IEnumerable<DataSegmen> GetListDataSegmenSummary(int companyId)
        {
            return _customStoredProcedures.GetListDataSegmenSummary(companyId);
        }

        public IEnumerable<MasterSegmen> GetListMasterSegmen(int companyId)
        {
            return _customStoredProcedures.GetListMasterSegmen(companyId);
        }

        public DynamicDto GetDataReportItem(int segmenId, int year, int month, int dataId)
        {
            // Single-row version of the report read. The decorated columns are set on the
            // DynamicDto itself rather than on the Content of a Data wrapper.
            var entity = _customStoredProcedures.GetDataReportItem(segmenId, year, month, dataId);
            var columns = _customStoredProcedures.GetListSegmenColumn(segmenId, year, month).ToList();

            columns.ForEach(o =>
            {
                //GET Reference By Category
                List<ColumnReference> references = _repository.GetRepository<Reference>().Queryable()
                    .Where(r => r.Category.Equals(o.ReferenceCategory))
                    .Select(rc => new ColumnReference
                    {
                        Code = rc.Code,
                        Description = rc.Description
                    }).ToList();

                o.Category = new Category
                {
                    Name = o.ReferenceCategory,
                    References = references
                };
            });

            entity.Column = columns;


            return entity;
        }

        /// <summary>
        /// Builds year and month pick lists from every distinct feeding-history period and finds
        /// the latest period. Each period is an integer read as yyyyMM. Example: 202403 gives year
        /// "2024" and month "03", which is parsed to 3 and named with
        /// DateTimeSpan.ToNameOfMonth(3).
        /// </summary>
        public object GetYears(int companyId)
        {
            var endDate = EndDayOfPeriodReporting();

            var years = new List<PeriodDateModel>();
            var months = new List<PeriodDateModel>();

            // The query is deferred. It runs here in the loop and again for Any and Max below.
            var listPeriod = _repository.GetRepository<SegmenFeedingHistory>()
                    .Queryable().Select(o => o.Period).Distinct();

            foreach (var item in listPeriod)
            {
                var arrDate = item.ToString().ToCharArray();
                var year = item.ToString().Substring(0, 4);
                var month = arrDate[4].ToString() + arrDate[5];
                years.Add(new PeriodDateModel
                {
                    Id = year,
                    Name = year
                });

                months.Add(new PeriodDateModel
                {
                    Id = int.Parse(month).ToString(),
                    Name = DateTimeSpan.ToNameOfMonth(int.Parse(month))
                });
            }

            // With no history rows, the text from EndDayOfPeriodReporting is parsed as the
            // fallback. It is then split the same way, so it must be a number of at least six
            // digits whose first four are the year.
            var maxPeriod = listPeriod.Any() ? listPeriod.Max(x => x).Value : int.Parse(endDate);

            var maxArrDate = maxPeriod.ToString().ToCharArray();
            var maxYear = maxPeriod.ToString().Substring(0, 4);
            var maxMonth = maxArrDate[4].ToString() + maxArrDate[5];

            return new
            {
                year = years.GroupBy(o => o.Id).Select(x => x.First()),
                month = months.GroupBy(o => o.Id).Select(x => x.First()),
                maxPeriod = maxPeriod,
                maxYear = maxYear,
                maxMonth = int.Parse(maxMonth)
            };
        }

        public void SaveDataMapper(SegmenDetail segmenDetail)
        {
            SegmenRepository.SaveDataMapper(_repositorySegmenDetail, segmenDetail);
        }

        public void DeleteDataMapper(int segmenDetailId)
        {
            SegmenRepository.DeleteDataMapper(_repositorySegmenDetail, segmenDetailId);
        }

        public void ExportFile(string[] parameters)
        {
            var pathApp = AppConfigRepository.FindByName(_repositoryAppConfig, AppConfigs.APP_ECSREPORT);
            FileWatcher.Create(new FileWatcherModel(parameters, pathApp), WatcherTypeEnum.Export);
        }

        public void ImportExcel(string[] parameters)
        {
            var pathApp = AppConfigRepository.FindByName(_repositoryAppConfig, AppConfigs.APP_ECSREPORT);
            FileWatcher.Create(new FileWatcherModel(parameters, pathApp), WatcherTypeEnum.Import);
        }

        public void BackupDataReport(string[] parameters, int userId, int companyId)
        {
            // parameters[0] is a pipe-separated string. Field 1 is the year, field 2 the month and
            // field 6 the job type, and type "5" marks a partial backup.
            var yearStr = parameters.FirstOrDefault().Split('|')[1];
            var monthStr = parameters.FirstOrDefault().Split('|')[2];
            var year = int.Parse(yearStr);
            var month = int.Parse(monthStr);
            // year is an int and the padded month is a string, so + joins them as text. Example:
            // 2024 and 3 give "2024" + "03", which is parsed to 202403. The other methods here
            // build their period the same way.
            var period = int.Parse(year + month.ToString().PadLeft(2,'0'));

            var type = parameters.FirstOrDefault().Split('|')[6];

            bool isPartial = type == "5" ? true : false; //partial

            // Only the year, month and type come from the parameters. Every segment that is both
            // active and published is backed up, one stored-procedure call at a time.
            var segmens = _repository.Queryable().Where(o => o.IsActive.Value && o.IsPublished);

            foreach (var segmen in segmens)
            {
                _customStoredProcedures.BackupDataReport(segmen.SegmenId, year, month, userId, isPartial);
            }
        }

        /// <summary>
        /// Records a queued backup. For each active published segment, it adds one to
        /// JobArchiveCount and sets that segment's history status for the period to "Archiving".
        /// The partial field is used when the type is "5"; otherwise the full archive field is
        /// used.
        /// </summary>
        public void NotifyBackupDataReport(string[] parameters, int userId, int companyId)
        {
            var segmens = _repository.Queryable().Where(o => o.IsActive.Value && o.IsPublished);
            var yearStr = parameters.FirstOrDefault().Split('|')[1];
            var monthStr = parameters.FirstOrDefault().Split('|')[2];
            var year = int.Parse(yearStr);
            var month = int.Parse(monthStr);
            var period = int.Parse(year + month.ToString().PadLeft(2, '0'));
            var type = parameters.FirstOrDefault().Split('|')[6];

            var isPartial = (type == "5") ? true : false; //partial

            // This takes the first JobNotification row without filtering by company. That single
            // row collects the increments for all segments and is saved once after the loop.
            var logNotif = _repositoryJobNotification.Queryable().FirstOrDefault();

            foreach (var segmen in segmens)
            {
                // The history row is found by segment and the yyyyMM period built above. It is the
                // same row that the export notifications and UpdateStatusProcessExport change.
                var dfh = _repositorySegmenFeedingHistory.Queryable().FirstOrDefault(o => o.SegmenId == segmen.SegmenId && o.Period == period);
                logNotif.JobArchiveCount = logNotif.JobArchiveCount + 1;
                if (!isPartial)
                    dfh.ArchiveStatus = "Archiving";
                else
                    dfh.ArchivePartialStatus = "Archiving";

                _repositorySegmenFeedingHistory.Update(dfh);
            }

            //update job notif
            _repositoryJobNotification.Update(logNotif);
        }

        /// <summary>
        /// Records queued Excel exports. The year and month come from the first parameter string
        /// only, while each non-empty string gives its own segment id (field 0) and type code
        /// (field 6).
        /// </summary>
        public void NotifyExportExcel(string[] parameters, int userId, int companyId)
        {
            var segmens = _repository.Queryable().Where(o => o.IsActive.Value && o.IsPublished);
            var yearStr = parameters.FirstOrDefault().Split('|')[1];
            var monthStr = parameters.FirstOrDefault().Split('|')[2];
            var year = int.Parse(yearStr);
            var month = int.Parse(monthStr);
            var period = int.Parse(year + month.ToString().PadLeft(2, '0'));

            var logNotif = _repositoryJobNotification.Queryable().FirstOrDefault();

            foreach (var item in parameters)
            {
                if (string.IsNullOrEmpty(item)) continue;
                var strArr = item.Split('|');
                var segmenId = int.Parse(strArr[0]);
                var type = int.Parse(strArr[6]);
                // Type codes become an export type: 4 becomes 2, 9 becomes 3, 7 and 8 become 3,
                // and any other code stays the same. Codes 4 and 9 also mark the export as
                // partial. Example: type 4 gives export type 2 with isPartial true.
                var exportType = type == 4 ? 2 : (type == 9 ? 3 : type);
                if (type == 7 || type == 8) exportType = 3; //excel error

                bool isPartial = type == 4 || type == 9;

                var dfh = _repositorySegmenFeedingHistory.Queryable().FirstOrDefault(o => o.SegmenId == segmenId && o.Period == period);

                // The export type is compared with ExportFileTypes values. This branch sets the
                // partial or full Excel status and counts it in JobFileExcelCount.
                if (exportType == (int)ExportFileTypes.EXPORTEXCEL)
                {
                    logNotif.JobFileExcelCount = logNotif.JobFileExcelCount + 1;
                    if (isPartial)
                        dfh.FileExcelPartialStatus = "Exporting";
                    else
                        dfh.FileExcelStatus = "Exporting";
                } else if (exportType == (int)ExportFileTypes.EXPORTEXCELERROR)
                {
                    logNotif.JobFileExcelErrorCount = logNotif.JobFileExcelErrorCount + 1;
                    dfh.FileExcelErrorStatus = "Exporting";
                } else if (exportType == (int)ExportFileTypes.EXPORTEXCELPARTIALFEEDBACK)
                {
                    logNotif.JobFileExcelErrorCount = logNotif.JobFileExcelErrorCount + 1;
                    dfh.FileExcelErrorStatus = "Exporting";
                }

                // The history row is passed to Update even when no branch matched, in which case
                // it is unchanged.
                _repositorySegmenFeedingHistory.Update(dfh);
            }
            _repositoryJobNotification.Update(logNotif);
        }

        /// <summary>
        /// Lists the mapped columns of the segment's current version, meaning details with a source
        /// column, ordered by Sequence and each with IsSelected false. The query is returned
        /// unevaluated as object, so it runs only when the caller enumerates it.
        /// </summary>
        public object GetListColumnSegmenDetail(int segmenId)
        {
            var segmen = _repository.Queryable().FirstOrDefault(o => o.SegmenId == segmenId);
            return _repositorySegmenDetail.Queryable().Where(o => o.SegmenId == segmenId && o.Version == segmen.Version && o.SourceColumnName != null)
                .OrderBy(p => p.Sequence)
                .Select(x => new
                {
                    Id = x.SegmenDetailId,
                    Name = x.ColumnName,
                    IsSelected = false
                });
        }

        public Task<int> JobExportToExcel(string segmenIds, int year, int month)
        {
            // segmenIds is passed as one string to the stored-procedure wrapper, unlike
            // ExportFileByType, which splits it and makes one call per id.
            return _customStoredProcedures.JobExportToExcel(segmenIds, year, month);
        }

        public void SaveSegmentRelation(IEnumerable<SegmentRelation> entities)
        {
            // Every relation in the sequence goes to SegmenRepository.InsertSegmentRelation in one
            // call.
            SegmenRepository.InsertSegmentRelation(_repositorySegmentRelation, entities);
        }

        public IEnumerable<ValidationCorrectionLog> GetListValidationCorrectionLog(int segmenId)
        {
            return _customStoredProcedures.GetListValidationCorrectionLog(segmenId);
        }

        public IEnumerable<CustomSegmenRelation> GetSegmenRelation()
        {
            return SegmenRepository.GetSegmenRelation(_repositorySegmentRelation);
        }

        public Data<ValidationCorrectionLogDetail> GetListValidationCorrectionLogDetail(int segmenId, string correctionGuid, int pageNumber, int pageSize)
        {
            return _customStoredProcedures.GetListValidationCorrectionLogDetail(segmenId, correctionGuid, pageNumber, pageSize);
        }

        public void JobExportToTxt(int segmenId, int period, bool isPartial)
        {
            _customStoredProcedures.JobExportToTxt(segmenId, period, isPartial);
        }

        /// <summary>
        /// segmenIds is a comma-separated list such as "3,7", and each id gets its own text-export
        /// stored-procedure call. EXPORTTEXT sends isPartial false and EXPORTTEXTPARTIAL sends
        /// true; any other file type does nothing.
        /// </summary>
        public void ExportFileByType(string segmenIds, int year, int month, int fileType)
        {
            var period = int.Parse(year + month.ToString().PadLeft(2, '0'));

            var segmenArr = segmenIds.Split(',');

            if(fileType == (int)ExportFileTypes.EXPORTTEXT) //export text
            {
                
                for (var i = 0; i < segmenArr.Length; i++)
                {
                    var segmenId = int.Parse(segmenArr[i]);
                    JobExportToTxt(segmenId, period, false); //call sp
                }

            }
            else if (fileType == (int)ExportFileTypes.EXPORTTEXTPARTIAL) //export text partial
            {
                for (var i = 0; i < segmenArr.Length; i++)
                {
                    var segmenId = int.Parse(segmenArr[i]);
                    JobExportToTxt(segmenId, period, true); //call sp
                }
            }
        }

        public void ExportTemplateFile(int segmenId, int year, int month, int fileType)
        {
            // Only the segment id, year and month reach SegmenRepository.GenerateFileExcel.
            SegmenRepository.GenerateFileExcel(_repository, segmenId, year, month);
        }

        /// <summary>
        /// Returns no data rows, only the decorated column list for the segment and period.
        /// GetDataReport is not called at all.
        /// </summary>
        public Data<DynamicDto> AddNewInlineReport(int segmenId, int year, int month)
        {
            var entity = new Data<DynamicDto>();
            var column = _customStoredProcedures.GetListSegmenColumn(segmenId, year, month).ToList();

            // Content, Data and Column are created here because this result does not come from the
            // stored procedure. Column is replaced by the decorated list further down.
            entity.Content = new DynamicDto();
            entity.Content.Data = new List<dynamic>();
            entity.Content.Column = new List<dynamic>();

            column.ForEach(o =>
            {
                //GET Reference By Category
                List<ColumnReference> references = _repository.GetRepository<Reference>().Queryable()
                    .Where(r => r.Category.Equals(o.ReferenceCategory))
                    .Select(rc => new ColumnReference
                    {
                        Code = rc.Code,
                        Description = rc.Description
                    }).ToList();

                o.Category = new Category
                {
                    Name = o.ReferenceCategory,
                    References = references
                };
            });

            entity.Content.Column = column;

            return entity;
        }

        public Task<int> DeleteDataReportItem(int segmenId, int dataId, int period, int processBy)
        {
            return _customStoredProcedures.DeleteDataReportItem(segmenId, dataId, period, processBy);
        }

        public Data<DataPartial> GetDataPartial(int companyId, int pageNumber, int pageSize, int period)
        {
            return _customStoredProcedures.GetDataPartial(companyId, pageNumber, pageSize, period);
        }

        /// <summary>
        /// All import arguments, including the start row, the CIF column position and the delimiter
        /// id, are passed unchanged to the stored-procedure wrapper.
        /// </summary>
        public Task<int> ImportPartialReport(int startRow, int columnCIF, int processBy, string fileName, int delimiterId)
        {
            return _customStoredProcedures.ImportPartialReport(startRow, columnCIF, processBy, fileName, delimiterId);
        }

        public Task<int> ClearDataPartial(string noCIFDebitur, int period)
        {
            return _customStoredProcedures.ClearDataPartial(noCIFDebitur, period);
        }

        public ReplacementQuery BuildDataReplacementQuery(ReplacementQuery entity)
        {
            return _customStoredProcedures.BuildDataReplacementQuery(entity);
        }

        public ReplacementQuery TestDataReplacementQuery(ReplacementQuery entity)
        {
            return _customStoredProcedures.TestDataReplacementQuery(entity);
        }

        public void SetNoActiveReplacement(IEnumerable<SegmenDetail> entities)
        {
            // The given details are handed as a whole to SegmenRepository.SetNoActiveReplacement
            // with the detail repository.
            SegmenRepository.SetNoActiveReplacement(_repositorySegmenDetail, entities);
        }

        public SegmenFeedingHistory GetSegmenFeedingHistory(int segmenId, int year, int month)
        {
            // Builds the yyyyMM period from the year and month as in BackupDataReport.
            var period = int.Parse(year + month.ToString().PadLeft(2, '0'));

            if (IsSegmenSummary(segmenId))
            {
                // For a summary segment, the requested month is ignored and the segment's latest
                // period is used instead. Max(...).Value then requires that the segment has at
                // least one history row.
                period = _repository.GetRepository<SegmenFeedingHistory>().Queryable().Where(o => o.SegmenId == segmenId).Max(x => x.Period).Value;
            }

            return _repository.GetRepository<SegmenFeedingHistory>().Queryable().FirstOrDefault(o => o.SegmenId == segmenId && o.Period == period);
        }

        public IEnumerable<SegmenFeedingHistory> GetListSegmenFeedingHistory()
        {
            // The latest period over all segments. Every history row of that period is returned,
            // as a deferred query.
            var period = _repository.GetRepository<SegmenFeedingHistory>().Queryable().Max(x => x.Period).Value;

            return _repository.GetRepository<SegmenFeedingHistory>().Queryable().Where(o => o.Period == period);
        }

        public void MultipleDownload(FileDownload fileDownload)
        {
            SegmenRepository.MultipleDownload(_repository, fileDownload);
        }

        /// <summary>
        /// Text exports run right away, one stored-procedure call per segment. Any other extension
        /// builds one watcher parameter string per segment.
        /// </summary>
        public void ExportFromMultipleDownload(FileDownload fileDownload)
        {
            var pathApp = AppConfigRepository.FindByName(_repositoryAppConfig, AppConfigs.APP_ECSREPORT);
            List <string> lstParams = new List <string>();

            var segmens = fileDownload.SegmenIds.Split(',');
            for (var i = 0; i < segmens.Length; i++)
            {
                var segmenId = segmens[i];
                if (fileDownload.ExtensionType == (int)ExportFileTypes.EXPORTTEXT)
                {
                    _customStoredProcedures.JobExportToTxt(int.Parse(segmenId), fileDownload.Period,false); //call sp
                }
                else
                {
                    // The period is split into its digits. Example: 202403 gives year 2024 and
                    // month 3.
                    var arrDate = fileDownload.Period.ToString().ToCharArray();
                    var year = int.Parse($"{arrDate[0]}{arrDate[1]}{arrDate[2]}{arrDate[3]}");
                    var month = int.Parse($"{arrDate[4]}{arrDate[5]}");

                    // Builds the pipe-separated watcher parameter: segment id, year, month and
                    // user id in fields 0 to 3, an empty field 4, then company id in field 5.
                    var parameter = $"{segmenId}|{year}|{month}|{fileDownload.UserId}||{fileDownload.CompanyId}";
                    lstParams.Add(parameter);
                }
            }

            // Parameter strings are built for every non-text extension, but a watcher file is
            // created only for the Excel extension.
            if (fileDownload.ExtensionType == (int)ExportFileTypes.EXPORTEXCEL)
            {
                FileWatcher.Create(new FileWatcherModel(lstParams.ToArray(), pathApp), WatcherTypeEnum.Export);
            }
        }

        /// <summary>
        /// Returns false when the segment does not exist or its IsSummary flag is null. Only a
        /// stored true counts as a summary segment.
        /// </summary>
        private bool IsSegmenSummary(int segmenId)
        {
            var segmen = _repository.Queryable().FirstOrDefault(o => o.SegmenId == segmenId);

            if (segmen == null) return false;

            return segmen.IsSummary != null && segmen.IsSummary.Value;
        }

        /// <summary>
        /// Records queued text exports. Unlike the Excel and backup notifications, the
        /// JobNotification row is chosen by companyId. JobFileTextCount goes up by one per id, and
        /// each segment's text status for the period becomes "Exporting".
        /// </summary>
        public void InsertNotification(string segmenIds, int year, int month, int processBy, bool isPartial, int companyId)
        {
            var period = int.Parse(year + month.ToString().PadLeft(2, '0'));

            var jobNotif = _repositoryJobNotification.Queryable().FirstOrDefault(o => o.CompanyId == companyId);

            foreach (var segmenId in segmenIds.Split(','))
            {
                var id = int.Parse(segmenId);
                jobNotif.JobFileTextCount = jobNotif.JobFileTextCount + 1;

                var dfh = _repositorySegmenFeedingHistory.Queryable()
                        .FirstOrDefault(o => o.SegmenId == id && o.Period == period);

                if (isPartial)
                    dfh.FileTextPartialStatus = "Exporting";
                else
                    dfh.FileTextStatus = "Exporting";

                _repositorySegmenFeedingHistory.Update(dfh);
            }

            _repositoryJobNotification.Update(jobNotif);
        }

        public void ImportPartialFeedback(string fileName, int userId, int companyId)
        {
            _customStoredProcedures.ImportPartialFeedback(fileName, userId, companyId);
        }

        /// <summary>
        /// Each file is imported in turn through ImportPartialFeedback, with the same user and
        /// company for all of them.
        /// </summary>
        public void ImportPartialOJKReport(IEnumerable<OJKFileReport> entities, int userId, int companyId)
        {
            foreach (var entity in entities)
            {
                ImportPartialFeedback(entity.FileName, userId, companyId);
            }
        }

        public IEnumerable<ImportMappingExcelResultModel> ImportTemplateMappingTable(string fileName, int dataSourceId, int processBy)
        {
            return _customStoredProcedures.ImportTemplateMappingTable(fileName, dataSourceId, processBy);
        }

        public bool IsExistArchive(int companyId, int period, int segmenId)
        {
            return _customStoredProcedures.IsExistArchive(companyId, period, segmenId);
        }

        public DynamicDto GetDataArchiveById(int companyId, int segmenId, int year, int month, int rowId)
        {
            // The row id is negated before the item lookup, so 15 becomes -15. GetDataReportItem
            // makes the same call with the id unchanged for a live row.
            return _customStoredProcedures.GetDataReportItem(segmenId, year, month, (rowId * -1));
        }

        public string EndDayOfPeriodReporting()
        {
            return _customStoredProcedures.EndDayOfPeriodReporting();
        }

        /// <summary>
        /// Marks one report row with the data-operation value "X" and submits it as a correction.
        /// The row is turned into a quoted, pipe-joined string and passed to CorrectionDataReport
        /// for the same period.
        /// </summary>
        public Task<int> SetOperationD(int segmenId, int period, int dataId, int processBy)
        {
            var strDataString = PopulateDataForSetOperationD(segmenId, period, dataId);
            return CorrectionDataReport(segmenId, strDataString, processBy, period);
        }

        public string PopulateDataForSetOperationD(int segmenId, int period, int dataId)
        {
            // The yyyyMM period is split as in GetYears: 202403 gives year 2024 and month 3.
            var arrDate = period.ToString().ToCharArray();
            var year = int.Parse(period.ToString().Substring(0, 4));
            var month = int.Parse(arrDate[4].ToString() + arrDate[5]);
            var result = _customStoredProcedures.GetDataReportItem(segmenId, year, month, dataId);
            // The first data row is used as a list of cell values whose positions match
            // result.Column.
            var data = (IList)result.Data.FirstOrDefault();
            var column = result.Column.ToList();

            // The column to change is named by the first DefaultSegmenDetail with IsDataOperation
            // set. The name is matched without regard to case by upper-casing both sides.
            var operationD = _repository.GetRepository<DefaultSegmenDetail>().Queryable().FirstOrDefault(o => o.IsDataOperation.Value == true); //constant operation delete
            var columnOperationIndex = column.FindIndex(o => o.ToUpper() == operationD.ColumnName.ToUpper());
            data[columnOperationIndex] = "X";

            var strData = new List<string>();

            for (var i = 0; i < data.Count; i++)
            {
                strData.Add(data[i].ToString());
            }

            // Each value is wrapped in single quotes and joined with |. Example: values a, X and c
            // give 'a'|'X'|'c'.
            return $"'{string.Join("'|'", strData)}'";
        }

        public void DeleteColumns(Segmen segmen)
        {
            SegmenRepository.DeleteColumns(_repository, segmen);
        }

        /// <summary>
        /// The year is the first four digits of the period and the month is period % 100. Example:
        /// 202403 gives 2024 and 3. These pick the column set, while the stored procedure gets the
        /// whole period.
        /// </summary>
        public Data<DynamicDto> GetListDataInformation(int segmenId, int period, string type, int pageNumber, int pageSize) {
            var year = Convert.ToInt32(period.ToString().Substring(0,4));
            var month = period % 100;

            var entity = _customStoredProcedures.GetListDataInformation(segmenId, period, type, pageNumber, pageSize);
            var columns = _customStoredProcedures.GetListSegmenColumn(segmenId, year, month).ToList();

            columns.ForEach(o =>
            {
                //GET Reference By Category
                List<ColumnReference> references = _repository.GetRepository<Reference>().Queryable()
                    .Where(r => r.Category.Equals(o.ReferenceCategory))
                    .Select(rc => new ColumnReference
                    {
                        Code = rc.Code, Description = rc.Description
                    }).ToList();

                o.Category = new Category
                {
                    Name = o.ReferenceCategory, References = references
                };
            });

            entity.Content.Column = columns;

            return entity;
        }

        public DataTable GetListMessageDataPartialFeedback(int segmenId)
        {
            return _customStoredProcedures.GetListMessageDataPartialFeedback(segmenId);
        }

        public string GenerateFileExcelDataPartialFeedbackMessage(int segmenId)
        {
            var data = GetListMessageDataPartialFeedback(segmenId);
            // Reads the message table first, then passes it with the segment to the repository
            // helper, whose string result is returned.
            return SegmenRepository.GenerateFileExcelDataPartialFeedbackMessage(_repository, segmenId, data);
        }

        /// <summary>
        /// Type 0 selects "N" and any other value selects "P". Rows are requested from row 1, and
        /// the segment's pending count is passed as the limit argument.
        /// </summary>
        public string GenerateFileExcelDetailInformation(int segmenId, int period, int type)
        {
            var typeStr = type == 0 ? "N" : "P";
            var startRow = 1;
            var limitFasilitasPending = FindCountFasilitasPending(segmenId, period);
            DataTable data = _customStoredProcedures.GetListExcelDataInformation(segmenId, period, typeStr, startRow, limitFasilitasPending.TotalCount);
            return SegmenRepository.GenerateFileExcelExcelDataInformation(_repository, segmenId, data);
        }

        /// <summary>
        /// Finds how many pending rows belong to this segment in the period's CIF debtor
        /// calculation and wraps the count in a Paging value. Only TotalCount is used by
        /// GenerateFileExcelDetailInformation.
        /// </summary>
        private Paging FindCountFasilitasPending(int segmenId, int period)
        {
            // The rows-per-page setting is needed only for TotalPages. int.Parse throws if the
            // setting is not numeric.
            var limit = AppConfigRepository.FindByName(_repositoryAppConfig, AppConfigs.APP_ECSREPORT_ROWPERPAGE);
            int pageLimit = int.Parse(limit);

            var segmen = _repository.Find(segmenId);
            var result = new List<dynamic>();
            var columnNames = new List<string>();

            // The calculation is requested with 0 as its first argument. Its columns and rows are
            // positional, so the Pending and Code columns are found by name.
            var calculation = _customStoredProcedures.GetCalculationCIFDebitur(0, period);
            columnNames = calculation.Content.Column;
            result = calculation.Content.Data;

            var columnPendingIndex = columnNames.FindIndex(o => o == "Pending");
            var columnCodeIndex = columnNames.FindIndex(o => o == "Code");

            int rowIndex = 0;
            var index = 0;
            // Scans every row and keeps the index of the last row whose Code equals the segment's
            // code. If no row matches, rowIndex stays 0 and the first row's pending count is used.
            result.ForEach(o =>
            {
                var collection = ((IEnumerable)o).Cast<object>().ToList();
                var rowName = collection[columnCodeIndex].ToString();
                if (rowName == segmen.Code)
                {
                    rowIndex = index;
                }
                index++;
            });

            var total = ((IEnumerable)result[rowIndex]).Cast<object>().ToList();


            var totalCountString = total[columnPendingIndex].ToString();
            var totalCount = int.Parse(totalCountString);

            // Example: 45 pending rows with 20 rows per page gives TotalPages = Ceiling(2.25) = 3.
            var paging = new Paging
            {
                CurrentPage = 1,
                TotalCount = totalCount,
                TotalPages = (int)Math.Ceiling((double) totalCount / pageLimit)
            };

            return paging;
        }

        public void PublishSegmenRuleValidation(int segmenId)
        {
            _customStoredProcedures.PublishSegmenRuleValidation(segmenId);
        }

        /// <summary>
        /// Closes an export job. It lowers the matching counter on the company's JobNotification,
        /// never below 0, and sets the status for the latest period to "Export". The period is the
        /// maximum over all feeding-history rows, not only this segment's rows.
        /// </summary>
        public void UpdateStatusProcessExport(int segmenId, string type)
        {
            var segmen = _repository.GetRepository<Segmen>().Queryable().FirstOrDefault(o => o.SegmenId == segmenId);

            var period = _repositorySegmenFeedingHistory.Queryable().Max(o => o.Period);

            var jobNotif = _repositoryJobNotification.Queryable().FirstOrDefault(o => o.CompanyId == segmen.CompanyId);
            var dfh = _repositorySegmenFeedingHistory.Queryable().FirstOrDefault(o => o.SegmenId == segmenId && o.Period == period);

            // An unknown type string changes nothing, but both rows are still passed to Update
            // below.
            switch (type)
            {
                case "FileExcelStatus":
                    jobNotif.JobFileExcelCount = jobNotif.JobFileExcelCount == 0 ? 0 : jobNotif.JobFileExcelCount - 1;
                    dfh.FileExcelStatus = "Export";
                    break;
                case "FileExcelErrorStatus":
                    jobNotif.JobFileExcelErrorCount = jobNotif.JobFileExcelErrorCount == 0 ? 0 : jobNotif.JobFileExcelErrorCount - 1;
                    dfh.FileExcelErrorStatus = "Export";
                    break;
                // Partial Excel exports share JobFileExcelCount with full ones, just as
                // NotifyExportExcel counts both there when they are queued.
                case "FileExcelPartialStatus":
                    jobNotif.JobFileExcelCount = jobNotif.JobFileExcelCount == 0 ? 0 : jobNotif.JobFileExcelCount - 1;
                    dfh.FileExcelPartialStatus = "Export";
                    break;
            }

            _repository.GetRepository<JobNotification>().Update(jobNotif);
            _repository.GetRepository<SegmenFeedingHistory>().Update(dfh);
        }
    }
}
