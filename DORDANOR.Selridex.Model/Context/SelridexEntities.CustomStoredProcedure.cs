using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System;
using System.Linq;
using DORDANOR.Selridex.Model.StoredProcedures.Util;
using Repository.Pattern.Infrastructure;
using System.IO;
using OfficeOpenXml;

namespace DORDANOR.Selridex.Model.Context
{
    public partial class SelridexEntities : ICustomStoredProcedure
    {
        /// <summary>
        /// Makes the report table of the segment's published version and its companions (layout at
        /// the top of SelridexEntities.Segmen.cs), or adds to the existing ones the data columns they
        /// lack, each after its predecessor by Sequence; rows stay. An empty TableName is set first,
        /// from the company id and the code. Returns the number of columns added.
        /// </summary>
        public Task<int> GenerateTable(int? segmenId)
        {
            var segmen = Segmen.Single(o => o.SegmenId == segmenId);
            if (string.IsNullOrEmpty(segmen.TableName))
            {
                segmen.TableName = "Report_" + segmen.CompanyId + "_" + segmen.Code;
                segmen.ObjectState = ObjectState.Modified;
                SaveChanges();
            }
            var columns = this.PeriodColumns(segmen.SegmenId, 0).Select(o => o.ColumnName).ToList();
            var tables = new[]
            {
                // suffix, own columns and keys, the column the data columns follow (null: none)
                new[] { "", "`Id` BIGINT NOT NULL AUTO_INCREMENT, `Period` INT NOT NULL, PRIMARY KEY (`Id`), KEY (`Period`)", "Period" },
                new[] { ReportTable.Version, "`Id` BIGINT NOT NULL, `Period` INT NOT NULL, `Version` INT NOT NULL, PRIMARY KEY (`Id`, `Version`), KEY (`Period`, `Version`)", "Version" },
                new[] { ReportTable.Archive, "`Id` BIGINT NOT NULL, `Period` INT NOT NULL, PRIMARY KEY (`Id`), KEY (`Period`)", "Period" },
                new[] { ReportTable.Repository, "`Id` BIGINT NOT NULL AUTO_INCREMENT, PRIMARY KEY (`Id`)", "Id" },
                new[] { ReportTable.RepositoryPrevious, "`Id` BIGINT NOT NULL, `Period` INT NOT NULL, PRIMARY KEY (`Id`)", "Period" },
                new[] { ReportTable.Validation, "`Id` BIGINT NOT NULL, `Period` INT NOT NULL, `CIF` TEXT NULL, `FailedTechnical` INT NOT NULL DEFAULT 0, "
                    + "`FailedConditional` INT NOT NULL DEFAULT 0, `Warning` INT NOT NULL DEFAULT 0, `Type` CHAR(1) NOT NULL DEFAULT 'N', PRIMARY KEY (`Id`), KEY (`Period`)", null },
            };
            var added = 0;
            foreach (var table in tables)
            {
                var name = ReportTable.Name(segmen, table[0]);
                this.Execute("CREATE TABLE IF NOT EXISTS " + name + " (" + table[1] + ")");
                if (table[2] == null)
                    continue;
                var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                using (var command = this.Command("SELECT COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = 'dbo' AND TABLE_NAME = @p0", segmen.TableName + table[0]))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        existing.Add(reader.GetString(0));
                var after = table[2];
                var adds = new List<string>();
                foreach (var column in columns)
                {
                    if (existing.Add(column))
                        adds.Add("ADD COLUMN " + ReportTable.Quote(column) + " TEXT NULL AFTER " + ReportTable.Quote(after));
                    after = column;
                }
                if (adds.Any())
                    this.Execute("ALTER TABLE " + name + " " + string.Join(", ", adds));
                added += adds.Count;
            }
            return Task.FromResult(added);
        }

