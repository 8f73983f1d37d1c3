// Per-segment storage (DESIGN.md section 8), made by GenerateTable when a segment is published and
// followed by every procedure that reads or writes report data.
//
// Names. All tables live in the `dbo` database. T = Segmen.TableName, as stored (table names are
// case-sensitive); GenerateTable sets it to "Report_{CompanyId}_{Code}" when it is empty and never
// changes it. The companions are T with a suffix (constants in StoredProcedures/Util/ReportTable):
// T_Version, T_Archive, T_Repository, T_RepositoryPrevious, T_Validation. Names built into SQL come
// from Segmen/SegmenDetail rows and are quoted (ReportTable.Name(segmen, suffix),
// ReportTable.Quote); values are parameters @p0, @p1, ... (ReportTable.Command / Execute, on the
// context's connection and transaction). A segment never published has no tables: reads give empty
// results, and DeleteTempValidationLog does nothing.
//
// Data columns. One per SegmenDetail, named by ColumnName, TEXT NULL: the report's text. Its length
// is not limited by the column: Length, type, format, mandatory and reference rules are for
// generate and validation to apply, so a too-long value is kept to be found. A table holds the
// columns of every version published so far: GenerateTable adds those of the published version that
// it lacks (each after its predecessor by Sequence) and never drops or changes one, so the rows of
// earlier periods keep their values. The columns of a period are those of the version it used:
// ReportTable.PeriodColumns(segmenId, period) = the SegmenDetail rows of the VersionUsed of the
// period's SegmenFeedingHistory row, else of Segmen.Version (period 0: the current version),
// ordered by Sequence then SegmenDetailId. Every dynamic result (DynamicDto rows, text lines, the
// correction strings of CorrectionDataReport) holds Id and then these columns in this order, the
// order of GetListSegmenColumn; a column outside the period's version is not shown. Feeding sets
// VersionUsed = Segmen.Version and TableUsed = T on the period's SegmenFeedingHistory row. The
// text export writes the IsReported ones of these columns, in this order. No detail may be named
// Id, Period or Version.
//
// T, the report: Id BIGINT AUTO_INCREMENT primary key (the dataId / rowId of the routes, unique
// across periods; SegmenValidationResultDetail.DataId and ValidationCorrectionLogDetail.DataId
// point at it), Period INT yyyyMM (indexed), then the data columns. It holds the current rows of
// every period, read in Id order. Feeding replaces a period's rows; GenerateDataReport changes them
// in place; CorrectionDataReport, CorrectionDataByExcel and DeleteDataReportItem add, change or
// delete rows (a new row gets a new Id; a change keeps the Id).
//
// Data versions of a period (ListDataVersion; ListDataReport with a version):
// - dbo.SegmenDataVersion (schema.sql): SegmenDataVersionId, SegmenId, Period, Version,
//   ModifiedDate, ModifiedBy (user id): one row per version, numbered 1, 2, ... per segment and
//   period. The current version is the largest (0 when there is none). GetListDataVersionReport
//   lists these rows, newest first, with the user's DisplayName.
// - T_Version: Id BIGINT, Period INT, Version INT, then the data columns; primary key (Id,
//   Version): the rows of each earlier version as they stood.
// - A write (feeding, CorrectionDataReport, CorrectionDataByExcel, DeleteDataReportItem) takes the
//   current version v; when v > 0 it copies the period's rows of T into T_Version with Version = v;
//   it writes T; then it inserts version v + 1 into SegmenDataVersion (now, processBy).
//   GenerateDataReport cleanses the current version in place and records none.
// - Version v of a period is its rows of T_Version with Version = v when 0 < v < current; any other
//   v (0 included) means the current rows of T.
//
// Partial rows (isPartial; partial validation, export and archive): the period's rows of T whose
// partial-key column (the first of the period's columns with IsPartialKeyColumn) holds the CIF of a
// DataPartial that a DataPartialDetail links to the segment:
//   `key` IN (SELECT p.`CIF` FROM `dbo`.`DataPartial` p JOIN `dbo`.`DataPartialDetail` d
//             ON d.`DataPartialId` = p.`DataPartialId` WHERE d.`SegmenId` = @segmenId)
// Without a partial-key column the segment has no partial rows. There is no partial copy.
//
// T_Archive: Id BIGINT primary key (the row's Id in T), Period INT (indexed), then the data
// columns. BackupDataReport copies the period's rows of T, all or the partial ones, keeping Id: a
// full archive first deletes the period's rows of T_Archive, a partial one the archived copies of
// the rows it copies. It records ArchiveDB = 'dbo' and ArchiveTable = T_Archive on the period's
// SegmenFeedingHistory row. GetDataReportItem with a negative dataId reads row Id = -dataId of
// ArchiveDB.ArchiveTable, with the columns of that period.
//
// T_Repository: Id BIGINT AUTO_INCREMENT primary key, then the data columns (those of the current
// version, GetListSegmenColumn(segmenId, 0, 0)). Its rows persist across periods. A change is
// logged in TransactionLogRepository with TableName = T_Repository and PK = Id.
// T_RepositoryPrevious: Id BIGINT primary key, Period INT, then the data columns: the repository as
// it stood at the end of Period, copied where the period changes;
// RollBackRepositoryToPreviousPeriod replaces the rows of T_Repository with these, keeping Id.
//
// T_Validation, the validation working rows: Id BIGINT primary key (the row's Id in T), Period INT
// (indexed), CIF TEXT (the row's value of the partial-key column, the debtor CIF; NULL without
// one), FailedTechnical, FailedConditional, Warning INT (how many technical checks, Conditional
// rules and warning rules the row failed), Type CHAR(1): 'P' (pending) when its CIF has a row with
// a failure in a debtor segment (Segmen.IsDebitur) of the same company and period, else 'N'. No
// data columns. ValidationProcess and ValidationPartialProcess replace the T_Validation rows of
// what they validate; DeleteTempValidationLog(T) empties the table. A row of T without one here is
// not validated: type 'N', no failure. GetListDataInformation, GetListExcelDataInformation,
// GetCIFErrorValidation, GetCalculationCIFDebitur and GetRowInformationCount read it (with
// SegmenValidationResult/Detail).
//
// The correction log is not per segment: dbo.ValidationCorrectionLog (CorrectionGuid CHAR(36)
// primary key, read by MySqlConnector as a Guid; SegmenId, Period, Action, Start, `End`,
// TotalFailed, TotalWarning, ProcessBy user id) and dbo.ValidationCorrectionLogDetail
// (ValidationCorrectionLogDetailId, CorrectionGuid, DataId, Type, Result, Message), in schema.sql.
// One log row per run on the segment's rows, Action naming it ("Correction By Form", "Correction
// By Excel", "Delete", "Validation"); one detail row per row it touched or found at fault, Type
// saying what was done or checked ("Insert", "Update", "Delete", "Technical", "Conditional"),
// Result "Success", "Failed" or "Warning", Message the text shown. GetListValidationCorrectionLog
// shows ProcessBy as the user's DisplayName.
//
// Validation rules. The technical rules are dbo.SegmenRuleValidation (schema.sql):
// SegmenRuleValidationId, SegmenId, SegmenDetailId, Rule, Value; one row a check that a column asks
// for: 'Type' (Value = ColumnType), 'Format' (ColumnFormat), 'Length' (Length, when > 0),
// 'Mandatory' (MCO 'M'), 'Reference' (ReferenceCategory: the value must be a Code of the
// company's Reference rows of that Category), 'Regex' (Regex). PublishSegmenRuleValidation rebuilds
// a segment's rows from all its SegmenDetail rows, after SaveColumns and RestoreSegmen, so the rules
// of a period's columns are the rows of their SegmenDetailIds. Validation applies them to each value
// of the period's columns (FailedTechnical), then the active Conditional rules of the columns
// (FailedConditional; IsWarning ones give warnings). A rule's query, as TestConditionalQuery tries it,
// is a condition on the columns of T: SELECT COUNT(*) FROM T WHERE (query).
//
// Replacement (module 6033). A column's ReplaceQuery is an SQL expression on its column of T, made
// by BuildDataReplacementQuery from a template of GetReplaceQueryTemplates ({column}, {find},
// {replace}: the quoted ColumnName, FindChar and ReplaceTo as text) and tried by
// TestDataReplacementQuery on the first rows of T. Feeding applies the active ones (IsReplaceActive
// and a ReplaceQuery) to the rows it loads: UPDATE T SET `column` = (ReplaceQuery) WHERE Period = @p.
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Model.StoredProcedures.Util;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System;
using System.Linq;
using System.Data.Entity;
using System.IO;
using System.Text.RegularExpressions;
using OfficeOpenXml;
using Repository.Pattern.Infrastructure;

