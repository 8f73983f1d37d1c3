/*
 * Describes corrections to one data row in a segment; each detail names a column by id and name
 * with its current and new value, and repeats DataId.
 */
using System.Collections.Generic;


namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class SelridexRepositoryCorrection
    {
        public int SegmenId { get; set; }
        public long DataId { get; set; }
        public IEnumerable<SelridexRepositoryCorrectionDetail> SelridexRepositoryCorrectionDetail { get; set; }
    }

    public class SelridexRepositoryCorrectionDetail
    {
        public long DataId { get; set; }
        public int ColumnId { get; set; }
        public string ColumnName { get; set; }
        public string CurrentValue { get; set; }
        public string NewValue { get; set; }
    }
}
