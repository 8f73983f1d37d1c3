/*
 * Names one reporting type and holds two navigation collections, its RegulatorReportingType links
 * and its Navigation entries, both started as empty HashSets by the constructor.
 */
namespace DORDANOR.Selridex.Model.Entities
{
    using System.Collections.Generic;
    
    public class ReportingType : Repository.Pattern.Ef6.Entity
    {
        private int _reportingTypeId;
        private string _name;
        private ICollection<RegulatorReportingType> _regulatorReportingType;
        private ICollection<Navigation> _navigation;

        public ReportingType()
        {
            this.RegulatorReportingType = new HashSet<RegulatorReportingType>();
            this.Navigation = new HashSet<Navigation>();
        }

        public int ReportingTypeId { get => _reportingTypeId; set => _reportingTypeId = value; }
        public string Name { get => _name; set => _name = value; }

        /// <summary>
        /// Virtual so Entity Framework 6 proxies can load these collections lazily on first access.
        /// </summary>
        public virtual ICollection<RegulatorReportingType> RegulatorReportingType { get => _regulatorReportingType; set => _regulatorReportingType = value; }
        public virtual ICollection<Navigation> Navigation { get => _navigation; set => _navigation = value; }
    }
}
