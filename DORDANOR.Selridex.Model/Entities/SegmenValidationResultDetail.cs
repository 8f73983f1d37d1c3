/*
 * Entity for one message from a validation run, naming the column, data row id and file, and
 * flagging whether it is a warning rather than a failure. It links back to its parent result.
 */
using Repository.Pattern.Ef6;
using System;

namespace DORDANOR.Selridex.Model.Entities
{
    public partial class SegmenValidationResultDetail : Entity
    {
        public long SegmenValidationResultDetailId { get; set; }
        public Nullable<int> SegmenValidationResultId { get; set; }
        public string ColumnName { get; set; }
        public Nullable<int> DataId { get; set; }
        public Nullable<bool> IsWarning { get; set; }
        public string Message { get; set; }
        public string FileName { get; set; }
    
        public virtual SegmenValidationResult SegmenValidationResult { get; set; }
    }
}
