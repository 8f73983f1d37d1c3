using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Model.StoredProcedures.Util;
using MySqlConnector;
using SqlServerAgent;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System;

namespace DORDANOR.Selridex.Model.Context
{
    /// <summary>
    /// Feeding, generate (cleansing) and the database jobs, on the per-segment storage laid out at
    /// the top of SelridexEntities.Segmen.cs. Each stage of a segment's period has a status column
    /// of its SegmenFeedingHistory row and a counter of the company's APP.JobNotification row
    /// (Stages); a run sets the busy status and raises the counter, and ends with "Success" (the
    /// text export "Exported", the archive "Archived") or "Failed" and the counter lowered (never
    /// below 0); an error is recorded in TransactionLog with Module "Feeding" or "Generate" and
    /// Evidence naming the segment and period.
    /// KillProccessJob sets "Killed". The jobs run on the SQL Server Agent stand-in (stubs/).
    /// </summary>
    public partial class SelridexEntities : IJob
    {
        /// <summary>
        /// By the jobType of KillProccessJob (the columns of JobQueue), and the partial validation
        /// and the Excel correction: the status column, the counter, the busy status and the
        /// TransactionLog module of its errors.
        /// </summary>
        private static readonly Dictionary<string, string[]> Stages = new Dictionary<string, string[]>
        {
            ["Feeding"] = new[] { "FeedingStatus", "JobFeedingCount", "Running", "Feeding" },
            ["Cleansing"] = new[] { "GenerateStatus", "JobGenerateCount", "Running", "Generate" },
            ["Validation"] = new[] { "ValidationStatus", "JobValidationCount", "Running", "Validation" },
            ["ValidationPartial"] = new[] { "ValidationPartialStatus", "JobValidationCount", "Running", "Validation" },
            ["ExportToTxt"] = new[] { "FileTextStatus", "JobFileTextCount", "Exporting", "Export" },
            ["Archive"] = new[] { "ArchiveStatus", "JobArchiveCount", "Archiving", "Archive" },
            ["UploadExcel"] = new[] { "UploadExcelStatus", "JobUploadExcelCount", "Running", "Report" },
        };

        /// <summary>
        /// Starts the SQL Server Agent stand-in with the jobs that CreateJob gave it (their Job rows
        /// keep them across restarts). The application starts it (Global.asax).
        /// </summary>
        public static void StartJobAgent()
        {
            using (var context = new SelridexEntities())
                foreach (var job in context.Job.AsNoTracking().Where(o => o.JobGuid != null).ToList())
                    Agent.AddJob(job.JobGuid.Value, Schedule(job));
            Agent.Start(RunJob);
        }

        /// <summary>
        /// Starts the job on the agent as the user processBy and returns when it has run.
        /// </summary>
        public async Task<int> ExecuteJob(int jobId, int? processBy)
        {
            var jobGuid = Job.Where(o => o.JobId == jobId).Select(o => o.JobGuid).Single();
            this.Execute("UPDATE `dbo`.`Job` SET `LastRunBy` = @p1 WHERE `JobId` = @p0", jobId, processBy);
            await Agent.StartJob(jobGuid ?? Guid.Empty, processBy);
            return 1;
        }

        /// <summary>
        /// Removes the job from the agent with its run history, and its steps and segment links so
        /// that the Job row can be deleted.
        /// </summary>
        public Task<int> DeleteJob(int jobId)
        {
            var jobGuid = Job.Where(o => o.JobId == jobId).Select(o => o.JobGuid).Single();
            if (jobGuid != null)
                Agent.DeleteJob(jobGuid.Value);
            return Task.FromResult(this.Execute("DELETE FROM `dbo`.`JobMonitoring` WHERE `JobGuid` = @p0;"
                + " DELETE FROM `dbo`.`JobStep` WHERE `JobId` = @p1; UPDATE `dbo`.`Segmen` SET `JobId` = NULL WHERE `JobId` = @p1",
                jobGuid?.ToString(), jobId));
        }

        /// <summary>
        /// Gives the job and its steps their Guids when they have none, and adds the job to the
        /// agent with the schedule its fields describe (replacing the one it had).
        /// </summary>
        public Task<int> CreateJob(int? jobId)
        {
            var job = Job.AsNoTracking().Single(o => o.JobId == jobId);
            job.JobGuid = job.JobGuid ?? Guid.NewGuid();
            var count = this.Execute("UPDATE `dbo`.`Job` SET `JobGuid` = @p1 WHERE `JobId` = @p0;"
                + " UPDATE `dbo`.`JobStep` SET `JobStepGuid` = UUID() WHERE `JobId` = @p0 AND `JobStepGuid` IS NULL", jobId, job.JobGuid.ToString());
            Agent.AddJob(job.JobGuid.Value, Schedule(job));
            return Task.FromResult(count);
        }

