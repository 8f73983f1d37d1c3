/*
 * Holds one outcome for a nullable DataId: type, result and message strings.
 */
namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class ValidationCorrectionLogDetail
    {
        public int? DataId { get; set; }
        public string Type { get; set; }
        public string Result { get; set; }
        public string Message { get; set; }
    }
}
