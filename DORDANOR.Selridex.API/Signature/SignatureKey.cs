using System.Configuration;
using DORDANOR.Selridex.Signature.SignatureProperty;

namespace DORDANOR.Selridex.Signature
{
    /// <summary>
    /// Loads the licence signature values from the LicenseKey setting (appSettings), which ships
    /// empty: no key is held in code.
    /// </summary>
    public static class SignatureKey
    {
        public static void Initial()
        {
            SignatureParam.LicenseKey = ConfigurationManager.AppSettings["LicenseKey"] ?? string.Empty;
        }
    }
}
