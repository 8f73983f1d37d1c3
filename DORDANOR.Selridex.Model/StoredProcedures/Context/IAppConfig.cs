/*
 * Per-company contract for version and extended-version lookup, license activity checks, and
 * building a license from a version and end date.
 */
namespace DORDANOR.Selridex.Model.StoredProcedures.Context
{
    public interface IAppConfig
    {
        bool IsExtendedVersion(int companyId);
        string GetVersionApplication(int companyId);
        void BuildCompanyLicense(int companyId, string version, string dateUntil);
        bool IsActiveLicense(int companyId);
    }
}
