/*
 * Inherits Conditional and also holds a separate Conditional instance, adding segment id, code,
 * name and column name.
 */
namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class ValidationConditional : Entities.Conditional
    {
        public int SegmenId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string ColumnName { get; set; }

        public Entities.Conditional Conditional { get; set; }
    }
}
