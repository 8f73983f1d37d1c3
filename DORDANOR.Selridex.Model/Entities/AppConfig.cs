/*
 * Holds one named setting with its Value and Category as strings, keyed by AppConfigId through
 * EF's key convention.
 */
using Repository.Pattern.Ef6;

namespace DORDANOR.Selridex.Model.Entities
{
    public class AppConfig : Entity
    {
        public int AppConfigId { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public string Category { get; set; }
    }
}