        /// <summary>
        /// Copies the Initial* template rows to the company with their keys remapped: delimiters,
        /// file-name headers with details, references, segments (a draft, version 0, made by the
        /// first Sys Admin user) with details, their conditionals with details; then adds the
        /// company's JobNotification row. A segment starts as POST odata/Segmen makes one: the
        /// DefaultSegmenDetail columns first (SegmenRepository.SaveNewSegmen), the template's after
        /// them, and its rule set (PublishSegmenRuleValidation).
        /// </summary>
        public Task<int> GenerateInitialData(int? companyId)
        {
            using (var transaction = Database.BeginTransaction())
            {
                var userId = Database.SqlQuery<int?>("SELECT MIN(UserId) FROM UserRole WHERE RoleId = 1").Single();
                foreach (var row in TemplateRows("SELECT InitialDelimiterId, Code FROM InitialDelimiter"))
                    CopyRow("INSERT INTO Delimiter (Code, CompanyId, CreatedDate) VALUES (@p0, @p1, NOW())", row[1], companyId);
                var headers = new Dictionary<object, long>();
                foreach (var row in TemplateRows("SELECT InitialFileNameHeaderId FROM InitialFileNameHeader"))
                    headers[row[0]] = CopyRow("INSERT INTO FileNameHeader (CompanyId, CreatedDate) VALUES (@p0, NOW())", companyId);
                foreach (var row in TemplateRows("SELECT InitialFileNameHeaderId, OtherReferenceId, [Order] FROM InitialFileNameHeaderDetail"))
                    CopyRow("INSERT INTO FileNameHeaderDetail (FileNameHeaderId, OtherReferenceId, [Order]) VALUES (@p0, @p1, @p2)", headers[row[0]], row[1], row[2]);
                foreach (var row in TemplateRows("SELECT Category, Code, Description FROM InitialReference"))
                    CopyRow("INSERT INTO Reference (Category, Code, Description, CompanyId, CreatedDate) VALUES (@p0, @p1, @p2, @p3, NOW())", row[0], row[1], row[2], companyId);
                var segmens = new Dictionary<object, long>();
                foreach (var row in TemplateRows("SELECT InitialSegmenId, Code, Name, ReportablePeriodId FROM InitialSegmen"))
                {
                    segmens[row[0]] = CopyRow("INSERT INTO Segmen (Code, Name, ReportablePeriodId, IsPublished, IsActive, Version, CompanyId, CreatedDate, CreatedBy) VALUES (@p0, @p1, @p2, 0, 1, 0, @p3, NOW(), @p4)",
                        row[1], row[2], row[3], companyId, userId);
                    this.Execute("INSERT INTO SegmenDetail (SegmenId, ColumnFormat, ColumnName, ColumnType, Description, IsDefault, IsPartialKeyColumn, IsPrimaryKey, IsReplaceActive, IsReported, "
                        + "Length, MCO, ReferenceCategory, Regex, Sequence, Version, CreatedDate, CreatedBy) SELECT @p0, ColumnFormat, ColumnName, ColumnType, Description, 1, 0, 0, 0, 1, "
                        + "Length, MCO, ReferenceCategory, Regex, ROW_NUMBER() OVER (ORDER BY DefaultSegmenDetailId), 0, NOW(), @p1 FROM DefaultSegmenDetail", segmens[row[0]], userId);
                }
                var details = new Dictionary<object, long>();
                foreach (var row in TemplateRows("SELECT InitialSegmenDetailId, InitialSegmenId, ColumnName, ColumnType, Length, MCO, Sequence + (SELECT COUNT(*) FROM DefaultSegmenDetail) FROM InitialSegmenDetail"))
                    details[row[0]] = CopyRow("INSERT INTO SegmenDetail (SegmenId, ColumnName, ColumnType, Length, MCO, Sequence, Version, CreatedDate, CreatedBy) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, 0, NOW(), @p6)",
                        segmens[row[1]], row[2], row[3], row[4], row[5], row[6], userId);
                var conditionals = new Dictionary<object, long>();
                foreach (var row in TemplateRows("SELECT InitialConditionalId, InitialSegmenDetailId, OperationId FROM InitialConditional"))
                    conditionals[row[0]] = CopyRow("INSERT INTO Conditional (SegmenDetailId, OperationId, IsActive) VALUES (@p0, @p1, 1)", details[row[1]], row[2]);
                foreach (var row in TemplateRows("SELECT InitialConditionalId, OperationId FROM InitialConditionalDetail"))
                    CopyRow("INSERT INTO ConditionalDetail (ConditionalId, OperationId) VALUES (@p0, @p1)", conditionals[row[0]], row[1]);
                foreach (var segmenId in segmens.Values)
                    PublishSegmenRuleValidation((int)segmenId);
                CopyRow("INSERT INTO APP.JobNotification (JobFeedingCount, JobFileExcelCount, JobFileTextCount, JobFileExcelErrorCount, JobValidationCount, JobGenerateCount, JobUploadExcelCount, JobArchiveCount, CompanyId) VALUES (0, 0, 0, 0, 0, 0, 0, 0, @p0)", companyId);
                transaction.Commit();
            }
            return Task.FromResult(1);
        }