        public void FeedingDataManual(int? segmenId, int? processBy, int? period)
        {
            Feed(segmenId, processBy, period, "Manual");
        }

        public void MultipleFeedingData(int? segmenId, int? processBy, int? period)
        {
            Feed(segmenId, processBy, period, "Manual");
        }

        /// <summary>
        /// A page of the company's active, published segments by SegmenId, each with the
        /// SegmenFeedingHistory row it changed last: its feeding status (with the error when it
        /// failed), generate status, archive and who changed it when.
        /// </summary>
        public Data<DataFeeding> GetListDataFeeding(int? companyId, int pageNumber, int pageSize)
        {
            var segmens = Segmen.AsNoTracking().Where(o => o.CompanyId == companyId && o.IsActive == true && o.IsPublished);
            var count = segmens.Count();
            var page = segmens.OrderBy(o => o.SegmenId).Skip(pageSize * (pageNumber - 1)).Take(pageSize).ToList();
            var ids = page.Select(o => (int?)o.SegmenId).ToList();
            var histories = SegmenFeedingHistory.AsNoTracking().Where(o => ids.Contains(o.SegmenId)).ToList();
            var content = page.Select(s =>
            {
                var h = histories.Where(o => o.SegmenId == s.SegmenId).OrderByDescending(o => o.ModifiedDate).FirstOrDefault() ?? new SegmenFeedingHistory();
                var evidence = Evidence(s.SegmenId, h.Period);
                return new DataFeeding
                {
                    SegmenId = s.SegmenId, SegmenCode = s.Code, Name = s.Name, Status = h.FeedingStatus,
                    Message = h.FeedingStatus != "Failed" ? null : TransactionLog.Where(o => o.Module == "Feeding" && o.Evidence == evidence)
                        .OrderByDescending(o => o.ProcessDate).Select(o => o.ErrorMessage).FirstOrDefault(),
                    LastRunDate = h.ModifiedDate, LastRunBy = User.Where(o => o.UserId == h.ModifiedBy).Select(o => o.DisplayName ?? o.UserName).FirstOrDefault(),
                    GenerateStatus = h.GenerateStatus, IsArchived = h.ArchiveTable != null, IsSummary = s.IsSummary,
                };
            }).ToList();
            return new Data<DataFeeding>
            {
                Paging = new Paging { CurrentPage = pageNumber, TotalCount = count, TotalPages = (int)Math.Ceiling(count / (double)pageSize) },
                Content = content,
            };
        }

        public void GenerateDataReport(GenerateParam generateParam)
        {
            Generate(generateParam);
        }

        /// <summary>
        /// The periods of segments with a stage busy, with the status of each stage.
        /// </summary>
        public IEnumerable<JobQueue> GetListJobQueue()
        {
            return (from h in SegmenFeedingHistory
                    join s in Segmen on h.SegmenId equals (int?)s.SegmenId
                    where h.FeedingStatus == "Running" || h.GenerateStatus == "Running" || h.ValidationStatus == "Running"
                        || h.FileTextStatus == "Exporting" || h.ArchiveStatus == "Archiving"
                    orderby s.SegmenId, h.Period
                    select new JobQueue
                    {
                        SegmenId = s.SegmenId, Code = s.Code, Name = s.Name, Feeding = h.FeedingStatus, Cleansing = h.GenerateStatus,
                        Validation = h.ValidationStatus, ExportToTxt = h.FileTextStatus, Archive = h.ArchiveStatus,
                    }).ToList();
        }

        /// <summary>
        /// For each segment of the comma list, the periods where the stage jobType is busy get
        /// "Killed", and the counter comes down by as many.
        /// </summary>
        public void KillProccessJob(string segmenIds, string jobType)
        {
            var stage = Stages[jobType];
            var ids = segmenIds.Split(',').Select(int.Parse).ToList();
            foreach (var segmen in Segmen.AsNoTracking().Where(o => ids.Contains(o.SegmenId)).ToList())
                Count(segmen, stage, -this.Execute("UPDATE `dbo`.`SegmenFeedingHistory` SET " + ReportTable.Quote(stage[0]) + " = 'Killed'"
                    + " WHERE `SegmenId` = @p0 AND " + ReportTable.Quote(stage[0]) + " = @p1", segmen.SegmenId, stage[2]));
        }

