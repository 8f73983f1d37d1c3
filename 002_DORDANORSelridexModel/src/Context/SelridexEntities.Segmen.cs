using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System;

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

        public IEnumerable<Column> GetListSegmenColumn(int segmenId, int year, int month)
        {
            throw new NotImplementedException("GetListSegmenColumn");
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

        public string EndDayOfPeriodReporting()
        {
            throw new NotImplementedException("EndDayOfPeriodReporting");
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
