/*
 * Extension methods on the AppConfig repository read configuration rows by name or category, look
 * up a company's active reporting identifier and handle license dates. License dates arrive as
 * yyyyMMdd strings. ValidateLicense turns a start date and a field of a '|'-separated version
 * string into a day count. BuildCompanyLicense passes the version and end date to a database
 * routine on its own context and returns the end date as yyyy-MM-dd.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using DORDANOR.Selridex.Model.Context;
using System.Transactions;
using DORDANOR.Selridex.Model.Entities;
using Repository.Pattern.Repositories;
using DORDANOR.Selridex.Repository.Enum;
using System.Data.Entity;
using System.Data;
using System.Data.SqlTypes;
using Repository.Pattern.Ef6;
using DORDANOR.Selridex.Model.StoredProcedures.Model;

namespace DORDANOR.Selridex.Repository.Repositories
{
    public static class AppConfigRepository
    {
        public static string FindByName(this IRepository<AppConfig> repository, AppConfigs appConfig)
        {
            // The name is compared with the enum member's text. A missing row gives an empty
            // string rather than null, so callers cannot tell a missing key from an empty value.
            var entity = repository.Queryable().FirstOrDefault(o => o.Name.Equals(appConfig.ToString()));
            return entity != null ? entity.Value : string.Empty;
        }

        public static IEnumerable<AppConfig> GetReplaceQueryTemplates(this IRepository<AppConfig> repository)
        {
            return repository.Queryable().Where(o => o.Category == "ReplaceQueryTemplate");
        }

        public static string FindCompanyIdentifier(this IRepository<AppConfig> repository, int companyId)
        {
            // Only the first active row with reporting type id 2 is used. The result is
            // "Type-Identifier", or null when no row matches.
            var entity = repository.GetRepository<CompanyReportingType>().Queryable().FirstOrDefault(o => o.CompanyId == companyId && o.IsActive == true && o.RegulatorReportingTypeId == 2);
            return entity != null ? string.Format("{0}-{1}", entity.Type, entity.Identifier) : null;
        }

        public static string ValidateLicense(this IRepository<AppConfig> repository, string validFrom, string companyVersion)
        {
            // With fewer than three fields the method returns null. ParseExact throws if either
            // date is not exactly yyyyMMdd. The result is "days#yyyy-MM-dd": dates 30 days apart
            // give "30#" followed by the end date, and an end before the start gives a negative
            // count.
            var version = companyVersion.Split('|');
            if (version.Length > 2)
            {
                var validUntil = version[2];
                DateTime date1 = DateTime.ParseExact(validFrom, "yyyyMMdd", CultureInfo.InvariantCulture);
                DateTime date2 = DateTime.ParseExact(validUntil, "yyyyMMdd", CultureInfo.InvariantCulture);
                int datediff = (date2 - date1).Days;

                return String.Format("{0}#{1}", datediff, date2.ToString("yyyy-MM-dd"));
            }
            return null;
        }

        public static bool BuildCompanyLicense(this IRepository<AppConfig> repository, int companyId, string companyVersion, string validUntil, out string dateUntil)
        {
            if (validUntil != null)
            {
                // The routine runs on a fresh context, not the repository's. It runs before
                // validUntil is parsed, so a malformed date throws only after the routine has
                // already executed.
                var _dbContext = new SelridexEntities();
                _dbContext.BuildCompanyLicense(companyId, companyVersion, validUntil);

                DateTime date = DateTime.ParseExact(validUntil, "yyyyMMdd", CultureInfo.InvariantCulture);
                dateUntil = date.ToString("yyyy-MM-dd");
                return true;
            }

            dateUntil = null;
            return false;
        }
    }
}
