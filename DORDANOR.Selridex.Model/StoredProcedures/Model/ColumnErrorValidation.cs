/*
 * Pairs a sequence of SegmenValidationResult entities with per-column error counts; each
 * ColumnLogValidation row ties a column name and its error count to a SegmenDetailId.
 */
using System.Collections.Generic;

namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class ColumnErrorValidation
    {
        public IEnumerable<Entities.SegmenValidationResult> SegmenValidationResult { get; set; }
        public IEnumerable<ColumnLogValidation> ColumnLogValidation { get; set; }
    }

    public class ColumnLogValidation
    {
        public int SegmenDetailId { get; set; }
        public string ColumnName { get; set; }
        public int ErrorCount { get; set; }
    }
}
