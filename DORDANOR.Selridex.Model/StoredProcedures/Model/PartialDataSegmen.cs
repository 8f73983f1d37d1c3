/*
 * Carries a segmen's partial-file, partial-validation, error-file and archive statuses, a
 * regulator feedback flag and modification details.
 */
using System;

namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    /// <summary>
    /// Shares SegmenId, Code, Name and several status fields with DataSegmen but derives from
    /// neither, so moving data between the two means copying each field.
    /// </summary>
    public class PartialDataSegmen
    {
        private int _segmenId;
        private string _code;
        private string _name;
        private string _fileExcelPartialStatus;
        private string _fileTextPartialStatus;
        /// <summary>
        /// ValidationPartialStatus and IsRegulatorFeedback appear only here; DataSegmen has no
        /// counterpart for them.
        /// </summary>
        private string _validationPartialStatus;
        private string _fileExcelErrorStatus;
        private string _archiveStatus;
        /// <summary>
        /// A plain bool, so an unset value reads as false.
        /// </summary>
        private bool _isRegulatorFeedback;
        private DateTime? _modifiedDate;
        private string _modifiedBy;

        public int SegmenId { get => _segmenId; set => _segmenId = value; }
        public string Code { get => _code; set => _code = value; }
        public string Name { get => _name; set => _name = value; }
        public string FileExcelPartialStatus { get => _fileExcelPartialStatus; set => _fileExcelPartialStatus = value; }
        public string FileTextPartialStatus { get => _fileTextPartialStatus; set => _fileTextPartialStatus = value; }
        public string ValidationPartialStatus { get => _validationPartialStatus; set => _validationPartialStatus = value; }
        public string FileExcelErrorStatus { get => _fileExcelErrorStatus; set => _fileExcelErrorStatus = value; }
        public string ArchiveStatus { get => _archiveStatus; set => _archiveStatus = value; }
        public bool IsRegulatorFeedback { get => _isRegulatorFeedback; set => _isRegulatorFeedback = value; }
        public DateTime? ModifiedDate { get => _modifiedDate; set => _modifiedDate = value; }
        public string ModifiedBy { get => _modifiedBy; set => _modifiedBy = value; }
    }
}