namespace DORDANOR.Selridex.Model.Context
{
    public partial class SelridexEntities : ISegmen
    {
        /// <summary>
        /// Makes the columns of a stored version, with their conditional rules, the draft again:
        /// copies of them replace the draft's rows (Version 0), the segment takes back the period,
        /// delimiter and data operation that SegmenVersionHistory kept of that version and is no
        /// longer published, so that Publish makes the draft the next version. Returns the number of
        /// columns restored; a version without columns changes nothing.
        /// </summary>
        public Task<int> RestoreSegmen(int? segmenId, int? version, int? userId)
        {
            var copies = SegmenDetail.AsNoTracking().Include("Conditional.ConditionalDetail").Where(o => o.SegmenId == segmenId && o.Version == version).ToList();
            if (!copies.Any())
                return Task.FromResult(0);
            foreach (var draft in SegmenDetail.Include("Conditional.ConditionalDetail").Where(o => o.SegmenId == segmenId && o.Version == 0).ToList())
            {
                draft.ObjectState = ObjectState.Deleted;
                foreach (var conditional in draft.Conditional)
                {
                    conditional.ObjectState = ObjectState.Deleted;
                    conditional.ConditionalDetail.ToList().ForEach(o => o.ObjectState = ObjectState.Deleted);
                }
            }
            foreach (var copy in copies)
            {
                copy.SegmenDetailId = 0;
                copy.Version = 0;
                copy.ModifiedBy = userId;
                copy.ModifiedDate = DateTime.Now;
                copy.ObjectState = ObjectState.Added;
                foreach (var conditional in copy.Conditional)
                {
                    conditional.ObjectState = ObjectState.Added;
                    conditional.ConditionalDetail.ToList().ForEach(o => o.ObjectState = ObjectState.Added);
                }
                SegmenDetail.Add(copy);
            }
            var segmen = Segmen.Single(o => o.SegmenId == segmenId);
            var history = SegmenVersionHistory.FirstOrDefault(o => o.SegmenId == segmenId && o.Version == version);
            if (history != null)
            {
                segmen.ReportablePeriodId = history.ReportablePeriodId ?? segmen.ReportablePeriodId;
                segmen.DelimiterId = history.DelimiterId;
                segmen.DataOperation = history.DataOperation;
            }
            segmen.IsPublished = false;
            segmen.ModifiedBy = userId;
            segmen.ModifiedDate = DateTime.Now;
            segmen.ObjectState = ObjectState.Modified;
            SaveChanges();
            PublishSegmenRuleValidation(segmen.SegmenId);
            return Task.FromResult(copies.Count);
        }

