/*
 * Carries one group row with its company, name, description, active flag, member count and who
 * created and last changed it, each as a plain get/set pair over a private field with no checks.
 */
namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class CustomGroup
    {
        /// <summary>
        /// Nullable ids and dates let an unset value stay null instead of defaulting to 0 or
        /// DateTime.MinValue.
        /// </summary>
        private int? _companyId;
        private int _groupId;
        private string _name;
        private string _description;
        private bool _isActive;
        /// <summary>
        /// Being int?, TotalMember keeps "no count" (null) apart from an empty group (0).
        /// </summary>
        private int? _totalMember;
        private System.DateTime? _lastModifiedDate;
        private int? _lastModifiedBy;
        /// <summary>
        /// Each audit id has a separate name string, and nothing here keeps the two in step.
        /// </summary>
        private string _lastModifiedByName;
        private System.DateTime? _createdDate;
        private int? _createdBy;
        private string _createdByName;
        public int? CompanyId { get => _companyId; set => _companyId = value; }
        public int GroupId { get => _groupId; set => _groupId = value; }
        public string Name { get => _name; set => _name = value; }
        public string Description { get => _description; set => _description = value; }
        public bool IsActive { get => _isActive; set => _isActive = value; }
        public int? TotalMember { get => _totalMember; set => _totalMember = value; }
        public System.DateTime? LastModifiedDate { get => _lastModifiedDate; set => _lastModifiedDate = value; }
        public int? LastModifiedBy { get => _lastModifiedBy; set => _lastModifiedBy = value; }
        public string LastModifiedByName { get => _lastModifiedByName; set => _lastModifiedByName = value; }
        public System.DateTime? CreatedDate { get => _createdDate; set => _createdDate = value; }
        public int? CreatedBy { get => _createdBy; set => _createdBy = value; }
        public string CreatedByName { get => _createdByName; set => _createdByName = value; }
    }
}
