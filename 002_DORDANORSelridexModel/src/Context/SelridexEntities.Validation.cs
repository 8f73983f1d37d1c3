using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using System.Collections.Generic;
using System;

namespace DORDANOR.Selridex.Model.Context
{
    public partial class SelridexEntities : IValidation
    {
        public IEnumerable<ValidationInformationProcess> GetListValidationInformationProcess(string segmenId, int period, int companyId)
        {
            throw new NotImplementedException("GetListValidationInformationProcess");
        }

        public void ValidationProcess(string segmenIds, int period, int processBy)
        {
            throw new NotImplementedException("ValidationProcess");
        }

        public bool TechnicalValidationExcel(int segmenId, string fileName, int period)
        {
            throw new NotImplementedException("TechnicalValidationExcel");
        }

        public Data<SegmenValidationResultDetail> GetListValidationFailedMessage(int segmenValidationResultId, int pageNumber, int pageSize, string columnName)
        {
            throw new NotImplementedException("GetListValidationFailedMessage");
        }

        public void ValidationPartialProcess(string segmenIds, int period, int processBy)
        {
            throw new NotImplementedException("ValidationPartialProcess");
        }

        public IEnumerable<ColumnLogValidation> GetListColumnErrorValidation(int segmenId)
        {
            throw new NotImplementedException("GetListColumnErrorValidation");
        }

        public DynamicDto GetListCalculationValidationResult(int segmenId, int period)
        {
            throw new NotImplementedException("GetListCalculationValidationResult");
        }

        public Data<DynamicDto> GetCIFErrorValidation(int segmenId, int period, int processBy, int pageIndex, int pageSize, int action)
        {
            throw new NotImplementedException("GetCIFErrorValidation");
        }

        public Data<DynamicDto> GetCalculationCIFDebitur(int segmenId, int period)
        {
            throw new NotImplementedException("GetCalculationCIFDebitur");
        }

        public Data<DynamicDto> GetRowInformationCount(int segmenId, int period)
        {
            throw new NotImplementedException("GetRowInformationCount");
        }
    }
}