        /// <summary>
        /// Deletes the company and every row scoped to it (its segments with what hangs on them,
        /// jobs, sources, delimiters, headers, groups, references, logs, users; link rows cascade)
        /// in one transaction, then drops its segments' report tables and their five companions.
        /// </summary>
        public Task<int> DeleteCompany(int? companyId)
        {
            const string segmens = "SELECT SegmenId FROM Segmen WHERE CompanyId = @p0";
            const string users = "SELECT UserId FROM [User] WHERE CompanyId = @p0";
            var statements = new[]
            {
                "DELETE FROM ConditionalDetail WHERE ConditionalId IN (SELECT ConditionalId FROM Conditional WHERE SegmenDetailId IN (SELECT SegmenDetailId FROM SegmenDetail WHERE SegmenId IN (" + segmens + ")))",
                "DELETE FROM Conditional WHERE SegmenDetailId IN (SELECT SegmenDetailId FROM SegmenDetail WHERE SegmenId IN (" + segmens + "))",
                "DELETE FROM SegmenValidationResultDetail WHERE SegmenValidationResultId IN (SELECT SegmenValidationResultId FROM SegmenValidationResult WHERE SegmenId IN (" + segmens + "))",
                "DELETE FROM SegmenValidationResult WHERE SegmenId IN (" + segmens + ")",
                "DELETE FROM SegmenFeedingHistory WHERE SegmenId IN (" + segmens + ")",
                "DELETE FROM SegmenFileHistory WHERE SegmenId IN (" + segmens + ")",
                "DELETE FROM SegmenVersionHistory WHERE SegmenId IN (" + segmens + ")",
                "DELETE FROM TransactionLogRepository WHERE SegmenId IN (" + segmens + ")",
                "DELETE FROM DataPartialDetail WHERE SegmenId IN (" + segmens + ") OR DataPartialId IN (SELECT DataPartialId FROM DataPartial WHERE CreatedBy IN (" + users + "))",
                "DELETE FROM DataPartial WHERE CreatedBy IN (" + users + ")",
                "DELETE FROM JobStep WHERE SegmenId IN (" + segmens + ") OR JobId IN (SELECT JobId FROM Job WHERE CompanyId = @p0)",
                "DELETE FROM SegmenDetail WHERE SegmenId IN (" + segmens + ")",
                "DELETE FROM Segmen WHERE CompanyId = @p0",
                "DELETE FROM Job WHERE CompanyId = @p0",
                "DELETE FROM DataSource WHERE CompanyId = @p0",
                "DELETE FROM Delimiter WHERE CompanyId = @p0",
                "DELETE FROM FileNameHeaderDetail WHERE FileNameHeaderId IN (SELECT FileNameHeaderId FROM FileNameHeader WHERE CompanyId = @p0)",
                "DELETE FROM FileNameHeader WHERE CompanyId = @p0",
                "DELETE FROM [Group] WHERE CompanyId = @p0",
                "DELETE FROM Reference WHERE CompanyId = @p0",
                "DELETE FROM ReferenceHistory WHERE CompanyId = @p0",
                "DELETE FROM CompanyReportingType WHERE CompanyId = @p0",
                "DELETE FROM CompanyRegulator WHERE CompanyId = @p0",
                "DELETE FROM Theme WHERE CompanyId = @p0",
                "DELETE FROM Title WHERE CompanyId = @p0",
                "DELETE FROM APP.JobNotification WHERE CompanyId = @p0",
                "DELETE FROM UserActivityLog WHERE CompanyId = @p0",
                "DELETE FROM ValidationLog WHERE CompanyId = @p0",
                "DELETE FROM [User] WHERE CompanyId = @p0",
                "DELETE FROM Company WHERE CompanyId = @p0"
            };
            var tables = Segmen.AsNoTracking().Where(o => o.CompanyId == companyId && o.TableName != null && o.TableName != "").ToList();
            var deleted = 0;
            using (var transaction = Database.BeginTransaction())
            {
                foreach (var statement in statements)
                    deleted = Database.ExecuteSqlCommand(statement, companyId);
                transaction.Commit();
            }
            foreach (var segmen in tables)
                this.Execute("DROP TABLE IF EXISTS " + string.Join(", ", new[] { "", ReportTable.Version, ReportTable.Archive, ReportTable.Repository, ReportTable.RepositoryPrevious, ReportTable.Validation }
                    .Select(o => ReportTable.Name(segmen, o))));
            return Task.FromResult(deleted);
        }

