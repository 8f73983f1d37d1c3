/*
 * Manages Company records. Inserts and updates go through CompanyRepository helpers, while
 * deletion and initial data generation run as asynchronous stored procedures. Before an update, a
 * logo given as a file name in the upload folder is read into bytes, and its extension is
 * rewritten as a base64 data-URI prefix. The upload folder is read from the AppConfig row named
 * UploadPath.
 */
using Repository.Pattern.Infrastructure;
using Repository.Pattern.Repositories;
using Service.Pattern;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Repository.Repositories;
using DORDANOR.Selridex.Service.Utilities;
using System;
using System.Linq;
using System.IO;
using Repository.Pattern.UnitOfWork;
using System.Threading.Tasks;

namespace DORDANOR.Selridex.Service
{
    public class CompanyService : Service<Company>, ICompanyService
    {
        private readonly IRepositoryAsync<Company> _repository;
        private readonly ICustomStoredProcedure _customStoredProcedures;
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;

        public CompanyService(IRepositoryAsync<Company> repository, ICustomStoredProcedure customStoredProcedures, IUnitOfWorkAsync unitOfWorkAsync)
            : base(repository)
        {
            _repository = repository;
            _customStoredProcedures = customStoredProcedures;
            _unitOfWorkAsync = unitOfWorkAsync;
        }

        public override void Update(Company entity)
        {
            #region base64 image

            // AppLogoExtension is expected in the form "name;type". When the second part is not
            // "base64", the first part names a file in the upload folder. For
            // "logo.png;image/png", the bytes of logo.png go into AppLogo and the extension
            // becomes "data:image/png;base64". A value already in that form is left alone. A
            // non-empty value without ';' makes the [1] index throw.
            if (!String.IsNullOrEmpty(entity.AppLogoExtension))
            {
                string logoContentType = entity.AppLogoExtension;

                if (logoContentType.Split(';')[1] != "base64")
                {
                    string path = GetUploadPath();

                    entity.AppLogo = new ConvertFileToBinary().FileToByte(CombineWithinFolder(path, (entity.AppLogoExtension).Split(';')[0]));
                    entity.AppLogoExtension = "data:" + (entity.AppLogoExtension).Split(';')[1] + ";base64";
                }
            }

            #endregion base64 image

            CompanyRepository.UpdateRegulatorCompany(_repository, entity);
        }

        public override void Insert(Company entity)
        {
            CompanyRepository.InsertAll(_repository, entity);
        }

        public async Task<int> DeleteCompany(int companyId)
        {
            return await _customStoredProcedures.DeleteCompany(companyId);
        }

        public async Task<int> GenerateInitialData(Company entity)
        {
            return await _customStoredProcedures.GenerateInitialData(entity.CompanyId);
        }

        /// <summary>
        /// Applies the same containment rule as in AppConfigService: the resolved path must lie
        /// under the upload folder, otherwise UnauthorizedAccessException is thrown.
        /// </summary>
        private static string CombineWithinFolder(string basePath, string fileName)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            string fullPath = Path.GetFullPath(Path.Combine(baseFull, fileName));
            string prefix = baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseFull : baseFull + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException("The file name must refer to a file inside the upload folder.");
            return fullPath;
        }

        public string GetUploadPath()
        {
            // Single throws when there is no UploadPath row or when there is more than one.
            return _repository.GetRepository<AppConfig>().Queryable().Single(o => o.Name.Equals("UploadPath")).Value;
        }

        /// <summary>
        /// Clearing Version makes AppConfigService.ProductKey return null for this company. An
        /// unknown companyId is ignored, and the change is only handed to _repository.Update, with
        /// no save call made here.
        /// </summary>
        public void RemoveVersion(int companyId)
        {
            var company = _repository.Queryable().FirstOrDefault(o => o.CompanyId == companyId);
            
            if (company != null) { 
                company.Version = null;
                _repository.Update(company);
            }
        }
    }
}
