using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System;
using System.Linq;

namespace DORDANOR.Selridex.Model.Context
{
    public partial class SelridexEntities : ICustomStoredProcedure
    {
        public Task<int> GenerateTable(int? segmenId)
        {
            throw new NotImplementedException("GenerateTable");
        }

        public Task<int> GenerateInitialData(int? companyId)
        {
            throw new NotImplementedException("GenerateInitialData");
        }

        public Task<int> DeleteCompany(int? companyId)
        {
            throw new NotImplementedException("DeleteCompany");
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
            throw new NotImplementedException("ClearUserActivityLog");
        }

        public void ClearValidationActivityLog(int companyId)
        {
            throw new NotImplementedException("ClearValidationActivityLog");
        }

        public void ClearTransactionActivityLog(int companyId)
        {
            throw new NotImplementedException("ClearTransactionActivityLog");
        }

        public void BackupDataReport(int segmenId, int year, int month, int userId, bool isPartial = false)
        {
            throw new NotImplementedException("BackupDataReport");
        }

        public void GenerateFileInformation(int segmenId, int period, bool isPartial)
        {
            throw new NotImplementedException("GenerateFileInformation");
        }

        public int GetCountDataTable(int segmenId, int period, bool isPartial)
        {
            throw new NotImplementedException("GetCountDataTable");
        }

        public void CorrectionDataByExcel(int segmenId, int period, int processBy, string fileName)
        {
            throw new NotImplementedException("CorrectionDataByExcel");
        }

        public IEnumerable<ViewTransactionLog> GetViewTransactionLog()
        {
            throw new NotImplementedException("GetViewTransactionLog");
        }

        public byte[] BuildCompanyVersion(int companyId)
        {
            throw new NotImplementedException("BuildCompanyVersion");
        }

        public IEnumerable<ProcessTime> GetListProcessTime(int segmenId, int period, string type)
        {
            throw new NotImplementedException("GetListProcessTime");
        }

        public void DeleteTempValidationLog(string tableName)
        {
            throw new NotImplementedException("DeleteTempValidationLog");
        }

        public ConditionalQuery TestConditionalQuery(ConditionalQuery entity)
        {
            throw new NotImplementedException("TestConditionalQuery");
        }

        public void DeleteGroup(int groupId)
        {
            throw new NotImplementedException("DeleteGroup");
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

        public DataTable GetListExcelDataInformation(int segmenId, int period, string type, int pageNumber, int pageSize)
        {
            throw new NotImplementedException("GetListExcelDataInformation");
        }
    }
}