        /// <summary>
        /// True when an active group of the user holds a navigation detail of one of the
        /// navigation ids with one of the access names (both comma lists).
        /// </summary>
        public bool IsPermitted(int userId, string navigationId, string accessName)
        {
            var navigationIds = (navigationId ?? string.Empty).Split(',').Select(o => int.Parse(o.Trim())).ToList();
            var accessNames = (accessName ?? string.Empty).Split(',').Select(o => o.Trim()).ToList();
            return Group.Any(g => g.IsActive && g.User2.Any(u => u.UserId == userId)
                && g.NavigationDetail.Any(d => navigationIds.Contains(d.NavigationId) && accessNames.Contains(d.Name)));
        }

        public void ClearUserActivityLog(int companyId)
        {
            Database.ExecuteSqlCommand("DELETE FROM UserActivityLog WHERE CompanyId = @p0", companyId);
        }

        public void ClearValidationActivityLog(int companyId)
        {
            Database.ExecuteSqlCommand("DELETE FROM ValidationLog WHERE CompanyId = @p0", companyId);
        }

        /// <summary>
        /// TransactionLog has no company: the company's rows are those processed by its users.
        /// </summary>
        public void ClearTransactionActivityLog(int companyId)
        {
            Database.ExecuteSqlCommand("DELETE FROM TransactionLog WHERE ProcessBy IN (SELECT UserId FROM [User] WHERE CompanyId = @p0)", companyId);
        }

        /// <summary>
        /// Copies the period's rows of the segment's report table, all or the partial ones, to its
        /// archive companion keeping Id (layout at the top of SelridexEntities.Segmen.cs), records it
        /// on the period's SegmenFeedingHistory row with the final ArchiveStatus or
        /// ArchivePartialStatus ("Archived", "Failed" with the error in TransactionLog), and lowers
        /// the JobArchiveCount that NotifyBackupDataReport raised on the first JobNotification row.
        /// </summary>
        public void BackupDataReport(int segmenId, int year, int month, int userId, bool isPartial = false)
        {
            var period = year * 100 + month;
            var segmen = Segmen.Single(o => o.SegmenId == segmenId);
            var archive = ReportTable.Name(segmen, ReportTable.Archive);
            var columns = this.PeriodColumns(segmenId, period).Select(o => ReportTable.Quote(o.ColumnName)).ToList();
            var rows = " FROM " + ReportTable.Name(segmen) + " t WHERE t.`Period` = @p0" + (isPartial ? " AND " + PartialRows(segmen, period, 1) : "");
            var sql = "DELETE FROM " + archive + (isPartial ? " WHERE `Id` IN (SELECT t.`Id`" + rows + ")" : " WHERE `Period` = @p0");
            var status = "Archived";
            try
            {
                using (var transaction = Database.BeginTransaction())
                {
                    this.Execute(sql, period, segmenId);
                    sql = "INSERT INTO " + archive + " (`Id`, `Period`" + string.Concat(columns.Select(o => ", " + o)) + ") SELECT t.`Id`, t.`Period`" + string.Concat(columns.Select(o => ", t." + o)) + rows;
                    this.Execute(sql, period, segmenId);
                    transaction.Commit();
                }
            }
            catch (Exception e)
            {
                status = "Failed";
                TransactionLog.Add(new Entities.TransactionLog { Module = "Archive", Action = "BackupDataReport", ErrorMessage = e.Message, FailedQuery = sql, ProcessBy = userId, ProcessDate = DateTime.Now, ObjectState = ObjectState.Added });
            }
            var history = SegmenFeedingHistory.First(o => o.SegmenId == segmenId && o.Period == period);
            if (isPartial)
                history.ArchivePartialStatus = status;
            else
                history.ArchiveStatus = status;
            history.ArchiveBy = userId;
            history.ArchiveDate = DateTime.Now;
            if (status == "Archived")
            {
                history.ArchiveDB = "dbo";
                history.ArchiveTable = segmen.TableName + ReportTable.Archive;
            }
            history.ObjectState = ObjectState.Modified;
            SaveChanges();
            Count(segmen, Stages["Archive"], -1);
        }

