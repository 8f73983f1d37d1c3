/*
 * Carries the state of one segmen for listing: its id, code, name, version in use, a status string
 * per output and processing step, and archive and modification details.
 */
using System;
using System.Runtime.Serialization.Json;
using DORDANOR.Selridex.Model.Entities;

namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class DataSegmen
    {
        private int _segmenId;
        private string _code;
        private string _name;
        /// <summary>
        /// VersionUsed is a plain int, so an unset value reads as 0.
        /// </summary>
        private int _versionUsed;
        /// <summary>
        /// Every status is free text; the allowed values are not defined here, so comparisons rely
        /// on whatever the filling code writes.
        /// </summary>
        private string _fileExcelStatus;
        private string _fileExcelPartialStatus;
        private string _fileTextStatus;
        private string _fileTextPartialStatus;
        private string _generateStatus;                
        private string _validationStatus;        
        private string _archiveStatus;
        /// <summary>
        /// Nullable dates let a segmen that was never archived or changed report null rather than
        /// DateTime.MinValue.
        /// </summary>
        private DateTime? _archiveDate;
        private string _fileExcelErrorStatus;
        private DateTime? _modifiedDate;
        /// <summary>
        /// ModifiedBy is a string, unlike the int ids used for audit fields in CustomGroup.
        /// </summary>
        private string _modifiedBy;

        public int SegmenId { get => _segmenId; set => _segmenId = value; }
        public string Code { get => _code; set => _code = value; }
        public string Name { get => _name; set => _name = value; }
        public int VersionUsed { get => _versionUsed; set => _versionUsed = value; }
        public string FileExcelStatus { get => _fileExcelStatus; set => _fileExcelStatus = value; }
        public string FileExcelPartialStatus { get => _fileExcelPartialStatus; set => _fileExcelPartialStatus = value; }
        public string FileTextStatus { get => _fileTextStatus; set => _fileTextStatus = value; }
        public string FileTextPartialStatus { get => _fileTextPartialStatus; set => _fileTextPartialStatus = value; }
        public string GenerateStatus { get => _generateStatus; set => _generateStatus = value; }        
        public string ValidationStatus { get => _validationStatus; set => _validationStatus = value; }        
        public string ArchiveStatus { get => _archiveStatus; set => _archiveStatus = value; }
        public DateTime? ArchiveDate { get => _archiveDate; set => _archiveDate = value; }
        public string FileExcelErrorStatus { get => _fileExcelErrorStatus; set => _fileExcelErrorStatus = value; }
        public DateTime? ModifiedDate { get => _modifiedDate; set => _modifiedDate = value; }
        public string ModifiedBy { get => _modifiedBy; set => _modifiedBy = value; }
    }
}
