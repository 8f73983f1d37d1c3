using DORDANOR.Selridex.Model.StoredProcedures.Context;
using System;

namespace DORDANOR.Selridex.Model.Context
{
    public partial class SelridexEntities : IAppConfig
    {
        public bool IsExtendedVersion(int companyId)
        {
            throw new NotImplementedException("IsExtendedVersion");
        }

        public string GetVersionApplication(int companyId)
        {
            throw new NotImplementedException("GetVersionApplication");
        }

        public void BuildCompanyLicense(int companyId, string version, string dateUntil)
        {
            throw new NotImplementedException("BuildCompanyLicense");
        }

        public bool IsActiveLicense(int companyId)
        {
            throw new NotImplementedException("IsActiveLicense");
        }
    }
}
