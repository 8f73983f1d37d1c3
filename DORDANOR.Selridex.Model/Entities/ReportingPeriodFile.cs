/*
 * Records one reporting-period file entry: a period number, segmen code, LJK type and code, file
 * and row counts, an import status string, audit fields and two User references. Every value other
 * than ReportingFileId is nullable or a string, so an instance can carry nothing but its key.
 */
namespace DORDANOR.Selridex.Model.Entities
{
    using System;
    
    public class ReportingPeriodFile : Repository.Pattern.Ef6.Entity
    {
        private int _reportingFileId;
        /// <summary>
        /// A nullable int, unlike the DateTime Period on Reference, so the two period fields cannot
        /// be compared directly.
        /// </summary>
        private Nullable<int> _period;
        private string _segmenCode;
        private string _ljkType;
        private string _ljkCode;
        /// <summary>
        /// The counts are nullable, so null means no count has been stored, which is different from
        /// zero.
        /// </summary>
        private Nullable<int> _countFile;
        private Nullable<int> _totalRowSegmen;
        private string _importStatus;
        private Nullable<System.DateTime> _createdDate;
        private Nullable<int> _createdBy;
        private Nullable<System.DateTime> _modifiedDate;
        private Nullable<int> _modifiedBy;
        private User _user;
        private User _user1;

        public int ReportingFileId { get => _reportingFileId; set => _reportingFileId = value; }
        public Nullable<int> Period { get => _period; set => _period = value; }
        public string SegmenCode { get => _segmenCode; set => _segmenCode = value; }
        public string LJKType { get => _ljkType; set => _ljkType = value; }
        public string LJKCode { get => _ljkCode; set => _ljkCode = value; }
        public Nullable<int> CountFile { get => _countFile; set => _countFile = value; }
        public Nullable<int> TotalRowSegmen { get => _totalRowSegmen; set => _totalRowSegmen = value; }
        public string ImportStatus { get => _importStatus; set => _importStatus = value; }
        public Nullable<System.DateTime> CreatedDate { get => _createdDate; set => _createdDate = value; }
        public Nullable<int> CreatedBy { get => _createdBy; set => _createdBy = value; }
        public Nullable<System.DateTime> ModifiedDate { get => _modifiedDate; set => _modifiedDate = value; }
        public Nullable<int> ModifiedBy { get => _modifiedBy; set => _modifiedBy = value; }

        /// <summary>
        /// Two navigations of the same User type; the class does not state which of CreatedBy or
        /// ModifiedBy each one follows.
        /// </summary>
        public virtual User User { get => _user; set => _user = value; }
        public virtual User User1 { get => _user1; set => _user1 = value; }
    }
}