        public Data<DynamicDto> GetDataReport(int segmenId, int year, int month, bool isPartial, int pageNumber, int pageSize, int version, int searchSegmenDetailId = 0, string searchContain = null)
        {
            throw new NotImplementedException("GetDataReport");
        }

        public DynamicDto GetDataReportItem(int segmenId, int year, int month, int dataId)
        {
            throw new NotImplementedException("GetDataReportItem");
        }

        public Task<int> CorrectionDataReport(int segmenId, string data, int processBy, int period)
        {
            throw new NotImplementedException("CorrectionDataReport");
        }

        public Data<DataVersionReport> GetListDataVersionReport(int segmenId, int year, int month, int pageIndex, int pageSize)
        {
            throw new NotImplementedException("GetListDataVersionReport");
        }

        public Task<int> Validate(int segmenId)
        {
            throw new NotImplementedException("Validate");
        }

        /// <summary>
        /// The synthetic Id column, then the columns of the version that the period used
        /// (year = month = 0: the current version), as SegmenRepository.GetColumnSegmenDetail
        /// describes them.
        /// </summary>
        public IEnumerable<Column> GetListSegmenColumn(int segmenId, int year, int month)
        {
            var result = new List<Column> { new Column { Name = "Id", Type = "int", IsDefault = true, Sequence = 0 } };
            result.AddRange(this.PeriodColumns(segmenId, year * 100 + month).Select(x => new Column
            {
                Name = x.ColumnName,
                Type = x.ColumnType,
                Length = x.Length,
                IsPrimaryKey = x.IsPrimaryKey,
                Mco = x.MCO,
                Description = x.Description,
                IsDefault = x.IsDefault,
                ReferenceCategory = x.ReferenceCategory,
                Sequence = x.Sequence,
            }));
            return result;
        }