        /// <summary>
        /// Replaces the period's rows of the segment's report table (none: the current reporting
        /// period) with the rows of the source table of its first mapped column (by Sequence): a
        /// table of a database source, or a file of a CSV source's folder. The columns of the
        /// published version mapped to that table take the values of their SourceColumnName, the
        /// others their DefaultValue; then the active replacements (ReplaceQuery) are applied. The
        /// rows replaced become the period's previous data version. Returns the error, if any.
        /// </summary>
        private string Feed(int? segmenId, int? processBy, int? period, string feedingType)
        {
            var p = period ?? int.Parse(EndDayOfPeriodReporting());
            Segmen segmen = null;
            string query = null, error = null;
            try
            {
                segmen = Segmen.AsNoTracking().Single(o => o.SegmenId == segmenId);
                // The segment's period changes here when it has no SegmenFeedingHistory row of this
                // period or a later one yet (decided before SetStatus adds the period's row).
                var changes = !SegmenFeedingHistory.Any(o => o.SegmenId == segmen.SegmenId && o.Period >= p);
                SetStatus(segmen, p, Stages["Feeding"], "Running", processBy);
                if (changes)
                    CopyRepositoryOfPreviousPeriod(segmen.SegmenId, p);
                var columns = this.PeriodColumns(segmen.SegmenId, 0);
                var first = columns.First(o => o.DataSourceId != null && !string.IsNullOrEmpty(o.SourceTableName));
                var mapped = columns.Where(o => o.DataSourceId == first.DataSourceId && o.SourceTableName == first.SourceTableName && !string.IsNullOrEmpty(o.SourceColumnName)).ToList();
                var source = DataSource.AsNoTracking().Single(o => o.DataSourceId == first.DataSourceId);
                var rows = ReadSource(source, first.SourceTableName, mapped, ref query)
                    .Select(row => columns.Select(c => mapped.Contains(c) ? row[mapped.IndexOf(c)] : c.DefaultValue).ToArray()).ToList();

                var table = ReportTable.Name(segmen);
                using (var transaction = Database.BeginTransaction())
                {
                    WriteDataVersion(segmen, p, processBy, () =>
                    {
                        this.Execute(query = "DELETE FROM " + table + " WHERE `Period` = @p0", p);
                        var insert = "INSERT INTO " + table + " (`Period`" + string.Concat(columns.Select(c => ", " + ReportTable.Quote(c.ColumnName))) + ") VALUES ";
                        for (var i = 0; i < rows.Count; i += 500)
                        {
                            var values = new List<object> { p };
                            var tuples = rows.Skip(i).Take(500).Select(row => "(@p0" + string.Concat(row.Select(v =>
                            {
                                values.Add(v);
                                return ", @p" + (values.Count - 1);
                            })) + ")").ToList();
                            this.Execute(query = insert + string.Join(", ", tuples), values.ToArray());
                        }
                        foreach (var c in columns.Where(o => o.IsReplaceActive == true && !string.IsNullOrEmpty(o.ReplaceQuery)))
                            this.Execute(query = "UPDATE " + table + " SET " + ReportTable.Quote(c.ColumnName) + " = (" + c.ReplaceQuery + ") WHERE `Period` = @p0", p);
                    });
                    this.Execute("UPDATE `dbo`.`SegmenFeedingHistory` SET `FeedingType` = @p2, `TotalRowSource` = @p3, `TotalRowDestination` = @p3, `TableSource` = @p4,"
                        + " `TableUsed` = @p5, `VersionUsed` = @p6 WHERE `SegmenId` = @p0 AND `Period` = @p1",
                        segmen.SegmenId, p, feedingType, rows.Count, first.SourceTableName, segmen.TableName, segmen.Version);
                    transaction.Commit();
                }
            }
            catch (Exception e)
            {
                error = LogError("Feeding", "FeedingDataManual", segmenId, p, e, query, processBy);
            }
            return Finish(segmen, p, Stages["Feeding"], error, processBy);
        }

