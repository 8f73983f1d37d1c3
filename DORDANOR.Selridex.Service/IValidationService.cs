/*
 * Validation contract typed on Conditional entities that also includes IValidation; it starts a
 * validation run over segmens for one period and reads results and column errors afterwards.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using Service.Pattern;
using System.Collections.Generic;

namespace DORDANOR.Selridex.Service
{
    public interface IValidationService : IService<Conditional>, IValidation
    {
        void RunValidationProcess(string segmenIds, int period, int processBy, int companyId, bool isPartial);
        IEnumerable<SegmenValidationResult> GetListValidationResult(int segmenId, int year, int month, int companyId);
        /// <summary>
        /// Overload keyed by segmenId alone, without the year, month or company filters.
        /// </summary>
        IEnumerable<SegmenValidationResult> GetListValidationResult(int segmenId);
        ColumnErrorValidation ListColumnErrorValidation(int segmenId, int period);
    }
}
