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
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Model.StoredProcedures.Util;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System;
using System.Linq;

namespace DORDANOR.Selridex.Model.Context
{
    public partial class SelridexEntities : ISegmen
    {
        public Task<int> RestoreSegmen(int? segmenId, int? version, int? userId)
        {
            throw new NotImplementedException("RestoreSegmen");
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

        public IEnumerable<MasterSegmen> GetListMasterSegmen(int companyId)
        {
            throw new NotImplementedException("GetListMasterSegmen");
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

        public ReplacementQuery BuildDataReplacementQuery(ReplacementQuery entity)
        {
            throw new NotImplementedException("BuildDataReplacementQuery");
        }

        public ReplacementQuery TestDataReplacementQuery(ReplacementQuery entity)
        {
            throw new NotImplementedException("TestDataReplacementQuery");
        }

        public IEnumerable<ImportMappingExcelResultModel> ImportTemplateMappingTable(string fileName, int dataSourceId, int processBy)
        {
            throw new NotImplementedException("ImportTemplateMappingTable");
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

        public void PublishSegmenRuleValidation(int segmenId)
        {
            throw new NotImplementedException("PublishSegmenRuleValidation");
        }
    }
}