        public IEnumerable<FileExport> GetListFileExport(int segmenId, int year, int month)
        {
            throw new NotImplementedException("GetListFileExport");
        }

        public DataTable GetColumnTemplate(int segmenId, int year, int month)
        {
            throw new NotImplementedException("GetColumnTemplate");
        }

        public Data<DataSegmen> GetListDataSegmen(int companyId, int year, int month, int pageNumber, int pageSize)
        {
            throw new NotImplementedException("GetListDataSegmen");
        }

        public IEnumerable<DataSegmen> GetListDataSegmenSummary(int companyId)
        {
            throw new NotImplementedException("GetListDataSegmenSummary");
        }

        /// <summary>
        /// Every segment of the company, with the names of its period, delimiter and last editor, and
        /// whether Publish would take it: not while it is published (409), nor while no column of
        /// its draft is mapped ("Segmen belum termapping !!").
        /// </summary>
        public IEnumerable<MasterSegmen> GetListMasterSegmen(int companyId)
        {
            var mapped = SegmenDetail.Where(o => o.Segmen.CompanyId == companyId && o.Version == 0 && o.SourceColumnName != null).Select(o => o.SegmenId).Distinct().ToList();
            return Segmen.Include(o => o.ReportablePeriod).Include(o => o.Delimiter).Include(o => o.User1).Where(o => o.CompanyId == companyId)
                .OrderBy(o => o.SegmenId).ToList().Select(o => new MasterSegmen
                {
                    SegmenId = o.SegmenId, Code = o.Code, Name = o.Name, ReportablePeriodId = o.ReportablePeriodId, TableName = o.TableName,
                    JobId = o.JobId, IsPublished = o.IsPublished, IsActive = o.IsActive, DelimiterId = o.DelimiterId, Version = o.Version,
                    DataOperation = o.DataOperation, IsSummary = o.IsSummary, IsDebitur = o.IsDebitur, CompanyId = o.CompanyId,
                    CreatedDate = o.CreatedDate, CreatedBy = o.CreatedBy, ModifiedDate = o.ModifiedDate, ModifiedBy = o.ModifiedBy,
                    PeriodName = o.ReportablePeriod?.Name,
                    Publish = o.IsPublished ? "Published" : "Draft",
                    Status = o.IsActive == true ? "Active" : "Inactive",
                    DelimiterCode = o.Delimiter?.Code,
                    EnabledPublish = !o.IsPublished && mapped.Contains(o.SegmenId),
                    PublishMessage = o.IsPublished ? "Segmen already publish" : mapped.Contains(o.SegmenId) ? null : "Segmen belum termapping !!",
                    ModifiedName = o.User1?.DisplayName,
                }).ToList();
        }

        public void JobExportToTxt(int segmenId, int period, bool isPartial)
        {
            throw new NotImplementedException("JobExportToTxt");
        }

        public Task<int> JobExportToExcel(string segmenIds, int year, int month)
        {
            throw new NotImplementedException("JobExportToExcel");
        }

        public IEnumerable<ValidationCorrectionLog> GetListValidationCorrectionLog(int segmenId)
        {
            throw new NotImplementedException("GetListValidationCorrectionLog");
        }

        public Data<ValidationCorrectionLogDetail> GetListValidationCorrectionLogDetail(int segmenId, string correctionGuid, int pageNumber, int pageSize)
        {
            throw new NotImplementedException("GetListValidationCorrectionLogDetail");
        }

        public Task<int> DeleteDataReportItem(int segmenId, int dataId, int period, int processBy)
        {
            throw new NotImplementedException("DeleteDataReportItem");
        }

        public Data<Entities.DataPartial> GetDataPartial(int companyId, int pageNumber, int pageSize, int period)
        {
            throw new NotImplementedException("GetDataPartial");
        }

