using System;
using System.Globalization;
using System.Linq;
using System.Text;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using Repository.Pattern.Infrastructure;

namespace DORDANOR.Selridex.Model.Context
{
    /// <summary>
    /// The company licence: Company.Version holds the text "companyId|productKey|yyyyMMdd" (the
    /// last field is the day the licence ends); no Version means no licence.
    /// </summary>
    public partial class SelridexEntities : IAppConfig
    {
        public bool IsExtendedVersion(int companyId)
        {
            return IsActiveLicense(companyId) && GetVersionApplication(companyId).Split('|')[1].IndexOf("Extended", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public string GetVersionApplication(int companyId)
        {
            var version = Company.Where(o => o.CompanyId == companyId).Select(o => o.Version).FirstOrDefault();
            return version == null ? null : Encoding.UTF8.GetString(version);
        }

        public void BuildCompanyLicense(int companyId, string version, string dateUntil)
        {
            var company = Company.Find(companyId);
            company.Version = Encoding.UTF8.GetBytes(string.Join("|", companyId, version, dateUntil));
            company.ObjectState = ObjectState.Modified;
            SaveChanges();
        }

        /// <summary>
        /// True while the licence's end day is not before the database server's date.
        /// </summary>
        public bool IsActiveLicense(int companyId)
        {
            var fields = (GetVersionApplication(companyId) ?? string.Empty).Split('|');
            DateTime dateUntil;
            return fields.Length > 2
                && DateTime.TryParseExact(fields[2], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateUntil)
                && dateUntil >= DateTime.ParseExact(GetDateDBServer(), "yyyyMMdd", CultureInfo.InvariantCulture);
        }
    }
}