        /// <summary>
        /// The rows of the table (or CSV file) of the source: per row the values of the columns'
        /// SourceColumnName, as text.
        /// </summary>
        private List<string[]> ReadSource(DataSource source, string table, List<SegmenDetail> columns, ref string query)
        {
            if (source.Type == "CSV")
            {
                query = Path.Combine(source.Path, table);
                var lines = ReadCsv(query, source.DelimiterId, source.FirstRow) ?? throw new FileNotFoundException("There is no file " + query, query);
                var names = lines.First().Select(o => o.Trim()).ToList();
                var index = columns.Select(c => names.FindIndex(o => o.Equals(c.SourceColumnName, StringComparison.OrdinalIgnoreCase))).ToList();
                if (index.Contains(-1))
                    throw new InvalidDataException("The file " + query + " has no column " + columns[index.IndexOf(-1)].SourceColumnName);
                return lines.Skip(1).Where(o => o.Length > 1 || o[0].Length > 0).Select(o => index.Select(i => i < o.Length ? o[i] : null).ToArray()).ToList();
            }
            query = "SELECT " + string.Join(", ", columns.Select(c => "CAST(" + ReportTable.Quote(c.SourceColumnName) + " AS CHAR)")) + " FROM " + ReportTable.Quote(table);
            using (var connection = OpenSource(source))
            using (var command = new MySqlCommand(query, connection))
                return Rows(command);
        }

        /// <summary>
        /// Cleanses the period's rows of the segment in place, in the columns of the version that
        /// the period used: from the title columns the company's Title codes (words, a trailing
        /// comma aside); from the regex columns what their Regex matches; in the data-type columns
        /// spaces around the value, in a "Numeric" column all but digits, '.' and '-', a "Date"
        /// value rewritten in the ColumnFormat (yyyyMMdd without one), and then what is past the
        /// Length. With IsEnableMandatory an empty "M" (MCO) value takes the DefaultValue; with
        /// IsEnablePK a row whose primary-key values an earlier row (by Id) has is deleted.
        /// Returns the error, if any.
        /// </summary>
        private string Generate(GenerateParam param)
        {
            Segmen segmen = null;
            string query = null, error = null;
            try
            {
                segmen = Segmen.AsNoTracking().Single(o => o.SegmenId == param.SegmenId);
                SetStatus(segmen, param.Period, Stages["Cleansing"], "Running", param.ProcessBy);
                var columns = this.PeriodColumns(segmen.SegmenId, param.Period);
                var titles = new HashSet<string>(Title.Where(o => o.CompanyId == segmen.CompanyId).Select(o => o.Code).ToList(), StringComparer.OrdinalIgnoreCase);
                var dataTypes = Ids(param.IsEnableDataType, param.DataTypeSegmenDetailId);
                var regexes = Ids(param.IsEnableRegex, param.RegexSegmenDetailId);
                var titled = Ids(param.IsEnableTitle, param.TitleSegmenDetailId);
                var keys = columns.Select((c, i) => c.IsPrimaryKey == true && param.IsEnablePK ? i : -1).Where(i => i >= 0).ToList();
                var table = ReportTable.Name(segmen);
                List<string[]> rows;
                using (var command = this.Command(query = "SELECT `Id`" + string.Concat(columns.Select(c => ", " + ReportTable.Quote(c.ColumnName)))
                    + " FROM " + table + " WHERE `Period` = @p0 ORDER BY `Id`", param.Period))
                    rows = Rows(command);
                var seen = new HashSet<string>();
                using (var transaction = Database.BeginTransaction())
                {
                    foreach (var row in rows)
                    {
                        var values = columns.Select((c, i) =>
                        {
                            var value = row[i + 1];
                            if (value != null && titled.Contains(c.SegmenDetailId))
                                value = string.Join(" ", value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Where(w => !titles.Contains(w.TrimEnd(',')))).Trim(',', ' ');
                            if (value != null && regexes.Contains(c.SegmenDetailId) && !string.IsNullOrEmpty(c.Regex))
                                value = Regex.Replace(value, c.Regex, "");
                            if (value != null && dataTypes.Contains(c.SegmenDetailId))
                                value = DataType(c, value.Trim());
                            return param.IsEnableMandatory && c.MCO == "M" && string.IsNullOrEmpty(value) && c.DefaultValue != null ? c.DefaultValue : value;
                        }).ToList();
                        if (keys.Any() && !seen.Add(string.Join("\u001f", keys.Select(i => values[i]))))
                        {
                            this.Execute(query = "DELETE FROM " + table + " WHERE `Id` = @p0", row[0]);
                            continue;
                        }
                        var changed = Enumerable.Range(0, columns.Count).Where(i => values[i] != row[i + 1]).ToList();
                        if (changed.Any())
                            this.Execute(query = "UPDATE " + table + " SET " + string.Join(", ", changed.Select(i => ReportTable.Quote(columns[i].ColumnName) + " = @p" + (i + 1)))
                                + " WHERE `Id` = @p0", new object[] { row[0] }.Concat(values).ToArray());
                    }
                    transaction.Commit();
                }
            }
            catch (Exception e)
            {
                error = LogError("Generate", "GenerateDataReport", param.SegmenId, param.Period, e, query, param.ProcessBy);
            }
            return Finish(segmen, param.Period, Stages["Cleansing"], error, param.ProcessBy);
        }

