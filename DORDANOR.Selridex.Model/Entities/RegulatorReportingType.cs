/*
 * Links a Regulator to a ReportingType through two nullable keys, gives the link its own name and
 * description, and collects the CompanyReportingType entries that refer to it. The constructor
 * seeds that collection with an empty HashSet.
 */
namespace DORDANOR.Selridex.Model.Entities
{
    using System;
    using System.Collections.Generic;
    
    public class RegulatorReportingType : Repository.Pattern.Ef6.Entity
    {
        private int _regulatorReportingTypeId;
        /// <summary>
        /// Both keys are nullable, so a row may exist with either side unset; the matching
        /// Regulator or ReportingType navigation then has no key to follow.
        /// </summary>
        private Nullable<int> _reportingTypeId;
        private Nullable<int> _regulatorId;
        private string _name;
        private string _description;
        private ICollection<CompanyReportingType> _companyReportingType;
        private Regulator _regulator;
        private ReportingType _reportingType;

        public RegulatorReportingType()
        {
            this.CompanyReportingType = new HashSet<CompanyReportingType>();
        }

        public int RegulatorReportingTypeId { get => _regulatorReportingTypeId; set => _regulatorReportingTypeId = value; }
        public Nullable<int> ReportingTypeId { get => _reportingTypeId; set => _reportingTypeId = value; }
        public Nullable<int> RegulatorId { get => _regulatorId; set => _regulatorId = value; }
        public string Name { get => _name; set => _name = value; }
        public string Description { get => _description; set => _description = value; }

        /// <summary>
        /// Virtual members let Entity Framework 6 load these navigations lazily.
        /// </summary>
        public virtual ICollection<CompanyReportingType> CompanyReportingType { get => _companyReportingType; set => _companyReportingType = value; }
        public virtual Regulator Regulator { get => _regulator; set => _regulator = value; }
        public virtual ReportingType ReportingType { get => _reportingType; set => _reportingType = value; }
    }
}