        public void GenerateFileInformation(int segmenId, int period, bool isPartial)
        {
            throw new NotImplementedException("GenerateFileInformation");
        }

        public int GetCountDataTable(int segmenId, int period, bool isPartial)
        {
            throw new NotImplementedException("GetCountDataTable");
        }

        /// <summary>
        /// Applies the uploaded workbook fileName (in the UploadPath folder), laid out as the Excel
        /// input template of DownloadExcelTemplate: a header row of column names, then rows whose
        /// last column Create\Delete holds C or D (other rows are left). A row is matched to the
        /// period's row that holds its values in the primary-key columns (IsPrimaryKey; without any
        /// in the workbook, in all its columns): C changes the columns that the workbook names of the
        /// matched row, or adds a row whose other columns take their DefaultValue; D removes the
        /// matched row. Written as the correction run "Correction By Excel" (a data version and the
        /// correction log). No C# step raises its counter, so it raises and lowers the company's
        /// JobUploadExcelCount itself and sets UploadExcelStatus ("Running", then "Success", or
        /// "Failed" with the error in TransactionLog).
        /// </summary>
        public void CorrectionDataByExcel(int segmenId, int period, int processBy, string fileName)
        {
            var segmen = Segmen.Single(o => o.SegmenId == segmenId);
            var history = SegmenFeedingHistory.Where(o => o.SegmenId == segmenId && o.Period == period).ToList();
            Action<string> setStatus = status => history.ForEach(o => { o.UploadExcelStatus = status; o.ObjectState = ObjectState.Modified; });
            setStatus("Running");
            SaveChanges();
            Count(segmen, Stages["UploadExcel"], 1);
            try
            {
                var columns = this.PeriodColumns(segmenId, period);
                var names = columns.Select(o => o.ColumnName).ToList();
                var rows = new List<Tuple<string, long, List<string>>>();
                using (var package = new ExcelPackage(new FileInfo(Path.Combine(AppConfig.Single(o => o.Name == "UploadPath").Value, fileName))))
                {
                    var sheet = package.Workbook.Worksheets.First();
                    var width = sheet.Dimension?.End.Column ?? 0;
                    var header = Enumerable.Range(1, width).Select(i => sheet.Cells[1, i].Text.Trim()).ToList();
                    var index = header.Select(h => names.FindIndex(o => string.Equals(o, h, StringComparison.OrdinalIgnoreCase))).ToList();
                    var cells = Enumerable.Range(0, width).Where(i => index[i] >= 0).ToList();
                    var keys = cells.Where(i => columns[index[i]].IsPrimaryKey == true).ToList();
                    keys = keys.Any() ? keys : cells;
                    var flag = header.IndexOf("Create\\Delete") + 1;
                    for (var row = 2; flag > 0 && row <= sheet.Dimension.End.Row; row++)
                    {
                        var action = sheet.Cells[row, flag].Text.Trim();
                        if (action != "C" && action != "D")
                            continue;
                        var text = Enumerable.Range(1, width).Select(i => sheet.Cells[row, i].Text).ToList();
                        var where = "t.`Period` = @p0" + string.Concat(keys.Select((k, i) => " AND t." + ReportTable.Quote(names[index[k]]) + " <=> @p" + (i + 1)));
                        var values = new List<object> { period };
                        values.AddRange(keys.Select(k => text[k] == string.Empty ? null : text[k]));
                        var found = ((IEnumerable<object>)ReadRows(segmen, period, ReportTable.Name(segmen) + " t", where, values, 1, 1).Content.Data).Cast<List<object>>().FirstOrDefault();
                        var data = found?.Skip(1).Select(o => o is DBNull ? "" : o.ToString()).ToList() ?? columns.Select(o => o.DefaultValue ?? "").ToList();
                        cells.ForEach(i => data[index[i]] = text[i]);
                        rows.Add(Tuple.Create(action == "D" ? "Delete" : found == null ? "Insert" : "Update", found == null ? 0 : Convert.ToInt64(found[0]), data));
                    }
                }
                WriteRows(segmenId, period, processBy, "Correction By Excel", names, rows);
                setStatus("Success");
            }
            catch (Exception e)
            {
                setStatus("Failed");
                TransactionLog.Add(new Entities.TransactionLog { Module = "Report", Action = "CorrectionDataByExcel", ErrorMessage = e.Message, FailedQuery = fileName, ProcessBy = processBy, ProcessDate = DateTime.Now, ObjectState = ObjectState.Added });
            }
            SaveChanges();
            Count(segmen, Stages["UploadExcel"], -1);
        }

