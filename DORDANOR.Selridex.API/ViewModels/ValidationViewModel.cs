/*
 * Carries one validation rule for display: its row number, id, target column, operation text and
 * message, plus the stored-procedure Validation rows that make up its conditions.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
namespace DORDANOR.Selridex.API.ViewModels
{
    public class ValidationViewModel
    {
        public int No { get; set; }
        public int ValidationId { get; set; }
        public string ColumnName { get; set; }
        public string StatementOperation { get; set; }
        /// <summary>
        /// These are the condition rows of this rule, as the stored-procedure model type
        /// Validation.
        /// </summary>
        public IEnumerable<Model.StoredProcedures.Model.Validation> ValidationCondition { get; set; }
        public string Message { get; set; }
    }
}
