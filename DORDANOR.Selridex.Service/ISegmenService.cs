/*
 * Declares the main service contract for Segmen entities, combining the generic IService<Segmen>
 * operations with IPermission checks and ISegmen. It covers defining a segmen through its columns,
 * mapping, headers, data mappers and relations, then publishing it, generating its table and
 * restoring an earlier version. Report data is read and exported by segmen, year and month, with
 * paging and an optional search column. Several export, import and backup calls take a string
 * array of parameters whose layout the implementation defines.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Service.Abstracts;
using Service.Pattern;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DORDANOR.Selridex.Service
{
    public interface ISegmenService : IService<Segmen>, IPermission, ISegmen
    {
        void Publish(Segmen segmen);
        /// <summary>
        /// Asynchronous, like Restore and SetOperationD; callers must await the Task to see its int
        /// result and any exception.
        /// </summary>
        Task<int> GenerateTable(Segmen segmen);
        void SaveMapping(Segmen segmen);
        void SaveHeader(FileNameHeader fileNameHeader);
        Task<int> Restore(int segmenId, int version, int userId);
        void SaveColumns(Segmen segmen);
        object GetYears(int companyId);
        void SaveDataMapper(SegmenDetail segmenDetail);
        void DeleteDataMapper(int segmenDetailId);
        void ExportFile(string[] parameters);
        void ImportExcel(string[] parameters);
        void BackupDataReport(string[] parameters, int userId, int companyId);
        void NotifyBackupDataReport(string[] parameters, int userId, int companyId);
        object GetListColumnSegmenDetail(int segmenId);
        void SaveSegmentRelation(IEnumerable<SegmentRelation> entities);
        /// <summary>
        /// Takes several segmen ids in one string, as InsertNotification does, together with year,
        /// month and a numeric file type.
        /// </summary>
        void ExportFileByType(string segmenIds, int year, int month, int fileType);
        Data<DynamicDto> AddNewInlineReport(int segmenId, int year, int month);
        void ExportTemplateFile(int segmenId, int year, int month, int fileType);
        IEnumerable<CustomSegmenRelation> GetSegmenRelation();
        /// <summary>
        /// When omitted, searchSegmenDetailId is 0 and searchContain is null; how these defaults
        /// act as filters is left to the implementation.
        /// </summary>
        Data<DynamicDto> GetListDataReport(int segmenId, int year, int month, int pageNumber, int pageSize, int version, int searchSegmenDetailId = 0, string searchContain = null);
        Data<DynamicDto> GetListDataPartialReport(int segmenId, int year, int month, int pageNumber, int pageSize, int version, int searchSegmenDetailId = 0, string searchContain = null);
        void SetNoActiveReplacement(IEnumerable<SegmenDetail> entities);
        SegmenFeedingHistory GetSegmenFeedingHistory(int segmenId, int year, int month);
        void MultipleDownload(FileDownload fileDownload);
        void ExportFromMultipleDownload(FileDownload fileDownload);
        void InsertNotification(string segmenIds, int year, int month, int processBy, bool isPartial, int companyId);
        void ImportPartialOJKReport(IEnumerable<OJKFileReport> entities, int userId, int companyId);
        DynamicDto GetDataArchiveById(int companyId, int segmenId, int year, int month, int rowId);
        Task<int> SetOperationD(int segmenId, int period, int dataId, int processBy);
        IEnumerable<SegmenFeedingHistory> GetListSegmenFeedingHistory();
        void DeleteColumns(Segmen segmen);
        void NotifyExportExcel(string[] parameters, int userId, int companyId);
        string GenerateFileExcelDataPartialFeedbackMessage(int segmenId);
        string GenerateFileExcelDetailInformation(int segmenId, int period, int type);
		void UpdateStatusProcessExport(int segmenId, string type);

	}
}
