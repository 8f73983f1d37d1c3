/*
 * Holds a single CIF string value as a plain settable property.
 */
namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class CIFErrorValidation
    {
        public string CIF { get; set; }
    }
}
