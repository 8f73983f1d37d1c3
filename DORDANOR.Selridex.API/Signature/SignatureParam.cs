namespace DORDANOR.Selridex.Signature.SignatureProperty
{
    /// <summary>
    /// The licence signature values that SignatureKey.Initial loaded.
    /// </summary>
    public static class SignatureParam
    {
        public static string LicenseKey { get; set; }
    }
}
