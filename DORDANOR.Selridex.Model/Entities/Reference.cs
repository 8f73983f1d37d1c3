/*
 * Holds one reference entry: period, category, code, two descriptions, an LJKCode and an optional
 * owning company. Each value is stored in a private field behind a public property.
 */
namespace DORDANOR.Selridex.Model.Entities
{
    using System;
    
    public class Reference : Repository.Pattern.Ef6.Entity
    {
        private int _referenceId;
        private Nullable<System.DateTime> _period;
        private string _category;
        private string _code;
        private string _description;
        private string _ljkCode;
        private string _description2;
        /// <summary>
        /// Nullable, so a reference may belong to no company; when it is null there is no company
        /// key for the Company navigation to follow.
        /// </summary>
        private Nullable<int> _companyId;
        private Nullable<System.DateTime> _createdDate;
        private Company _company;

        public int ReferenceId { get => _referenceId; set => _referenceId = value; }
        public Nullable<System.DateTime> Period { get => _period; set => _period = value; }
        public string Category { get => _category; set => _category = value; }
        public string Code { get => _code; set => _code = value; }
        public string Description { get => _description; set => _description = value; }
        public string LJKCode { get => _ljkCode; set => _ljkCode = value; }
        public string Description2 { get => _description2; set => _description2 = value; }
        public Nullable<int> CompanyId { get => _companyId; set => _companyId = value; }
        public Nullable<System.DateTime> CreatedDate { get => _createdDate; set => _createdDate = value; }

        /// <summary>
        /// Virtual so Entity Framework 6 can load the company lazily through a proxy on first
        /// access.
        /// </summary>
        public virtual Company Company { get => _company; set => _company = value; }
    }
}