        public Task<int> ImportPartialReport(int startRow, int columnCIF, int processBy, string fileName, int delimiterId)
        {
            throw new NotImplementedException("ImportPartialReport");
        }

        public void ImportPartialFeedback(string fileName, int userId, int companyId)
        {
            throw new NotImplementedException("ImportPartialFeedback");
        }

        public Task<int> ClearDataPartial(string noCIFDebitur, int period)
        {
            throw new NotImplementedException("ClearDataPartial");
        }

        /// <summary>
        /// Result = the replacement of the column: the template in ReplaceQuery (a value of
        /// GetReplaceQueryTemplates; none: REPLACE) with {column} its quoted ColumnName, {find} and
        /// {replace} its FindChar and ReplaceTo as text.
        /// </summary>
        public ReplacementQuery BuildDataReplacementQuery(ReplacementQuery entity)
        {
            var detail = SegmenDetail.Single(o => o.SegmenDetailId == entity.SegmenDetailId);
            var values = new Dictionary<string, string>
            {
                ["column"] = ReportTable.Quote(detail.ColumnName), ["find"] = ReportTable.Text(detail.FindChar), ["replace"] = ReportTable.Text(detail.ReplaceTo)
            };
            entity.Result = Regex.Replace(string.IsNullOrEmpty(entity.ReplaceQuery) ? "REPLACE({column}, {find}, {replace})" : entity.ReplaceQuery,
                @"\{(column|find|replace)\}", o => values[o.Groups[1].Value]);
            return entity;
        }

        /// <summary>
        /// Tries the replacement in ReplaceQuery on the first rows of the segment's report table:
        /// Result = a line "value => replaced" a row, or the error of the query.
        /// </summary>
        public ReplacementQuery TestDataReplacementQuery(ReplacementQuery entity)
        {
            try
            {
                var detail = SegmenDetail.Include(o => o.Segmen).Single(o => o.SegmenDetailId == entity.SegmenDetailId);
                var lines = new List<string>();
                using (var command = this.Command("SELECT " + ReportTable.Quote(detail.ColumnName) + ", " + entity.ReplaceQuery
                    + " FROM " + ReportTable.Name(detail.Segmen) + " ORDER BY `Id` LIMIT " + SampleRows))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        lines.Add(reader[0] + " => " + reader[1]);
                entity.Result = string.Join("\n", lines);
            }
            catch (Exception e)
            {
                entity.Result = e.Message;
            }
            return entity;
        }

        /// <summary>
        /// Applies the filled-in mapping template, the workbook fileName in the UploadPath folder:
        /// below the header row of its first sheet, a segment code, a column name, a source table
        /// and a source column a row. A row maps the column as SaveMapping does (the published
        /// version's of a published segment, else the draft's) when the segment is one of the
        /// user's company, the column one of its, and the table and column are in the data source.
        /// Returns a result a row, Code being its segment code.
        /// </summary>
        public IEnumerable<ImportMappingExcelResultModel> ImportTemplateMappingTable(string fileName, int dataSourceId, int processBy)
        {
            var companyId = User.Where(o => o.UserId == processBy).Select(o => o.CompanyId).Single();
            var tables = GetListTable(dataSourceId) ?? new string[0];
            var results = new List<ImportMappingExcelResultModel>();
            using (var package = new ExcelPackage(new FileInfo(Path.Combine(AppConfig.Single(o => o.Name == "UploadPath").Value, fileName))))
            {
                var sheet = package.Workbook.Worksheets.First();
                for (var row = 2; row <= (sheet.Dimension?.End.Row ?? 0); row++)
                {
                    var cells = Enumerable.Range(1, 4).Select(i => sheet.Cells[row, i].Text.Trim()).ToArray();
                    string code = cells[0], name = cells[1];
                    if (cells.All(string.IsNullOrEmpty))
                        continue;
                    var segmen = Segmen.FirstOrDefault(o => o.CompanyId == companyId && o.Code == code);
                    var version = segmen != null && segmen.IsPublished ? segmen.Version : 0;
                    var detail = segmen == null ? null : SegmenDetail.FirstOrDefault(o => o.SegmenId == segmen.SegmenId && o.Version == version && o.ColumnName == name);
                    var table = tables.FirstOrDefault(o => string.Equals(o, cells[2], StringComparison.OrdinalIgnoreCase));
                    var column = table == null ? null : (GetListColumn(dataSourceId, table) ?? new string[0]).FirstOrDefault(o => string.Equals(o, cells[3], StringComparison.OrdinalIgnoreCase));
                    var error = segmen == null ? "Segmen not found" : detail == null ? "Column not found"
                        : table == null ? "Source table not found" : column == null ? "Source column not found" : null;
                    if (error == null)
                    {
                        detail.DataSourceId = dataSourceId;
                        detail.SourceTableName = table;
                        detail.SourceColumnName = column;
                        detail.IsReplaceActive = false;
                        detail.ModifiedBy = processBy;
                        detail.ModifiedDate = DateTime.Now;
                        detail.ObjectState = ObjectState.Modified;
                    }
                    results.Add(new ImportMappingExcelResultModel
                    {
                        Code = code, Status = error == null ? "Success" : "Failed", ErrorMessage = error, ProcessBy = processBy, ProcessDate = DateTime.Now
                    });
                }
            }
            SaveChanges();
            return results;
        }

