/*
 * Mirrors every value of Reference under its own ReferenceHistoryId and adds a required
 * ExpiredDate. One row therefore holds a complete copy of a reference entry's fields together with
 * that date.
 */
namespace DORDANOR.Selridex.Model.Entities
{
    using System;
    
    public class ReferenceHistory : Repository.Pattern.Ef6.Entity
    {
        private int _referenceHistoryId;
        private Nullable<System.DateTime> _period;
        private string _category;
        private string _code;
        private string _description;
        private string _ljkCode;
        private string _description2;
        /// <summary>
        /// Nullable as in Reference, so a history row may carry no company.
        /// </summary>
        private Nullable<int> _companyId;
        private Nullable<System.DateTime> _createdDate;
        /// <summary>
        /// Unlike the other dates this one is not nullable, so an instance that never sets it holds
        /// DateTime.MinValue, the default for DateTime.
        /// </summary>
        private System.DateTime _expiredDate;
        private Company _company;

        public int ReferenceHistoryId { get => _referenceHistoryId; set => _referenceHistoryId = value; }
        public Nullable<System.DateTime> Period { get => _period; set => _period = value; }
        public string Category { get => _category; set => _category = value; }
        public string Code { get => _code; set => _code = value; }
        public string Description { get => _description; set => _description = value; }
        public string LJKCode { get => _ljkCode; set => _ljkCode = value; }
        public string Description2 { get => _description2; set => _description2 = value; }
        public Nullable<int> CompanyId { get => _companyId; set => _companyId = value; }
        public Nullable<System.DateTime> CreatedDate { get => _createdDate; set => _createdDate = value; }
        public System.DateTime ExpiredDate { get => _expiredDate; set => _expiredDate = value; }

        /// <summary>
        /// Virtual to allow lazy loading through Entity Framework 6 proxies.
        /// </summary>
        public virtual Company Company { get => _company; set => _company = value; }
    }
}
