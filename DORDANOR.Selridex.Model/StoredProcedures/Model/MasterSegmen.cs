/*
 * Adds fields to the Segmen entity: period name, status, delimiter code, modifier name, and
 * publish text, publish message and a flag for enabling publish.
 */
namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class MasterSegmen : Entities.Segmen
    {
        public string PeriodName { get; set; }
        public string Publish { get; set; }
        public string Status { get; set; }
        public string DelimiterCode { get; set; }
        public bool EnabledPublish { get; set; }
        public string PublishMessage { get; set; }
        public string ModifiedName { get; set; }
    }
}
