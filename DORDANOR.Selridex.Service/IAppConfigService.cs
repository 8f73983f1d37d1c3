/*
 * Declares the application-configuration service contract, joining the generic AppConfig service
 * with IAppConfig and adding lookups keyed by an AppConfigs value or a company id.
 * PopulateLicenseFile returns a bool and passes a second string back through its out parameter,
 * and GetProductKey returns an untyped Object.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using Service.Pattern;
using System;
using System.Collections.Generic;
using DORDANOR.Selridex.Repository.Enum;

namespace DORDANOR.Selridex.Service
{
    /// <summary>
    /// Class AppConfig Service Interface
    /// </summary>
    public interface IAppConfigService : IService<AppConfig>, IAppConfig
    {
        string GetConfig(AppConfigs config);

        IEnumerable<AppConfig> GetReplaceQueryTemplates();

        string FindCompanyIdentifier(int companyId);

        bool PopulateLicenseFile(int companyId, string fileNameLic, string licenseCompany, out string _dateUntil);
        
        Object GetProductKey(int companyId);

        string ValidateProductKey(int companyId);

    }

}