        private static string DataType(SegmenDetail column, string value)
        {
            if (string.Equals(column.ColumnType, "Numeric", StringComparison.OrdinalIgnoreCase))
                value = new string(value.Where(o => char.IsDigit(o) || o == '.' || o == '-').ToArray());
            else if (string.Equals(column.ColumnType, "Date", StringComparison.OrdinalIgnoreCase) && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                value = date.ToString(string.IsNullOrEmpty(column.ColumnFormat) ? "yyyyMMdd" : column.ColumnFormat, CultureInfo.InvariantCulture);
            return column.Length > 0 && value.Length > column.Length ? value.Substring(0, column.Length.Value) : value;
        }

        private static HashSet<int> Ids(bool enabled, string ids)
        {
            return new HashSet<int>(enabled && ids != null ? ids.Split(',').Where(o => o.Trim().Length > 0).Select(o => int.Parse(o.Trim())) : new int[0]);
        }

        private static List<string[]> Rows(DbCommand command)
        {
            var rows = new List<string[]>();
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                    rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture)).ToArray());
            return rows;
        }

        private static string Evidence(int? segmenId, int? period)
        {
            return "SegmenId " + segmenId + (period == null ? "" : ", Period " + period);
        }

        private string LogError(string module, string action, int? segmenId, int? period, Exception e, string query, int? processBy)
        {
            this.Execute("INSERT INTO `dbo`.`TransactionLog` (`Module`, `Action`, `Evidence`, `ErrorMessage`, `FailedQuery`, `ProcessBy`, `ProcessDate`)"
                + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, NOW(3))", module, action, Evidence(segmenId, period), e.Message, query, processBy);
            return e.Message;
        }

        /// <summary>
        /// Sets the stage's status on the period's SegmenFeedingHistory row (added when the period
        /// has none) and moves the stage's counter by count.
        /// </summary>
        private void SetStatus(Segmen segmen, int period, string[] stage, string status, int? processBy, int count = 1)
        {
            var set = ReportTable.Quote(stage[0]) + " = @p2, `ModifiedBy` = @p3, `ModifiedDate` = NOW(3)";
            if (this.Execute("UPDATE `dbo`.`SegmenFeedingHistory` SET " + set + " WHERE `SegmenId` = @p0 AND `Period` = @p1", segmen.SegmenId, period, status, processBy) == 0)
                this.Execute("INSERT INTO `dbo`.`SegmenFeedingHistory` SET `SegmenId` = @p0, `Period` = @p1, " + set, segmen.SegmenId, period, status, processBy);
            Count(segmen, stage, count);
        }

        /// <summary>
        /// Sets the final status ("Success" without an error, else "Failed") and lowers the counter.
        /// </summary>
        private string Finish(Segmen segmen, int period, string[] stage, string error, int? processBy)
        {
            if (segmen != null)
                SetStatus(segmen, period, stage, error == null ? "Success" : "Failed", processBy, -1);
            return error;
        }

        /// <summary>
        /// Moves the counter of the segment's company; the archive counter is the first row's, where
        /// NotifyBackupDataReport raises it and BackupDataReport lowers it.
        /// </summary>
        private void Count(Segmen segmen, string[] stage, int count)
        {
            var counter = ReportTable.Quote(stage[1]);
            this.Execute("UPDATE `APP`.`JobNotification` SET " + counter + " = GREATEST(" + counter + " + @p1, 0)"
                + (stage == Stages["Archive"] ? " ORDER BY `JobId` LIMIT 1" : " WHERE `CompanyId` = @p0"), segmen.CompanyId, count);
        }

        private static void RunJob(Guid jobGuid, int? startedBy)
        {
            using (var context = new SelridexEntities())
                context.RunJobSteps(jobGuid, startedBy);
        }

        /// <summary>
        /// Runs the job's enabled steps in Seq order on the job's period (PeriodData, yyyyMM; none:
        /// the current reporting period), as its owner when the schedule started it. A step does
        /// on its segment what its flags say: feeding, cleansing (generate with its column lists),
        /// validation, text export and housekeeping (the archive); for the last three it first does
        /// what their C# callers do (the busy status, the counter up). Each writes a JobMonitoring
        /// row: "Failed" with the error when it failed (those three catch their own errors: their
        /// stage's status "Failed" and TransactionLog tell), else "Succeeded".
        /// </summary>
        private void RunJobSteps(Guid jobGuid, int? startedBy)
        {
            var job = Job.AsNoTracking().FirstOrDefault(o => o.JobGuid == jobGuid);
            if (job == null)
                return;
            var processBy = startedBy ?? job.ModifiedBy ?? job.CreatedBy;
            var runBy = startedBy == null ? "Schedule" : User.Where(o => o.UserId == startedBy).Select(o => o.UserName).FirstOrDefault();
            var period = job.PeriodData ?? int.Parse(EndDayOfPeriodReporting());
            foreach (var step in JobStep.AsNoTracking().Where(o => o.JobId == job.JobId && o.IsEnabled == true).OrderBy(o => o.Seq).ToList())
            {
                var segmen = Segmen.AsNoTracking().Single(o => o.SegmenId == step.SegmenId);
                var work = new List<(string Name, Func<string> Run)>();
                if (step.IsFeeding == true)
                    work.Add(("Feeding", () => Feed(segmen.SegmenId, processBy, period, "Job")));
                if (new[] { step.LengthSegmenDetailId, step.RegexSegmenDetailId, step.TitleSegmenDetailId }.Any(o => !string.IsNullOrEmpty(o)))
                    work.Add(("Cleansing", () => Generate(new GenerateParam
                    {
                        SegmenId = segmen.SegmenId, Period = period, ProcessBy = processBy ?? 0,
                        IsEnableDataType = !string.IsNullOrEmpty(step.LengthSegmenDetailId), DataTypeSegmenDetailId = step.LengthSegmenDetailId,
                        IsEnableRegex = !string.IsNullOrEmpty(step.RegexSegmenDetailId), RegexSegmenDetailId = step.RegexSegmenDetailId,
                        IsEnableTitle = !string.IsNullOrEmpty(step.TitleSegmenDetailId), TitleSegmenDetailId = step.TitleSegmenDetailId,
                    })));
                if (step.IsValidate == true)
                    work.Add(("Validation", () => Begin(segmen, period, "Validation", processBy, () => ValidationProcess(segmen.SegmenId.ToString(), period, processBy ?? 0))));
                if (step.IsExportToTxt == true)
                    work.Add(("ExportToTxt", () => Begin(segmen, period, "ExportToTxt", processBy, () => JobExportToTxt(segmen.SegmenId, period, false))));
                if (step.IsHouseKeeping == true)
                    work.Add(("HouseKeeping", () => Begin(segmen, period, "Archive", processBy, () => BackupDataReport(segmen.SegmenId, period / 100, period % 100, processBy ?? 0))));
                foreach (var item in work)
                {
                    var start = DateTime.Now;
                    string error;
                    try
                    {
                        error = item.Run();
                    }
                    catch (Exception e)
                    {
                        error = e.GetType().Name + ": " + e.Message;
                    }
                    this.Execute("INSERT INTO `dbo`.`JobMonitoring` (`JobGuid`, `StepGuid`, `StepName`, `JobStepSeq`, `Start`, `Duration`, `ResultStatus`, `message`, `LastRunDate`, `LastRunBy`)"
                        + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, NOW(3), @p8)", jobGuid.ToString(), step.JobStepGuid?.ToString(), segmen.Code + " " + item.Name,
                        step.Seq ?? 0, start, (DateTime.Now - start).ToString(@"hh\:mm\:ss"), error == null ? "Succeeded" : "Failed", error, runBy);
                }
            }
        }

        /// <summary>
        /// Runs the procedure as its C# callers do; returns the newest error that it logged in
        /// TransactionLog when it left the stage's status "Failed", else null.
        /// </summary>
        private string Begin(Segmen segmen, int period, string stage, int? processBy, Action procedure)
        {
            var start = DateTime.Now;
            SetStatus(segmen, period, Stages[stage], Stages[stage][2], processBy);
            procedure();
            if (this.Scalar("SELECT " + ReportTable.Quote(Stages[stage][0]) + " FROM `dbo`.`SegmenFeedingHistory` WHERE `SegmenId` = @p0 AND `Period` = @p1", segmen.SegmenId, period) as string != "Failed")
                return null;
            return this.Scalar("SELECT `ErrorMessage` FROM `dbo`.`TransactionLog` WHERE `Module` = @p0 AND `ProcessDate` >= @p1 ORDER BY `TransactionLog` DESC LIMIT 1", Stages[stage][3], start) as string ?? "Failed";
        }

        /// <summary>
        /// Whether the job is due in a minute, as its fields describe it: never unless Status; Type
        /// "OneTime" at OneTimeOccurenceTime of the day OneTimeOccurenceDate; otherwise recurring,
        /// on the days from RecurringDurationStartDate (else the day it was created) to
        /// RecurringDurationEndDate (no end with RecurringIsDurationNoEndDate) that Period says:
        /// "Daily" every RecurringRecursEvery days, "Weekly" every RecurringRecursEvery weeks on
        /// the RecurringWeeklyDay days (names such as "Monday,Thursday"), "Monthly" every
        /// RecurringMonthlyOfEvery months on day RecurringMonthlyDay or else on the
        /// RecurringMonthlyTheWeek ("First" to "Fourth", "Last") RecurringMonthlyTheDay (a day's
        /// name); and on such a day at RecurringDailyFrequencyOccursOnceAt, or else every
        /// RecurringDailyFrequencyOccursEvery minutes from RecurringDailyFrequencyOccursEveryStartingAt
        /// to RecurringDailyFrequencyOccursEveryEndingAt.
        /// </summary>
        private static Func<DateTime, bool> Schedule(Job job)
        {
            Func<TimeSpan?, int> minutes = o => (int)(o ?? TimeSpan.Zero).TotalMinutes;
            if (job.Status != true)
                return minute => false;
            if (job.Type == "OneTime")
                return minute => minute.Date == job.OneTimeOccurenceDate?.Date && minutes(minute.TimeOfDay) == minutes(job.OneTimeOccurenceTime);
            var start = (job.RecurringDurationStartDate ?? job.CreatedDate ?? DateTime.Today).Date;
            var every = Math.Max(job.RecurringRecursEvery ?? 1, 1);
            var weeks = new[] { "First", "Second", "Third", "Fourth" };
            return minute =>
            {
                var day = minute.Date;
                if (day < start || (job.RecurringIsDurationNoEndDate != true && day > job.RecurringDurationEndDate))
                    return false;
                var name = day.DayOfWeek.ToString();
                var months = (day.Year - start.Year) * 12 + day.Month - start.Month;
                var onDay = job.Period == "Daily" ? (day - start).Days % every == 0
                    : job.Period == "Weekly" ? (job.RecurringWeeklyDay ?? "").Split(',').Any(o => o.Trim() == name) && (day - start.AddDays(-(int)start.DayOfWeek)).Days / 7 % every == 0
                    : job.Period == "Monthly" && months % Math.Max(job.RecurringMonthlyOfEvery ?? 1, 1) == 0 && (job.RecurringMonthlyDay != null ? day.Day == job.RecurringMonthlyDay
                        : name == job.RecurringMonthlyTheDay && (job.RecurringMonthlyTheWeek == "Last" ? day.AddDays(7).Month != day.Month : weeks[(day.Day - 1) / 7 % 4] == job.RecurringMonthlyTheWeek && day.Day <= 28));
                var now = minutes(minute.TimeOfDay);
                if (!onDay || job.RecurringDailyFrequencyOccursOnceAt != null)
                    return onDay && now == minutes(job.RecurringDailyFrequencyOccursOnceAt);
                var from = minutes(job.RecurringDailyFrequencyOccursEveryStartingAt);
                var to = job.RecurringDailyFrequencyOccursEveryEndingAt == null ? 24 * 60 : minutes(job.RecurringDailyFrequencyOccursEveryEndingAt);
                return now >= from && now <= to && (now - from) % Math.Max(job.RecurringDailyFrequencyOccursEvery ?? 1, 1) == 0;
            };
        }
    }
}
