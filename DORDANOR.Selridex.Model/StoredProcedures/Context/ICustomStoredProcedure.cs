/*
 * Declares one interface that joins the data source, navigation, job, segment, reference,
 * validation, app config, reporting period file and repository contracts and adds further company,
 * log, backup and partial-data operations. A single implementation must therefore supply every
 * member of all of these interfaces. Callers can depend on this combined type or on one of its
 * narrower bases. Results come back in several shapes: Task<int>, paged Data<T>, DataTable, byte
 * arrays or nothing.
 */
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace DORDANOR.Selridex.Model.StoredProcedures.Context
{
    public interface ICustomStoredProcedure : IDataSource, INavigation, IJob, ISegmen, IReference, IValidation, IAppConfig, IReportingPeriodFile, ISelridexRepository
    {
        /// <summary>
        /// These three asynchronous members take a nullable id, so callers may pass null.
        /// </summary>
        Task<int> GenerateTable(int? segmenId);
        Task<int> GenerateInitialData(int? companyId);
        Task<int> DeleteCompany(int? companyId);
        bool IsPermitted(int userId, string navigationId, string accessName);
        void ClearUserActivityLog(int companyId);
        void ClearValidationActivityLog(int companyId);
        void ClearTransactionActivityLog(int companyId);
        /// <summary>
        /// isPartial defaults to false, so a call that omits it makes a non-partial request.
        /// </summary>
        void BackupDataReport(int segmenId, int year, int month, int userId, bool isPartial = false);
        void GenerateFileInformation(int segmenId, int period, bool isPartial);
        int GetCountDataTable(int segmenId, int period, bool isPartial);
        void CorrectionDataByExcel(int segmenId, int period, int processBy, string fileName);
        IEnumerable<ViewTransactionLog> GetViewTransactionLog();
        byte[] BuildCompanyVersion(int companyId);
        IEnumerable<ProcessTime> GetListProcessTime(int segmenId, int period, string type);
        void DeleteTempValidationLog(string tableName);
        ConditionalQuery TestConditionalQuery(ConditionalQuery entity);
        void DeleteGroup(int groupId);
        string GetDateDBServer();
        /// <summary>
        /// pageNumber and pageSize select the page returned inside Data&lt;T&gt;.
        /// </summary>
        Data<PartialDataSegmen> GetListDataPartialSegmen(int companyId, int year, int month, int pageNumber, int pageSize);
        Data<DynamicDto> GetListDataPartialFeedback(int segmenId, int pageNumber, int pageSize);
        void DeleteDetailDataPartial(int segmenId, string partialCode);

        DataTable GetListExcelDataInformation(int segmenId, int period, string type, int pageNumber, int pageSize);
    }

}
