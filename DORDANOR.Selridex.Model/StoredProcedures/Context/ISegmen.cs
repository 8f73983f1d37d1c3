using DORDANOR.Selridex.Model.StoredProcedures.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace DORDANOR.Selridex.Model.StoredProcedures.Context
{
    /// <summary>
    /// Report segment contract covering browse, correction, versioning, export, partial data and
    /// validation rules.
    /// </summary>
    public interface ISegmen
    {
        /// <summary>
        /// Version picks which stored snapshot is restored.
        /// </summary>
        Task<int> RestoreSegmen(int? segmenId, int? version, int? userId);
        /// <summary>
        /// Version, together with the optional detail id and text, narrows the page; the defaults 0
        /// and null leave the search off.
        /// </summary>
        Data<DynamicDto> GetDataReport(int segmenId, int year, int month, bool isPartial, int pageNumber, int pageSize, int version, int searchSegmenDetailId = 0, string searchContain = null);
        DynamicDto GetDataReportItem(int segmenId, int year, int month, int dataId);
        /// <summary>
        /// Corrections arrive as one serialized string, and period is one combined value, unlike
        /// the separate year and month used for reading.
        /// </summary>
        Task<int> CorrectionDataReport(int segmenId, string data, int processBy, int period);
        /// <summary>
        /// Paging uses pageIndex here but pageNumber elsewhere, so check which base the procedure
        /// expects.
        /// </summary>
        Data<DataVersionReport> GetListDataVersionReport(int segmenId, int year, int month, int pageIndex, int pageSize);
        Task<int> Validate(int segmenId);

        /// <summary>
        /// Fungsi untuk mengambil list nama kolom dari table template report dan aturan template report
        /// </summary>
        IEnumerable<Column> GetListSegmenColumn(int segmenId, int year, int month);

        /// <summary>
        /// Fungsi untuk mengambil list data file export
        /// </summary>
        IEnumerable<FileExport> GetListFileExport(int segmenId, int year, int month);

        /// <summary>
        /// Get columns from template report
        /// </summary>
        /// <param name="segmenId">segmen template id</param>
        /// <param name="year">year for partition</param>
        /// <param name="month">month for partition</param>
        /// <returns>DataTable</returns>
        DataTable GetColumnTemplate(int segmenId, int year, int month);

        /// <summary>
        /// fungsi untuk mengambil list summary report
        /// </summary>
        /// <param name="companyId">company id</param>
        /// <param name="month">month</param>
        /// <param name="year">year</param>
        /// <param name="pageNumber">page number</param>
        /// <param name="pageSize">page size</param>
        Data<DataSegmen> GetListDataSegmen(int companyId, int year, int month, int pageNumber, int pageSize);

        /// <summary>
        /// Fungsi untuk mengambil list summary segment untuk dashboard
        /// </summary>
        IEnumerable<DataSegmen> GetListDataSegmenSummary(int companyId);

        /// <summary>
        /// fungsi untuk mengambil summary per segment
        /// disini menampilkan summary: berapa banyak full/utama, partial
        /// </summary>
        IEnumerable<MasterSegmen> GetListMasterSegmen(int companyId);

        /// <summary>
        /// fungsi generate tampilan utama dan tampilan partial beserta hasil sinkronisasi di txt
        /// </summary>
        void JobExportToTxt(int segmenId, int period, bool isPartial);

        /// <summary>
        /// Segment ids are one string, so one call can export several segments for the same year
        /// and month.
        /// </summary>
        Task<int> JobExportToExcel(string segmenIds, int year, int month);

        /// <summary>
        /// Fungsi untuk mendapatkan jenis validasi dan koreksi report
        /// </summary>
        /// <param name="segmenId">segment Template Id</param>
        IEnumerable<ValidationCorrectionLog> GetListValidationCorrectionLog(int segmenId);

        /// <summary>
        /// Fungsi untuk mengambil jens validasi dan hasil list rowData
        /// </summary>
        /// <param name="segmenId">segment Template Id</param>
        /// <param name="correctionGuid">correction Guid</param>
        /// <param name="pageNumber">page number</param>
        /// <param name="pageSize">page size</param>
        Data<ValidationCorrectionLogDetail> GetListValidationCorrectionLogDetail(int segmenId, string correctionGuid, int pageNumber, int pageSize);

        /// <summary>
        /// The period has to match the partition that holds dataId, or the item may not be found.
        /// </summary>
        Task<int> DeleteDataReportItem(int segmenId, int dataId, int period, int processBy);

        /// <summary>
        /// The period argument comes last, unlike most calls.
        /// </summary>
        Data<Entities.DataPartial> GetDataPartial(int companyId, int pageNumber, int pageSize, int period);

        /// <summary>
        /// Fungsi untuk tampilan import data parsial
        /// </summary>
        Task<int> ImportPartialReport(int startRow, int columnCIF, int processBy, string fileName, int delimiterId);
        /// <summary>
        /// The feedback file is tied to a user and a company.
        /// </summary>
        void ImportPartialFeedback(string fileName,
            int userId,
            int companyId);

        /// <summary>
        /// Clears partial data for one debtor CIF within one period.
        /// </summary>
        Task<int> ClearDataPartial(string noCIFDebitur, int period);
        /// <summary>
        /// Returns the entity after the procedure has filled it in, so callers should use the
        /// returned object.
        /// </summary>
        ReplacementQuery BuildDataReplacementQuery(ReplacementQuery entity);
        ReplacementQuery TestDataReplacementQuery(ReplacementQuery entity);
        IEnumerable<ImportMappingExcelResultModel> ImportTemplateMappingTable(string fileName, int dataSourceId, int processBy);
        /// <summary>
        /// Check this before archiving to avoid storing a second archive for the same company,
        /// period and segment.
        /// </summary>
        bool IsExistArchive(int companyId, int period, int segmenId);
        /// <summary>
        /// The end of the reporting period comes back as a string, so the caller parses it.
        /// </summary>
        string EndDayOfPeriodReporting();
        Data<DynamicDto> GetListDataInformation(int segmenId, int period, string type, int pageNumber, int pageSize);
        DataTable GetListMessageDataPartialFeedback(int segmenId);
        void PublishSegmenRuleValidation(int segmenId);
    }
}