        /// <summary>
        /// For each segment's last fed period (its latest SegmenFeedingHistory row): Inbound (the
        /// feeding status), Outbound (the text export status, at its last file) and Rekon (the
        /// import status of the regulator's period file of the segment code, when there is one).
        /// </summary>
        public IEnumerable<ViewTransactionLog> GetViewTransactionLog()
        {
            var segmens = Segmen.ToDictionary(o => o.SegmenId);
            var files = SegmenFileHistory.ToList();
            var periodFiles = ReportingPeriodFile.ToList();
            var result = new List<ViewTransactionLog>();
            foreach (var history in SegmenFeedingHistory.Where(o => o.SegmenId != null).ToList().GroupBy(o => o.SegmenId.Value)
                .Select(o => o.OrderByDescending(h => h.Period).ThenByDescending(h => h.ModifiedDate).First()))
            {
                var segmen = segmens[history.SegmenId.Value];
                Func<string, DateTime?, string, ViewTransactionLog> row = (process, time, status) => new ViewTransactionLog
                {
                    SegmenId = segmen.SegmenId, Code = segmen.Code, Name = segmen.Name, Process = process, LastTimeProcess = time, Status = status
                };
                result.Add(row("Inbound", history.ModifiedDate, history.FeedingStatus));
                result.Add(row("Outbound", files.Where(o => o.SegmenId == segmen.SegmenId && o.Period == history.Period).Max(o => o.ModifiedDate), history.FileTextStatus));
                var periodFile = periodFiles.Where(o => o.Period == history.Period && o.SegmenCode == segmen.Code).OrderByDescending(o => o.ModifiedDate ?? o.CreatedDate).FirstOrDefault();
                if (periodFile != null)
                    result.Add(row("Rekon", periodFile.ModifiedDate ?? periodFile.CreatedDate, periodFile.ImportStatus));
            }
            return result;
        }

        /// <summary>
        /// A new company starts without a licence: no version text (no product key, no end day),
        /// as RemoveProductKey leaves it, until BuildLicenseCompany builds one from a licence file.
        /// </summary>
        public byte[] BuildCompanyVersion(int companyId)
        {
            return null;
        }

        /// <summary>
        /// The timing of the validation runs (SegmenValidationResult) of the segment (0: every
        /// segment) in the period, of the given type (empty: every type), with the period's fed
        /// rows and columns.
        /// </summary>
        public IEnumerable<ProcessTime> GetListProcessTime(int segmenId, int period, string type)
        {
            var runs = SegmenValidationResult.Where(o => (segmenId == 0 || o.SegmenId == segmenId) && o.Period == period && (string.IsNullOrEmpty(type) || o.Type == type))
                .Join(Segmen, o => o.SegmenId, s => s.SegmenId, (o, s) => new { Run = o, Segmen = s }).ToList();
            return runs.Select(o => new ProcessTime
            {
                SegmenId = o.Segmen.SegmenId,
                Code = o.Segmen.Code,
                Name = o.Segmen.Name,
                TotalRows = SegmenFeedingHistory.Where(h => h.SegmenId == o.Segmen.SegmenId && h.Period == period).Select(h => h.TotalRowDestination).FirstOrDefault(),
                TotalColums = this.PeriodColumns(o.Segmen.SegmenId, period).Count,
                StartDateTime = o.Run.Start,
                EndDateTime = o.Run.End,
                Duration = (o.Run.End - o.Run.Start)?.ToString(@"hh\:mm\:ss"),
                Status = o.Run.Result
            }).ToList();
        }

