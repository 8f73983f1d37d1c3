/*
 * Holds a reporting file id with nullable period, and a separate string id-and-name pair.
 */
namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class PeriodModel
    {
        public int ReportingFileId { get; set; }
        public int? Period { get; set; }
    }

    public class PeriodDateModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
