/*
 * Reads application settings and manages company license state, using repository lookups on
 * AppConfig together with calls on the custom stored-procedure object. License import reads an
 * encrypted file from the folder named by the VersionPath setting, decrypts it, splits it on '|'
 * and passes the version and expiry to the repository. The product-key methods share the private
 * ProductKey lookup, which returns a pipe-delimited string whose third field is a yyyyMMdd date.
 * ValidateProductKey compares that date with the database server's date.
 */
using Repository.Pattern.Repositories;
using Service.Pattern;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Repository.Enum;
using DORDANOR.Selridex.Repository.Repositories;
using DORDANOR.Selridex.Service.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace DORDANOR.Selridex.Service
{
    public class AppConfigService : Service<AppConfig>, IAppConfigService, IAppConfig
    {
        private readonly IRepositoryAsync<AppConfig> _repository;
        /// <summary>
        /// Stored-procedure gateway for license, version and server-date queries that do not go
        /// through the AppConfig repository.
        /// </summary>
        private readonly ICustomStoredProcedure _customStoredProcedures;
        public AppConfigService(IRepositoryAsync<AppConfig> repository, ICustomStoredProcedure customStoredProcedures) : base(repository)
        {
            _repository = repository;
            _customStoredProcedures = customStoredProcedures;
        }
        public override void Update(AppConfig entity)
        {
            base.Update(entity);
        }
        public string GetConfig(AppConfigs config)
        {
            return AppConfigRepository.FindByName(_repository, config);
        }

        public IEnumerable<AppConfig> GetReplaceQueryTemplates()
        {
            return AppConfigRepository.GetReplaceQueryTemplates(_repository);
        }

        public string FindCompanyIdentifier(int companyId)
        {
            return AppConfigRepository.FindCompanyIdentifier(_repository, companyId);
        }

        public bool IsExtendedVersion(int companyId)
        {
            return _customStoredProcedures.IsExtendedVersion(companyId);
        }

        public string GetVersionApplication(int companyId)
        {
            return _customStoredProcedures.GetVersionApplication(companyId);
        }

        public void BuildCompanyLicense(int companyId, string version, string dateUntil)
        {
            _customStoredProcedures.BuildCompanyLicense(companyId, version, dateUntil);
        }

        private string GetDateDBServer()
        {
            return _customStoredProcedures.GetDateDBServer();
        }

        /// <summary>
        /// The decrypted text must hold at least two '|' fields: the version first, then the expiry
        /// value. The repository call uses them to build the license and fills the out parameter.
        /// The decryption password joins licenseCompany and a fixed suffix with a hyphen.
        /// </summary>
        public bool PopulateLicenseFile(int companyId, string fileNameLic, string licenseCompany, out string _dateUntil)
        {
            // Resolving the path through CombineWithinFolder stops a name such as "..\other.lic"
            // from reading outside the VersionPath folder; such a name throws
            // UnauthorizedAccessException.
            string dir = CombineWithinFolder(GetConfig(AppConfigs.VersionPath), fileNameLic);
            string fileReader = File.ReadAllText(dir);
            string password = string.Format("{0}-{1}", licenseCompany, "LICENSE_PASSPHRASE_PLACEHOLDER");
            string[] arrPName = StringUtility.Decrypt(fileReader, password).Split('|');

            string version = arrPName[0];
            string dateUntill = arrPName[1];

            return AppConfigRepository.BuildCompanyLicense(_repository, companyId, version, dateUntill, out _dateUntil);
        }

        /// <summary>
        /// Resolves fileName against basePath, or against the current directory when basePath is
        /// null or empty, and returns the full path only if it lies under that folder. The prefix
        /// always ends in a separator, so with base C:\lic a result in C:\licx is rejected, and so
        /// is the base folder itself. The comparison ignores case. A rooted fileName replaces the
        /// base in Path.Combine and is then rejected unless it points inside the folder.
        /// </summary>
        private static string CombineWithinFolder(string basePath, string fileName)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            string fullPath = Path.GetFullPath(Path.Combine(baseFull, fileName));
            string prefix = baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseFull : baseFull + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException("The file name must refer to a file inside the version folder.");
            return fullPath;
        }

        public bool IsActiveLicense(int companyId)
        {
            return _customStoredProcedures.IsActiveLicense(companyId);
        }

        /// <summary>
        /// Returns null when ProductKey finds no key. Otherwise it returns an anonymous object
        /// whose key is the second '|' field and whose date is the third field, reformatted from
        /// yyyyMMdd to yyyy-MM-dd.
        /// </summary>
        public object GetProductKey(int companyId)
        {
            var producKey = ProductKey(companyId);

            if (producKey == null)
                return null;

            var arrProductKey = producKey.Split('|');
            var productKeyLicense = arrProductKey[1];
            var dateUntilLicense = DateTime.ParseExact(arrProductKey[2], "yyyyMMdd", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");

            return new { key = productKeyLicense, date = dateUntilLicense };
        }

        /// <summary>
        /// Returns "notactive" when the stored procedure reports no active license, and null when
        /// there is no key or the key has fewer than three fields. Otherwise it returns "active" or
        /// the expiry date text. The database server's date is used instead of the local clock, and
        /// both dates must be in yyyyMMdd form or ParseExact throws.
        /// </summary>
        public string ValidateProductKey(int companyId)
        {
            if (IsActiveLicense(companyId)){
                string producKey = ProductKey(companyId);
                
                if (producKey == null)
                    return null;

                var arrProductKey = producKey.Split('|');
                
                if (arrProductKey.Length < 3)
                    return null;

                var dateNow = DateTime.ParseExact(_customStoredProcedures.GetDateDBServer(), "yyyyMMdd", CultureInfo.InvariantCulture);

                var dateUntilLicense = DateTime.ParseExact(arrProductKey[2], "yyyyMMdd", CultureInfo.InvariantCulture);

                var timeSpane = DateTimeSpan.CompareDates(dateUntilLicense, dateNow);

                var result = "notactive";

                // When the span from DateTimeSpan.CompareDates has zero years and at most three
                // months, the result is the expiry date formatted as "dd, MMMM yyyy" in the
                // current culture, not "active".
                if (timeSpane.Years == 0) {
                    if (timeSpane.Months <= 3) {
                        result = dateUntilLicense.ToString("dd, MMMM yyyy");
                    }
                    else {
                        result = "active";
                    }
                }
                else {
                    result = "active";
                }

                return result;
            }
            
            return "notactive";
        }

        /// <summary>
        /// Returns null when the company row is missing or its Version is null, for example after
        /// CompanyService.RemoveVersion, so both cases count as having no key. Otherwise it returns
        /// the stored procedure's version string for the company.
        /// </summary>
        private string ProductKey(int companyId)
        {
            var companyReposity = _repository.GetRepository<Company>();

            var company = companyReposity.Find(companyId);

            if (company == null) {
                return null;
            }
            else {
                if (company.Version == null) {
                    return null;
                }
                else {
                    string producKey = _customStoredProcedures.GetVersionApplication(companyId);
                    return producKey;
                }
            }
        }
    }
}