        /// <summary>
        /// Empties the validation working rows (T_Validation) of the segment whose report table is
        /// tableName; nothing for another name or before the segment's tables are made.
        /// </summary>
        public void DeleteTempValidationLog(string tableName)
        {
            var segmen = string.IsNullOrEmpty(tableName) ? null : Segmen.FirstOrDefault(o => o.TableName == tableName);
            if (segmen == null)
                return;
            if (!this.HasTable(segmen, ReportTable.Validation))
                return;
            this.Execute("DELETE FROM " + ReportTable.Name(segmen, ReportTable.Validation));
        }

        /// <summary>
        /// Tries a rule's query, a condition on the columns of the report table of the segment of
        /// the rule's column: Result = how many of its rows meet it, or the error of the query.
        /// </summary>
        public ConditionalQuery TestConditionalQuery(ConditionalQuery entity)
        {
            try
            {
                var segmen = SegmenDetail.Where(o => o.SegmenDetailId == entity.SegmenDetailId).Select(o => o.Segmen).Single();
                using (var command = this.Command("SELECT COUNT(*) FROM " + ReportTable.Name(segmen) + " WHERE (" + entity.ReplaceQuery + ")"))
                    entity.Result = command.ExecuteScalar().ToString();
            }
            catch (Exception e)
            {
                entity.Result = e.Message;
            }
            return entity;
        }

        /// <summary>
        /// The group's member, permission and navigation-detail links go with it (the link tables
        /// cascade).
        /// </summary>
        public void DeleteGroup(int groupId)
        {
            Database.ExecuteSqlCommand("DELETE FROM [Group] WHERE GroupId = @p0", groupId);
        }

        /// <summary>
        /// The database server's date as yyyyMMdd.
        /// </summary>
        public string GetDateDBServer()
        {
            return Database.SqlQuery<string>("SELECT DATE_FORMAT(NOW(), '%Y%m%d')").Single();
        }

        public Data<PartialDataSegmen> GetListDataPartialSegmen(int companyId, int year, int month, int pageNumber, int pageSize)
        {
            throw new NotImplementedException("GetListDataPartialSegmen");
        }

        public Data<DynamicDto> GetListDataPartialFeedback(int segmenId, int pageNumber, int pageSize)
        {
            throw new NotImplementedException("GetListDataPartialFeedback");
        }

        public void DeleteDetailDataPartial(int segmenId, string partialCode)
        {
            throw new NotImplementedException("DeleteDetailDataPartial");
        }

        /// <summary>
        /// The page of GetListDataInformation as a table: its column names (Id, then the period's
        /// columns) and rows.
        /// </summary>
        public DataTable GetListExcelDataInformation(int segmenId, int period, string type, int pageNumber, int pageSize)
        {
            var content = GetListDataInformation(segmenId, period, type, pageNumber, pageSize).Content;
            var table = new DataTable();
            foreach (string name in content.Column)
                table.Columns.Add(name);
            foreach (IEnumerable<object> row in content.Data)
                table.Rows.Add(row.Select(o => o is DBNull ? null : o).ToArray());
            return table;
        }

        /// <summary>
        /// The rows of a template query, read in the current transaction.
        /// </summary>
        private List<object[]> TemplateRows(string sql)
        {
            var rows = new List<object[]>();
            using (var command = this.Command(sql))
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
            return rows;
        }

        /// <summary>
        /// Runs an INSERT with the values as @p0.. and returns the new row's key.
        /// </summary>
        private long CopyRow(string sql, params object[] values)
        {
            this.Execute(sql, values);
            return Convert.ToInt64(Scalar("SELECT LAST_INSERT_ID()"));
        }
    }
}
