/*
 * Declares the service contract for Conditional entities on top of IService<Conditional>: saving,
 * deleting and flagging conditionals, listing segmens per company, paging conditionals by segmen
 * and filters, and testing a ConditionalQuery.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using Service.Pattern;
using System.Collections.Generic;

namespace DORDANOR.Selridex.Service.Abstracts
{
    public interface IConditionalService : IService<Conditional>
    {
        IEnumerable<Operation1> GetOperationValidation();
        void SaveConditional(Conditional entity);
        void DeleteConditional(int conditionalId);
        /// <summary>
        /// Several ids come in one string, so callers and the implementation must agree on how they
        /// are packed.
        /// </summary>
        void SetActiveOrNoActiveConditional(string conditionalIds);
        void SetWarningConditional(string conditionalIds);
        IEnumerable<Segmen> GetListSegmenConditional(int companyId);
        Data<Conditional> GetListRoleValidationConditional(int segmenId, string columnName, string type, bool? isActive, int pageIndex, int pageSize);
        ConditionalQuery TestConditionalQuery(ConditionalQuery entity);
    }
}
