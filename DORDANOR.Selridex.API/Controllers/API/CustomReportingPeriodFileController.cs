/*
 * Exposes reporting period files over HTTP. Two read actions list the available periods and the
 * files for a chosen period, and one upload action imports a named file on behalf of the calling
 * user. The reads require one of the listed roles, while the upload is checked against the
 * module's Upload File permission. The unit of work is held only so it can be disposed with the
 * controller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Transactions;
using System.Web.Http;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Repository;
using DORDANOR.Selridex.Service;
using log4net;
using Newtonsoft.Json.Linq;
using Repository.Pattern.Ef6;
using Repository.Pattern.UnitOfWork;


namespace DORDANOR.Selridex.API.Controllers.API
{
    [RoutePrefix("api/ReportingPeriodFile")]
    public class CustomReportingPeriodFileController : SelridexApiController
    {
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;
        private readonly IReportingPeriodFileService _service;

        public CustomReportingPeriodFileController(IUnitOfWorkAsync unitOfWorkAsync, IReportingPeriodFileService service)
        {
            this._unitOfWorkAsync = unitOfWorkAsync;
            this._service = service;
        }

        
        [HttpGet]
        [Route("GetListPeriod")]
        [Logger("Get List Period")]
        [WebApiAuthorize("Sys Admin", "Admin","User")]
        public IEnumerable<PeriodModel> GetListPeriod()
        {
            return _service.GetListPeriod();
        }

        
        [HttpGet]
        [Route("GetListDataReportingPeriodFile")]
        [Logger("Get List Data Reporting Period File")]
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        public IEnumerable<Model.Entities.ReportingPeriodFile> GetListDataReportingPeriodFile(int? period)
        {
            // period is nullable and is passed on as given, so a request without it reaches the
            // service with null.
            return _service.GetListDataReportingPeriodFiles(period);
        }
        
        
        [HttpPost]
        [Route("SaveReportTablePeriodFile")]
        [Logger("Save Report Table Period File")]
        [SelridexWebApiAuthorize(ReportablePeriodFileModule.ModuleId, "Upload File")]
        public async Task<IHttpActionResult> SaveReportTablePeriodFile(string fileName, int processBy, bool isFile)
        {
            // The inherited UserId is passed as the acting user. Because the import is awaited,
            // the 200 is sent only after the import call finishes, and an exception from it
            // propagates out of the action.
            await _service.ImportReportTablePeriodFile(fileName, this.UserId, isFile);
            return Ok();
        }

        /// <summary>
        /// The unit of work is disposed here even though this controller never calls
        /// SaveChangesAsync on it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _unitOfWorkAsync.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