        public bool IsExistArchive(int companyId, int period, int segmenId)
        {
            throw new NotImplementedException("IsExistArchive");
        }

        /// <summary>
        /// The current reporting period as yyyyMM: the database server's month moved by the
        /// AppConfig "SystemDate" (-1 last month, 0 current, 1 next: what GetListSystemDate offers),
        /// -1 when that setting is missing, the month before as LoggerDateTime.ToSegmenPeriod counts.
        /// </summary>
        public string EndDayOfPeriodReporting()
        {
            var months = AppConfig.Where(o => o.Name == "SystemDate").Select(o => o.Value).FirstOrDefault() ?? "-1";
            using (var command = this.Command("SELECT DATE_FORMAT(NOW() + INTERVAL @p0 MONTH, '%Y%m')", int.Parse(months)))
                return (string)command.ExecuteScalar();
        }

        public Data<DynamicDto> GetListDataInformation(int segmenId, int period, string type, int pageNumber, int pageSize)
        {
            throw new NotImplementedException("GetListDataInformation");
        }

        public DataTable GetListMessageDataPartialFeedback(int segmenId)
        {
            throw new NotImplementedException("GetListMessageDataPartialFeedback");
        }

        /// <summary>
        /// Rebuilds the segment's rule set in SegmenRuleValidation from its columns (the layout above).
        /// </summary>
        public void PublishSegmenRuleValidation(int segmenId)
        {
            this.Execute("DELETE FROM `dbo`.`SegmenRuleValidation` WHERE `SegmenId` = @p0;"
                + " INSERT INTO `dbo`.`SegmenRuleValidation` (`SegmenId`, `SegmenDetailId`, `Rule`, `Value`)"
                + " SELECT `SegmenId`, `SegmenDetailId`, 'Type', `ColumnType` FROM `dbo`.`SegmenDetail` WHERE `SegmenId` = @p0 AND `ColumnType` <> ''"
                + " UNION ALL SELECT `SegmenId`, `SegmenDetailId`, 'Format', `ColumnFormat` FROM `dbo`.`SegmenDetail` WHERE `SegmenId` = @p0 AND `ColumnFormat` <> ''"
                + " UNION ALL SELECT `SegmenId`, `SegmenDetailId`, 'Length', `Length` FROM `dbo`.`SegmenDetail` WHERE `SegmenId` = @p0 AND `Length` > 0"
                + " UNION ALL SELECT `SegmenId`, `SegmenDetailId`, 'Mandatory', `MCO` FROM `dbo`.`SegmenDetail` WHERE `SegmenId` = @p0 AND `MCO` = 'M'"
                + " UNION ALL SELECT `SegmenId`, `SegmenDetailId`, 'Reference', `ReferenceCategory` FROM `dbo`.`SegmenDetail` WHERE `SegmenId` = @p0 AND `ReferenceCategory` <> ''"
                + " UNION ALL SELECT `SegmenId`, `SegmenDetailId`, 'Regex', `Regex` FROM `dbo`.`SegmenDetail` WHERE `SegmenId` = @p0 AND `Regex` <> ''", segmenId);
        }
    }
}
