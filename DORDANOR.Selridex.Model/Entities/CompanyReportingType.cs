/*
 * Ties a company to a reporting type. CompanyId is required and RegulatorReportingTypeId is
 * nullable, so a row may exist without a regulator reporting type.
 */
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class CompanyReportingType : Entity
    {
        public int CompanyReportingTypeId { get; set; }
        public int CompanyId { get; set; }
        public int? RegulatorReportingTypeId { get; set; }
        public string Type { get; set; }
        public string Identifier { get; set; }
        /// <summary>
        /// IsActive is nullable, so besides true and false it can hold no value at all.
        /// </summary>
        public bool? IsActive { get; set; }

        public virtual Company Company { get; set; }
        public virtual RegulatorReportingType RegulatorReportingType { get; set; }
    }
}
