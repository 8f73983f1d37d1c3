/*
 * Flattens one validation rule into strings: a column and statement operation, source and target
 * segment-and-column pairs around a condition operation and value, an AndOr joiner and a message,
 * numbered by No.
 */
namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class Validation
    {
        public int No { get; set; }
        public int ValidationId { get; set; }
        public string ColumnName { get; set; }
        public string StatementOperation { get; set; }
        public string SegmentFrom { get; set; }
        public string ColumnNameFrom { get; set; }
        public string ConditionOperation { get; set; }
        public string Value { get; set; }
        public string SegmentTo { get; set; }
        public string ColumnNameTo { get; set; }
        public string AndOr { get; set; }
        public string Message { get; set; }
    }
}
