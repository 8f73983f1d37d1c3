// Per-segment storage, made by GenerateTable when a segment is published and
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
// ordered by Sequence then SegmenDetailId. Every dynamic result (DynamicDto rows, the correction
// strings of CorrectionDataReport) holds Id and then these columns in this order, the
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
// not validated: type 'N', no failure. GetListDataInformation (and GetListExcelDataInformation),
// GetListCalculationValidationResult, GetRowInformationCount, GetCIFErrorValidation,
// GetCalculationCIFDebitur and validation's pending type read it joined to T on Id: a row here
// whose row of T feeding replaced or a write deleted does not count.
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
// is a condition on the columns of T: SELECT COUNT(*) FROM T WHERE (query). A Conditional keeps no
// query: validation makes it from the rule's column c and the Operation1.Code of the rule and of
// its ConditionalDetail rows, joined by AND: `c` IS NULL, `c` IS NOT NULL, or `c` op the column's
// DefaultValue for a comparison (=, <>, >, <, ...); a row breaks the rule when that is not true. A
// run writes a SegmenValidationResult (Type 'Full' or 'Partial'; Result 'Passed', 'Warning',
// 'Failed', 'NONE' without rows; TotalFailed and TotalWarning count rows) with a
// SegmenValidationResultDetail a finding (ColumnName, DataId, IsWarning, Message).
//
// Replacement (module 6033). A column's ReplaceQuery is an SQL expression on its column of T, made
// by BuildDataReplacementQuery from a template of GetReplaceQueryTemplates ({column}, {find},
// {replace}: the quoted ColumnName, FindChar and ReplaceTo as text) and tried by
// TestDataReplacementQuery on the first rows of T. Feeding applies the active ones (IsReplaceActive
// and a ReplaceQuery) to the rows it loads: UPDATE T SET `column` = (ReplaceQuery) WHERE Period = @p.
//
// Text export (JobExportToTxt): the period's rows (all or the partial ones), in Id order, one a
// line, their IsReported columns joined by the Code of Segmen.DelimiterId ("|" without one), NULL as
// empty; MaxDataPerFile (AppConfig, when set) rows a file. The name parts are the details of the
// company's first FileNameHeader, in Order: each OtherReference's Formula as written when
// IsUserInput, else an SQL expression, SELECT Formula, with @p0 = period, @p1 = Segmen.Code,
// @p2 = the file's rows and @p3 = its number. A file is named by the parts joined by "." (without
// parts: period.Code), ".number" when there are several, ".txt"; its header line is the parts
// joined by the delimiter (none without parts). The files are zipped into
// {PATHFOLDER_FILE_EXPORT}/{SegmenId}-{period}-{CompanyId}1.zip (partial: ...5-Partial.zip), the
// names DownloadTxt and MultipleDownload read, and each gets a SegmenFileHistory row.
// Excel exports are the Windows-service stand-in's (stubs/WindowsService): {...}2.zip (all rows),
// {...}4-Partial.zip, and the validation workbooks named by FileWatcher.GetFileName.
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Model.StoredProcedures.Util;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System;
using System.Linq;
using System.Text;
using System.Data.Entity;
using System.IO;
using System.IO.Compression;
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

        /// <summary>
        /// A page of the period's rows (all or the partial ones), in Id order: the current rows, or
        /// those of an earlier data version; searchContain filters the column of the SegmenDetail
        /// searchSegmenDetailId.
        /// </summary>
        public Data<DynamicDto> GetDataReport(int segmenId, int year, int month, bool isPartial, int pageNumber, int pageSize, int version, int searchSegmenDetailId = 0, string searchContain = null)
        {
            var period = year * 100 + month;
            var segmen = Segmen.Single(o => o.SegmenId == segmenId);
            var versioned = version > 0 && version < this.DataVersion(segmenId, period);
            var where = "t.`Period` = @p0" + (versioned ? " AND t.`Version` = @p1" : "");
            var values = new List<object> { period, version, segmenId };
            if (isPartial)
                where += " AND " + this.PartialRows(segmen, period, 2);
            var search = SegmenDetail.Where(o => o.SegmenDetailId == searchSegmenDetailId).Select(o => o.ColumnName).FirstOrDefault();
            if (search != null && searchContain != null)
            {
                where += " AND t." + ReportTable.Quote(search) + " LIKE CONCAT('%', @p3, '%')";
                values.Add(searchContain);
            }
            return this.ReadRows(segmen, period, ReportTable.Name(segmen, versioned ? ReportTable.Version : "") + " t", where, values, pageNumber, pageSize);
        }

        /// <summary>
        /// The row Id = dataId of the period; a negative dataId reads row -dataId of the archive
        /// that the period's SegmenFeedingHistory row names (ArchiveDB.ArchiveTable).
        /// </summary>
        public DynamicDto GetDataReportItem(int segmenId, int year, int month, int dataId)
        {
            var period = year * 100 + month;
            var segmen = Segmen.Single(o => o.SegmenId == segmenId);
            var from = ReportTable.Name(segmen) + " t";
            if (dataId < 0)
            {
                var archive = SegmenFeedingHistory.FirstOrDefault(o => o.SegmenId == segmenId && o.Period == period);
                if (archive?.ArchiveTable == null)
                    return new DynamicDto { Column = new List<object>(), Data = new List<object>() };
                from = ReportTable.Quote(archive.ArchiveDB) + "." + ReportTable.Quote(archive.ArchiveTable) + " t";
            }
            return this.ReadRows(segmen, period, from, "t.`Id` = @p0 AND t.`Period` = @p1", new List<object> { Math.Abs(dataId), period }, 1, 1).Content;
        }

        /// <summary>
        /// Applies the rows of data, each Id and then the values of the period's columns (rows split
        /// by #, cells by |, in '...' literals where '' is a quote): an empty or 0 Id adds a row, an
        /// Id whose data-operation column (DefaultSegmenDetail.IsDataOperation) holds X removes it,
        /// another Id changes it. Logged as "Correction By Form"; the rows it replaces stay as the
        /// version they were.
        /// </summary>
        public Task<int> CorrectionDataReport(int segmenId, string data, int processBy, int period)
        {
            var columns = this.PeriodColumns(segmenId, period).Select(o => o.ColumnName).ToList();
            var operation = DefaultSegmenDetail.Where(o => o.IsDataOperation == true).Select(o => o.ColumnName).FirstOrDefault();
            var operationIndex = columns.FindIndex(o => string.Equals(o, operation, StringComparison.OrdinalIgnoreCase)) + 1;
            var rows = new List<Tuple<string, long, List<string>>>();
            var row = new List<string>();
            var cell = new StringBuilder();
            var quoted = false;
            for (var i = 0; i <= data.Length; i++)
            {
                var c = i < data.Length ? data[i] : '#';
                if (c == '\'' && quoted && i + 1 < data.Length && data[i + 1] == '\'')
                    cell.Append(data[i++]);
                else if (c == '\'')
                    quoted = !quoted;
                else if (c == '|' || (c == '#' && (!quoted || i == data.Length)))
                {
                    row.Add(cell.ToString());
                    cell.Clear();
                    if (c != '#')
                        continue;
                    long.TryParse(row[0], out var id);
                    rows.Add(Tuple.Create(id == 0 ? "Insert" : operationIndex > 0 && row.ElementAtOrDefault(operationIndex) == "X" ? "Delete" : "Update", id, row.Skip(1).ToList()));
                    row = new List<string>();
                }
                else
                    cell.Append(c);
            }
            return Task.FromResult(this.WriteRows(segmenId, period, processBy, "Correction By Form", columns, rows));
        }

        /// <summary>
        /// The period's data versions, newest first (SegmenDataVersion), ModifiedBy as the user's
        /// DisplayName.
        /// </summary>
        public Data<DataVersionReport> GetListDataVersionReport(int segmenId, int year, int month, int pageIndex, int pageSize)
        {
            var period = year * 100 + month;
            var count = Convert.ToInt32(this.Scalar("SELECT COUNT(*) FROM `dbo`.`SegmenDataVersion` WHERE `SegmenId` = @p0 AND `Period` = @p1", segmenId, period));
            using (var command = this.Command("SELECT v.`Version`, v.`ModifiedDate`, u.`DisplayName` AS `ModifiedBy` FROM `dbo`.`SegmenDataVersion` v "
                + "LEFT JOIN `dbo`.`User` u ON u.`UserId` = v.`ModifiedBy` WHERE v.`SegmenId` = @p0 AND v.`Period` = @p1 ORDER BY v.`Version` DESC LIMIT @p2 OFFSET @p3",
                segmenId, period, pageSize, pageSize * (pageIndex - 1)))
            using (var reader = command.ExecuteReader())
                return new Data<DataVersionReport> { Paging = Page(pageIndex, pageSize, count), Content = reader.MapToList<DataVersionReport>() ?? new List<DataVersionReport>() };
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

        /// <summary>
        /// A page of the company's active published segments, by Code, with the statuses of their
        /// SegmenFeedingHistory row of the period (a summary segment: of its latest period).
        /// </summary>
        public Data<DataSegmen> GetListDataSegmen(int companyId, int year, int month, int pageNumber, int pageSize)
        {
            var segmens = Segmen.Where(o => o.CompanyId == companyId && o.IsActive == true && o.IsPublished).OrderBy(o => o.Code);
            var count = segmens.Count();
            var page = segmens.Skip(pageSize * (pageNumber - 1)).Take(pageSize).ToList();
            return new Data<DataSegmen>
            {
                Paging = Page(pageNumber, pageSize, count),
                Content = page.Select(o => this.SegmenStatus(o, o.IsSummary == true ? (int?)null : year * 100 + month)).ToList()
            };
        }

        /// <summary>
        /// The company's active published summary segments with the statuses of their latest period.
        /// </summary>
        public IEnumerable<DataSegmen> GetListDataSegmenSummary(int companyId)
        {
            return Segmen.Where(o => o.CompanyId == companyId && o.IsActive == true && o.IsPublished && o.IsSummary == true).OrderBy(o => o.Code).ToList()
                .Select(o => this.SegmenStatus(o, null)).ToList();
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

        /// <summary>
        /// Writes the period's rows (all or the partial ones) as the regulator's text files, zipped
        /// where DownloadTxt reads them, one SegmenFileHistory row a file (layout: text export); sets
        /// FileTextStatus or FileTextPartialStatus ("Exported", "Failed" with the error in
        /// TransactionLog) and lowers the JobFileTextCount of the company's row, not below 0.
        /// </summary>
        public void JobExportToTxt(int segmenId, int period, bool isPartial)
        {
            var segmen = Segmen.Single(o => o.SegmenId == segmenId);
            var status = "Exported";
            var sql = "";
            try
            {
                var delimiter = Delimiter.Where(o => o.DelimiterId == segmen.DelimiterId).Select(o => o.Code).FirstOrDefault() ?? "|";
                var header = FileNameHeader.Where(o => o.CompanyId == segmen.CompanyId).OrderBy(o => o.FileNameHeaderId).Select(o => (int?)o.FileNameHeaderId).FirstOrDefault();
                var parts = FileNameHeaderDetail.Where(o => o.FileNameHeaderId == header && o.OtherReference != null).OrderBy(o => o.Order).Select(o => o.OtherReference).ToList();
                var columns = this.PeriodColumns(segmenId, period).Where(o => o.IsReported == true).Select(o => "t." + ReportTable.Quote(o.ColumnName)).ToList();
                var lines = new List<string>();
                sql = "SELECT " + (columns.Any() ? string.Join(", ", columns) : "''") + " FROM " + ReportTable.Name(segmen) + " t WHERE t.`Period` = @p0"
                    + (isPartial ? " AND " + PartialRows(segmen, period, 1) : "") + " ORDER BY t.`Id`";
                using (var command = this.Command(sql, period, segmenId))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        lines.Add(string.Join(delimiter, Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? "" : reader.GetValue(i).ToString())));
                var perFile = int.TryParse(AppConfig.Where(o => o.Name == "MaxDataPerFile").Select(o => o.Value).FirstOrDefault(), out var max) && max > 0 ? max : Math.Max(lines.Count, 1);
                var count = Math.Max((lines.Count + perFile - 1) / perFile, 1);
                var zip = Path.Combine(AppConfig.Single(o => o.Name == "PATHFOLDER_FILE_EXPORT").Value, segmenId + "-" + period + "-" + segmen.CompanyId + (isPartial ? "5-Partial" : "1") + ".zip");
                var files = new List<Entities.SegmenFileHistory>();
                File.Delete(zip);
                using (var archive = new ZipArchive(File.Create(zip), ZipArchiveMode.Create))
                    for (var number = 1; number <= count; number++)
                    {
                        var rows = lines.Skip((number - 1) * perFile).Take(perFile).ToList();
                        var values = parts.Select(o => o.IsUserInput == true ? o.Formula : Convert.ToString(this.Scalar(sql = "SELECT " + o.Formula, period, segmen.Code, rows.Count, number))).ToList();
                        var name = (values.Any() ? string.Join(".", values) : period + "." + segmen.Code) + (count > 1 ? "." + number : "") + ".txt";
                        var head = values.Any() ? string.Join(delimiter, values) : null;
                        var bytes = new UTF8Encoding(false).GetBytes(string.Concat((head == null ? rows : new[] { head }.Concat(rows)).Select(o => o + "\r\n")));
                        using (var stream = archive.CreateEntry(name).Open())
                            stream.Write(bytes, 0, bytes.Length);
                        files.Add(new Entities.SegmenFileHistory
                        {
                            SegmenId = segmenId, Period = period, FileName = name, Header = head, TotalRowSegmen = lines.Count, TotalRowFile = rows.Count,
                            StartRow = (number - 1) * perFile + 1, EndRow = (number - 1) * perFile + rows.Count, FileSize = bytes.Length, ModifiedDate = DateTime.Now, ObjectState = ObjectState.Added
                        });
                    }
                SegmenFileHistory.AddRange(files);
            }
            catch (Exception e)
            {
                status = "Failed";
                TransactionLog.Add(new Entities.TransactionLog { Module = "Export", Action = "JobExportToTxt", ErrorMessage = e.Message, FailedQuery = sql, ProcessDate = DateTime.Now, ObjectState = ObjectState.Added });
            }
            var history = SegmenFeedingHistory.FirstOrDefault(o => o.SegmenId == segmenId && o.Period == period);
            if (history != null)
            {
                if (isPartial)
                    history.FileTextPartialStatus = status;
                else
                    history.FileTextStatus = status;
                history.ObjectState = ObjectState.Modified;
            }
            SaveChanges();
            Count(segmen, Stages["ExportToTxt"], -1);
        }

        public Task<int> JobExportToExcel(string segmenIds, int year, int month)
        {
            throw new NotImplementedException("JobExportToExcel");
        }

        /// <summary>
        /// The segment's correction and validation runs, newest first, ProcessBy as DisplayName.
        /// </summary>
        public IEnumerable<ValidationCorrectionLog> GetListValidationCorrectionLog(int segmenId)
        {
            using (var command = this.Command("SELECT l.`CorrectionGuid`, l.`Action`, l.`Start`, l.`End`, l.`TotalFailed`, l.`TotalWarning`, u.`DisplayName` AS `ProcessBy` "
                + "FROM `dbo`.`ValidationCorrectionLog` l LEFT JOIN `dbo`.`User` u ON u.`UserId` = l.`ProcessBy` WHERE l.`SegmenId` = @p0 ORDER BY l.`Start` DESC", segmenId))
            using (var reader = command.ExecuteReader())
                return reader.MapToList<ValidationCorrectionLog>() ?? new List<ValidationCorrectionLog>();
        }

        /// <summary>
        /// A page of the rows of the segment's run correctionGuid, in the order written.
        /// </summary>
        public Data<ValidationCorrectionLogDetail> GetListValidationCorrectionLogDetail(int segmenId, string correctionGuid, int pageNumber, int pageSize)
        {
            const string from = "FROM `dbo`.`ValidationCorrectionLogDetail` d JOIN `dbo`.`ValidationCorrectionLog` l ON l.`CorrectionGuid` = d.`CorrectionGuid` "
                + "WHERE l.`SegmenId` = @p0 AND d.`CorrectionGuid` = @p1";
            var count = Convert.ToInt32(this.Scalar("SELECT COUNT(*) " + from, segmenId, correctionGuid));
            using (var command = this.Command("SELECT d.`DataId`, d.`Type`, d.`Result`, d.`Message` " + from + " ORDER BY d.`ValidationCorrectionLogDetailId` LIMIT @p2 OFFSET @p3",
                segmenId, correctionGuid, pageSize, pageSize * (pageNumber - 1)))
            using (var reader = command.ExecuteReader())
                return new Data<ValidationCorrectionLogDetail> { Paging = Page(pageNumber, pageSize, count), Content = reader.MapToList<ValidationCorrectionLogDetail>() ?? new List<ValidationCorrectionLogDetail>() };
        }

        /// <summary>
        /// Removes row dataId of the period, logged as "Delete"; the rows stay as the version they
        /// were.
        /// </summary>
        public Task<int> DeleteDataReportItem(int segmenId, int dataId, int period, int processBy)
        {
            var columns = this.PeriodColumns(segmenId, period).Select(o => o.ColumnName).ToList();
            return Task.FromResult(this.WriteRows(segmenId, period, processBy, "Delete", columns, new List<Tuple<string, long, List<string>>> { Tuple.Create("Delete", (long)dataId, new List<string>()) }));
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

        /// <summary>
        /// A page of the period's rows of the given type: 'P' (pending) or 'N' as T_Validation
        /// records them; a row never validated is 'N'.
        /// </summary>
        public Data<DynamicDto> GetListDataInformation(int segmenId, int period, string type, int pageNumber, int pageSize)
        {
            var segmen = Segmen.Single(o => o.SegmenId == segmenId);
            return this.ReadRows(segmen, period, ReportTable.Name(segmen) + " t LEFT JOIN " + ReportTable.Name(segmen, ReportTable.Validation) + " v ON v.`Id` = t.`Id`",
                "t.`Period` = @p0 AND COALESCE(v.`Type`, 'N') = @p1", new List<object> { period, type }, pageNumber, pageSize);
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
        /// <summary>
        /// A page of rows (Id, then the period's columns, in Id order) of from (aliased t) where the
        /// condition holds (values @p0, @p1, ...; the page adds two more); empty when the segment has
        /// no report table (never published).
        /// </summary>
        private Data<DynamicDto> ReadRows(Entities.Segmen segmen, int period, string from, string where, List<object> values, int pageNumber, int pageSize)
        {
            if (!this.HasTable(segmen))
                return new Data<DynamicDto> { Paging = Page(pageNumber, pageSize, 0), Content = new DynamicDto { Column = new List<object>(), Data = new List<object>() } };
            var count = Convert.ToInt32(this.Scalar("SELECT COUNT(*) FROM " + from + " WHERE " + where, values.ToArray()));
            var columns = "t.`Id`" + string.Concat(this.PeriodColumns(segmen.SegmenId, period).Select(o => ", t." + ReportTable.Quote(o.ColumnName)));
            values.Add(pageSize);
            values.Add(pageSize * (pageNumber - 1));
            using (var command = this.Command("SELECT " + columns + " FROM " + from + " WHERE " + where + " ORDER BY t.`Id` LIMIT @p" + (values.Count - 2) + " OFFSET @p" + (values.Count - 1), values.ToArray()))
                return new Data<DynamicDto> { Paging = Page(pageNumber, pageSize, count), Content = DynamicObject.Build(command) };
        }

        /// <summary>
        /// The condition that a row (alias t) of the period is partial: its partial-key column holds
        /// the CIF of a DataPartial linked to the segment (@p{parameter} = segmenId); never without
        /// a partial-key column.
        /// </summary>
        private string PartialRows(Entities.Segmen segmen, int period, int parameter)
        {
            var key = this.PeriodColumns(segmen.SegmenId, period).FirstOrDefault(o => o.IsPartialKeyColumn == true);
            return key == null ? "0 = 1" : "t." + ReportTable.Quote(key.ColumnName) + " IN " + PartialCifs(parameter);
        }

        /// <summary>
        /// The CIFs of the DataPartial rows linked to the segment (@p{parameter} = segmenId), as a subquery.
        /// </summary>
        private static string PartialCifs(int parameter)
        {
            return "(SELECT p.`CIF` FROM `dbo`.`DataPartial` p JOIN `dbo`.`DataPartialDetail` d ON d.`DataPartialId` = p.`DataPartialId` WHERE d.`SegmenId` = @p" + parameter + ")";
        }

        /// <summary>
        /// The current data version of the segment's period (0: none).
        /// </summary>
        private int DataVersion(int segmenId, int period)
        {
            return Convert.ToInt32(this.Scalar("SELECT COALESCE(MAX(`Version`), 0) FROM `dbo`.`SegmenDataVersion` WHERE `SegmenId` = @p0 AND `Period` = @p1", segmenId, period));
        }

        /// <summary>
        /// A write of the period's rows (layout: data versions): the current rows are kept as
        /// version v when v > 0, write runs, and version v + 1 is recorded.
        /// </summary>
        private void WriteDataVersion(Entities.Segmen segmen, int period, int? processBy, Action write)
        {
            var version = this.DataVersion(segmen.SegmenId, period);
            var names = string.Concat(this.PeriodColumns(segmen.SegmenId, period).Select(o => ", " + ReportTable.Quote(o.ColumnName)));
            if (version > 0)
                this.Execute("INSERT INTO " + ReportTable.Name(segmen, ReportTable.Version) + " (`Id`, `Period`, `Version`" + names + ") SELECT `Id`, `Period`, @p1" + names
                    + " FROM " + ReportTable.Name(segmen) + " WHERE `Period` = @p0", period, version);
            write();
            this.Execute("INSERT INTO `dbo`.`SegmenDataVersion` (`SegmenId`, `Period`, `Version`, `ModifiedDate`, `ModifiedBy`) VALUES (@p0, @p1, @p2, NOW(3), @p3)",
                segmen.SegmenId, period, version + 1, processBy);
        }

        private object Scalar(string sql, params object[] values)
        {
            using (var command = this.Command(sql, values))
                return command.ExecuteScalar();
        }

        private static Paging Page(int pageNumber, int pageSize, int count)
        {
            return new Paging { CurrentPage = pageNumber, TotalCount = count, TotalPages = (int)Math.Ceiling((double)count / pageSize) };
        }

        /// <summary>
        /// The segment with the statuses of its SegmenFeedingHistory row of the period (null: of its
        /// latest period), ModifiedBy as the user's DisplayName.
        /// </summary>
        private DataSegmen SegmenStatus(Entities.Segmen segmen, int? period)
        {
            var history = SegmenFeedingHistory.Where(o => o.SegmenId == segmen.SegmenId && (period == null || o.Period == period))
                .OrderByDescending(o => o.Period).FirstOrDefault() ?? new Entities.SegmenFeedingHistory();
            return new DataSegmen
            {
                SegmenId = segmen.SegmenId, Code = segmen.Code, Name = segmen.Name, VersionUsed = history.VersionUsed ?? 0,
                FileExcelStatus = history.FileExcelStatus, FileExcelPartialStatus = history.FileExcelPartialStatus, FileTextStatus = history.FileTextStatus,
                FileTextPartialStatus = history.FileTextPartialStatus, GenerateStatus = history.GenerateStatus, ValidationStatus = history.ValidationStatus,
                ArchiveStatus = history.ArchiveStatus, ArchiveDate = history.ArchiveDate, FileExcelErrorStatus = history.FileExcelErrorStatus,
                ModifiedDate = history.ModifiedDate, ModifiedBy = User.Where(u => u.UserId == history.ModifiedBy).Select(u => u.DisplayName).FirstOrDefault()
            };
        }

        /// <summary>
        /// A write of the period's rows by a correction run (layout: data versions): the current rows
        /// are kept as version v, each row is applied ("Insert" with the values of columns, "Update"
        /// of Id, "Delete" of Id) and logged with its result, the run is logged under action, and
        /// version v + 1 is recorded. Returns the number of rows written.
        /// </summary>
        private int WriteRows(int segmenId, int period, int processBy, string action, List<string> columns, List<Tuple<string, long, List<string>>> rows)
        {
            var segmen = Segmen.Single(o => o.SegmenId == segmenId);
            var table = ReportTable.Name(segmen);
            var names = string.Concat(columns.Select(o => ", " + ReportTable.Quote(o)));
            var start = DateTime.Now;
            var guid = Guid.NewGuid().ToString();
            int written = 0, failed = 0;
            using (var transaction = Database.BeginTransaction())
            {
                WriteDataVersion(segmen, period, processBy, () =>
                {
                    foreach (var row in rows)
                    {
                        var id = row.Item2;
                        var values = new List<object> { id, period };
                        values.AddRange(row.Item3.Select(o => o == string.Empty ? null : o));
                        var count = 0;
                        var message = row.Item3.Count + " values for " + columns.Count + " columns";
                        if (row.Item1 == "Delete")
                            count = this.Execute("DELETE FROM " + table + " WHERE `Id` = @p0 AND `Period` = @p1", id, period);
                        else if (row.Item3.Count == columns.Count && row.Item1 == "Insert")
                        {
                            count = this.Execute("INSERT INTO " + table + " (`Period`" + names + ") VALUES (@p1" + string.Concat(columns.Select((o, i) => ", @p" + (i + 2))) + ")", values.ToArray());
                            id = Convert.ToInt64(this.Scalar("SELECT LAST_INSERT_ID()"));
                        }
                        else if (row.Item3.Count == columns.Count)
                            count = this.Execute("UPDATE " + table + " SET " + string.Join(", ", columns.Select((o, i) => ReportTable.Quote(o) + " = @p" + (i + 2)))
                                + " WHERE `Id` = @p0 AND `Period` = @p1", values.ToArray());
                        if (row.Item1 == "Delete" || row.Item3.Count == columns.Count)
                            message = count > 0 ? row.Item1 + " of row " + id : "Row " + id + " is not in period " + period;
                        written += count;
                        failed += count > 0 ? 0 : 1;
                        this.Execute("INSERT INTO `dbo`.`ValidationCorrectionLogDetail` (`CorrectionGuid`, `DataId`, `Type`, `Result`, `Message`) VALUES (@p0, @p1, @p2, @p3, @p4)",
                            guid, id, row.Item1, count > 0 ? "Success" : "Failed", message);
                    }
                });
                this.Execute("INSERT INTO `dbo`.`ValidationCorrectionLog` (`CorrectionGuid`, `SegmenId`, `Period`, `Action`, `Start`, `End`, `TotalFailed`, `TotalWarning`, `ProcessBy`) "
                    + "VALUES (@p0, @p1, @p2, @p3, @p4, NOW(3), @p5, 0, @p6)", guid, segmenId, period, action, start, failed, processBy);
                transaction.Commit();
            }
            return written;
        }
    }
}
