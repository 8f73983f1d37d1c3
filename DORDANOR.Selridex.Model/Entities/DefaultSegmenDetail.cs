/*
 * EF6 entity for one default column definition: name, type, format, optional length, MCO,
 * reference category, validation regex, description and a nullable IsDataOperation flag.
 */
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class DefaultSegmenDetail : Entity
    {
        public int DefaultSegmenDetailId { get; set; }
        public string ColumnName { get; set; }
        public string ColumnType { get; set; }
        public string ColumnFormat { get; set; }
        public int? Length { get; set; }
        public string MCO { get; set; }
        public string ReferenceCategory { get; set; }
        public string Regex { get; set; }
        public string Description { get; set; }
        public bool? IsDataOperation { get; set; }
    }
}
