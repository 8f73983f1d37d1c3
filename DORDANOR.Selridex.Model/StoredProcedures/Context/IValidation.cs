/*
 * Declares validation operations by segment and period. These run full or partial validation, run
 * a technical check on an Excel file, and read results such as failed messages, column errors,
 * calculation results and CIF counts.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using System.Collections.Generic;

namespace DORDANOR.Selridex.Model.StoredProcedures.Context
{
    public interface IValidation
    {
        IEnumerable<ValidationInformationProcess> GetListValidationInformationProcess(string segmenId, int period, int companyId);
        /// <summary>
        /// Segment ids arrive as one string here, in ValidationPartialProcess and in
        /// GetListValidationInformationProcess, while the other members take one int segmenId.
        /// </summary>
        void ValidationProcess(string segmenIds, int period, int processBy);
        bool TechnicalValidationExcel(int segmenId, string fileName, int period);
        Data<SegmenValidationResultDetail> GetListValidationFailedMessage(int segmenValidationResultId, int pageNumber, int pageSize, string columnName);
        void ValidationPartialProcess(string segmenIds, int period, int processBy);
        IEnumerable<ColumnLogValidation> GetListColumnErrorValidation(int segmenId);
        DynamicDto GetListCalculationValidationResult(int segmenId, int period);
        Data<DynamicDto> GetCIFErrorValidation(int segmenId, int period, int processBy, int pageIndex, int pageSize, int action);
        Data<DynamicDto> GetCalculationCIFDebitur(int segmenId, int period);
        Data<DynamicDto> GetRowInformationCount(int segmenId, int period);
    }
}
