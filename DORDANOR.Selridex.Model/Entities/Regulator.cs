/*
 * Describes one regulator by name and description and holds two navigation collections: its
 * regulator reporting types and its companies. The constructor starts both as empty HashSets, so a
 * new regulator can take items at once.
 */
namespace DORDANOR.Selridex.Model.Entities
{
    using System.Collections.Generic;
    
    public class Regulator : Repository.Pattern.Ef6.Entity
    {
        private int _regulatorId;
        private string _name;
        private string _description;
        private ICollection<RegulatorReportingType> _regulatorReportingType;
        private ICollection<Company> _company;

        public Regulator()
        {
            this.RegulatorReportingType = new HashSet<RegulatorReportingType>();
            this.Company = new HashSet<Company>();
        }

        public int RegulatorId { get => _regulatorId; set => _regulatorId = value; }
        public string Name { get => _name; set => _name = value; }
        public string Description { get => _description; set => _description = value; }

        /// <summary>
        /// Virtual so Entity Framework 6 proxies can load the collections lazily.
        /// </summary>
        public virtual ICollection<RegulatorReportingType> RegulatorReportingType { get => _regulatorReportingType; set => _regulatorReportingType = value; }
        public virtual ICollection<Company> Company { get => _company; set => _company = value; }
    }
}
