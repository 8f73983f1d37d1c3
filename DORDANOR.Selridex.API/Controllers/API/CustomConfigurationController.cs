/*
 * Exposes HTTP endpoints for three areas: a Windows service whose name comes from app settings,
 * the AppConfig records, and the product key and license file of the calling company. Each
 * endpoint hands its work to one injected service. Only SaveSystemConfiguration and
 * RemoveProductKey then commit through the shared unit of work with SaveChangesAsync; the reads,
 * the Windows service actions and the license build do not. CompanyId comes from the
 * SelridexApiController base and scopes every license and product key call.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Service;
using DORDANOR.Selridex.Service.Abstracts;
using Repository.Pattern.Infrastructure;
using Repository.Pattern.UnitOfWork;
using DORDANOR.Selridex.Signature;
using DORDANOR.Selridex.Signature.SignatureProperty;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using Configuration = System.Configuration.ConfigurationManager;

namespace DORDANOR.Selridex.API.Controllers.API
{
    [RoutePrefix("api/Configuration")]
    public class CustomConfigurationController : SelridexApiController
    {
        private readonly IWindowsServicesService _service;
        private readonly IAppConfigService _serviceAppConfig;
        private readonly ICompanyService _serviceCompany;
        /// <summary>
        /// The unit of work is shared with the injected services; the two writing endpoints commit
        /// through it, and Dispose releases it.
        /// </summary>
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;

        public CustomConfigurationController(IWindowsServicesService service, IAppConfigService serviceAppConfig, ICompanyService serviceCompany, IUnitOfWorkAsync unitOfWorkAsync)
        {
            _service = service;
            _serviceAppConfig = serviceAppConfig;
            _serviceCompany = serviceCompany;
            _unitOfWorkAsync = unitOfWorkAsync;            
        }

        #region WINDOWS SERVICE

        [HttpGet]
        [Route("StatusWindowsService")]
        [Logger("Get Status Windows Service")]
        public IHttpActionResult StatusWindowsService()
        {
            // The setting is read on every call, and all four Windows service endpoints read the
            // same key, so they always act on the same service.
            var serviceName = System.Configuration.ConfigurationManager.AppSettings["WindowsServiceName"];
            var service = _service.GetWindowsService(serviceName);

            return Ok(service);
        }

        [HttpGet]
        [Route("StartWindowsService")]
        [Logger("Start Windows Service")]
        public IHttpActionResult StartWindowsService()
        {
            var serviceName = System.Configuration.ConfigurationManager.AppSettings["WindowsServiceName"];
            var service = _service.Start(serviceName);

            return Ok(service);
        }

        [HttpGet]
        [Route("StopWindowsService")]
        [Logger("Stop Windows Service")]
        public IHttpActionResult StopWindowsService()
        {
            var serviceName = System.Configuration.ConfigurationManager.AppSettings["WindowsServiceName"];
            var service = _service.Stop(serviceName);

            return Ok(service);
        }

        [HttpGet]
        [Route("RestartWindowsService")]
        [Logger("Restart Windows Service")]
        public IHttpActionResult RestartWindowsService()
        {
            var serviceName = System.Configuration.ConfigurationManager.AppSettings["WindowsServiceName"];
            var service = _service.Restart(serviceName);

            return Ok(service);
        }

        #endregion

        #region CONFIGURATION SYSTEM

        [HttpGet]
        [Route("GetSystemConfiguration")]
        [Logger("Get System Configuration")]
        public IEnumerable<AppConfig> GetSystemConfiguration()
        {
            return _serviceAppConfig.Queryable();
        }

        [HttpPost]
        [Route("SaveSystemConfiguration")]
        [Logger("Save System Configuration")]
        public async Task<IHttpActionResult> SaveSystemConfiguration(AppConfig entity)
        {
            // The change is committed by the SaveChangesAsync that follows, and the response
            // echoes the entity as it was posted.
            _serviceAppConfig.Update(entity);
            await _unitOfWorkAsync.SaveChangesAsync();
            return Ok(entity);
        }
        #endregion

        #region LICENSE FOR SYSTEM
        [HttpGet]
        [Route("GetLicenseSystem")]
        [Logger("Get LicenseSystem")]
        public IHttpActionResult GetLicenseSystem(string companyName)
        {
            // The product key is validated for the caller's CompanyId, and the service's result
            // object is returned as is.
            var license = _serviceAppConfig.ValidateProductKey(CompanyId);
            return Ok(license);
        }

        [HttpPost]
        [Route("BuildLicenseCompany")]
        [Logger("Build License Company")]
        public IHttpActionResult BuildLicenseCompany(string fileName)
        {
            var productKey = "";
            // SignatureKey.Initial runs before SignatureParam.LicenseKey is read on the next line,
            // so whatever it sets up is in place when the key is passed on.
            SignatureKey.Initial();
            // productKey starts empty and is filled through the out parameter; it is returned only
            // when PopulateLicenseFile reports success, otherwise the caller gets a 400 with no
            // body.
            var success = _serviceAppConfig.PopulateLicenseFile(CompanyId, fileName, SignatureParam.LicenseKey, out productKey);
            if(success)
                return Ok(productKey);
            return BadRequest();
        }

        [HttpGet]
        [Route("GetProductKeyInformation")]
        [Logger("Get Product Key Information")]
        public IHttpActionResult GetProductKeyInformation()
        {
            var license = _serviceAppConfig.GetProductKey(CompanyId);
            return Ok(license);
        }

        [HttpPost]
        [Route("RemoveProductKey")]
        [Logger("Remove Product Key")]
        public async Task<IHttpActionResult> RemoveProductKey()
        {
            // Removes the stored version for the caller's company; nothing is written until the
            // following SaveChangesAsync completes.
            _serviceCompany.RemoveVersion(CompanyId);
            await _unitOfWorkAsync.SaveChangesAsync();
            return Ok();
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // The unit of work is released only on explicit disposal, and before base.Dispose, so
            // the base controller's own cleanup runs last.
            if (disposing)
            {
                _unitOfWorkAsync.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
