/*
 * Lists a segment by id, code and name with one string per step: feeding, cleansing, validation,
 * export to text and archive.
 */
namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class JobQueue
    {
        public int SegmenId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Feeding { get; set; }
        public string Cleansing { get; set; }
        public string Validation { get; set; }
        public string ExportToTxt { get; set; }
        public string Archive { get; set; }
    }
}
