/*
 * Exposes HTTP endpoints that run validation over report segments for a period, read its results,
 * manage conditional validation rules, and correct or delete report data. Each action forwards its
 * arguments to the injected services, adding CompanyId or UserId from the SelridexApiController
 * base where needed. The full and partial validation runs and both correction endpoints first
 * require the extended version for the company. The runs then call RunValidationProcess, commit
 * through the shared unit of work, and only after that start the matching process call. Rule
 * changes are committed with SaveChangesAsync after the service call, while reads, corrections and
 * deletions do not call it here.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Cors;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Service;
using DORDANOR.Selridex.Service.Abstracts;
using Repository.Pattern.UnitOfWork;
using Configuration = System.Configuration.ConfigurationManager;

namespace DORDANOR.Selridex.API.Controllers.API
{
    [RoutePrefix("api/Validation")]
    public class CustomValidationController : SelridexApiController
    {
        private readonly IWindowsServicesService _serviceWINService;
        private readonly IValidationService _service;
        private readonly IInitialValidationService _serviceInitial;
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;
        private readonly IJobNotificationService _serviceNotification;
        private readonly IConditionalService _serviceConditionalValidation;
        /// <summary>
        /// Used only for the IsExtendedVersion gate on the two validation runs and the two
        /// correction endpoints.
        /// </summary>
        private readonly IAppConfigService _configService;
        private readonly ISegmenService _serviceSegmen;

        public CustomValidationController(IUnitOfWorkAsync unitOfWorkAsync, IValidationService service, IInitialValidationService serviceInitial, IJobNotificationService serviceNotification, IConditionalService serviceConditionalValidation, IAppConfigService configService, ISegmenService serviceSegmen, IWindowsServicesService serviceWINService)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
            _serviceInitial = serviceInitial;
            _serviceNotification = serviceNotification;
            _serviceConditionalValidation = serviceConditionalValidation;
            _configService = configService;
            _serviceSegmen = serviceSegmen;
            _serviceWINService = serviceWINService;
        }

        #region VALIDATION INFORMATION

        [HttpGet]
        [Route("ListValidationInformationProcess")]
        [Logger("Get Validation Information")]
        public IEnumerable<ValidationInformationProcess> GetListValidationInformationProcess(string segmenId,int period)
        {
            return _service.GetListValidationInformationProcess(segmenId, period, CompanyId);
        }

        #endregion

        [HttpPost]
        [Route("ValidationProcess")]
        [Logger("Get Validation Process")]
        [SelridexWebApiAuthorize(SegmentRoutineModule.ModuleId, "Validation")]
        public async Task<HttpResponseMessage> ValidationProcess([FromBody]string segmenIds, int year, int month)
        {
            var startRunning = DateTime.Now;
            // Companies without the extended version get a 400 before the period is built or any
            // validation service is called.
            if (!_configService.IsExtendedVersion(CompanyId))
            {
                return SelridexResponse.BadRequest(LoggerMessage.VersionStatus);
            }

            // year is an int and the padded month is a string, so + joins them as text: year 12
            // with month 3 gives "12" + "03" = "1203", parsed to 1203, and month 11 stays "11",
            // giving 1211. A negative month such as -1 yields "12-1", which int.Parse rejects with
            // a FormatException.
            var period = int.Parse(year + month.ToString().PadLeft(2, '0'));

            // The period must pass SelridexWebApiCorrection.OnAction; otherwise the caller gets a
            // 403 and nothing has been run or saved yet.
            if(!SelridexWebApiCorrection.OnAction(period))
            {
                return SelridexResponse.Forbidden("You can only take this action in this period");
            }

            // The full run passes false as the last argument. Whatever RunValidationProcess
            // changes in the unit of work is committed by the next line before ValidationProcess
            // is called with the same segment ids, period and user, so keep this order.
            _service.RunValidationProcess(segmenIds, period, UserId, CompanyId, false);

            await _unitOfWorkAsync.SaveChangesAsync();

            _service.ValidationProcess(segmenIds, period, UserId);

            return SelridexResponse.Ok();
        }

        [HttpPost]
        [Route("ValidationPartialProcess")]
        [Logger("Get Validation Partial Process")]
        [SelridexWebApiAuthorize(PartialReportModule.ModuleId, "Validation")]
        public async Task<HttpResponseMessage> ValidationPartialProcess([FromBody]string segmenIds, int year, int month)
        {

            // Unlike the full run, this endpoint has no OnAction period check; only the version
            // gate applies.
            if (!_configService.IsExtendedVersion(CompanyId))
            {
                return SelridexResponse.BadRequest(LoggerMessage.VersionStatus);
            }

            var period = int.Parse(year + month.ToString().PadLeft(2, '0'));

            // The sequence matches the full run, but with true as the last flag and
            // ValidationPartialProcess called after the commit instead of ValidationProcess.
            _service.RunValidationProcess(segmenIds, period, UserId, CompanyId, true);

            await _unitOfWorkAsync.SaveChangesAsync();

            _service.ValidationPartialProcess(segmenIds, period, UserId);

            return SelridexResponse.Ok();
        }

        #region VALIDATION RESULT

        [HttpGet]
        [Route("ListValidationResult")]
        [Logger("Get Log Validation Result")]
        public IEnumerable<SegmenValidationResult> GetListValidationResult(int segmenId)
        {
            
            return _service.GetListValidationResult(segmenId);
        }

        [HttpGet]
        [Route("ListValidationResultByPeriod")]
        [Logger("Get Log Validation Result By Period")]
        public IEnumerable<SegmenValidationResult> ListValidationResultByPeriod(int segmenId, int year, int month)
        {
            // The period goes to the service as separate year and month, not as the combined
            // number the validation runs build. CompanyId is passed here, unlike the
            // single-argument overload above.
            return _service.GetListValidationResult(segmenId, year, month, CompanyId);
        }

        [HttpGet]
        [Route("ListValidationFailedMessage")]
        [Logger("Get Message Validation Failed Message")]
        public Data<SegmenValidationResultDetail> GetListValidationFailedMessage(int segmenValidationResultId, int pageNumber, int pageSize, string columnName)
        {
            // The paging values and column name are passed unchanged, and the controller does no
            // paging of its own.
            return _service.GetListValidationFailedMessage(segmenValidationResultId, pageNumber, pageSize, columnName);
        }

        #endregion

        #region CONDITIONAL VALIDATION

        [HttpGet]
        [Route("GetOperationValidation")]
        [Logger("Get Operation Validation")]
        public IEnumerable<Operation1> GetOperationValidation()
        {
            return _serviceConditionalValidation.GetOperationValidation();
        }

        [HttpPost]
        [Route("SaveConditional")]
        [Logger("Set Conditional Validation")]
        [SelridexWebApiAuthorize("11", "Add,Edit")]
        public async Task<IHttpActionResult> SaveConditional(Conditional entity)
        {
            _serviceConditionalValidation.SaveConditional(entity);
            await _unitOfWorkAsync.SaveChangesAsync();

            return Ok();
        }

        [HttpGet]
        [Route("DeleteConditional")]
        [Logger("Delete Conditional Validation")]
        [SelridexWebApiAuthorize("11", "Delete")]
        public async Task<IHttpActionResult> DeleteConditional(int Id)
        {
            // The record is loaded first so the guards below can answer 404 for an unknown id and
            // 400 for a default setting before anything is deleted.
            var conditional =
                _serviceConditionalValidation.Queryable().FirstOrDefault(o => o.ConditionalId == Id);
            if (conditional == null)
                return NotFound();
            // IsDefault is nullable; only an explicit true blocks deletion, while null and false
            // both go on to the delete.
            if (conditional.IsDefault == true)
                return BadRequest("Cannot delete this data, this is the default setting");
            _serviceConditionalValidation.DeleteConditional(Id);
            await _unitOfWorkAsync.SaveChangesAsync();
            return Ok();
        }

        [HttpPost]
        [Route("SetActiveOrNoActiveConditional")]
        [Logger("Set Active Or No Active Conditional Validation")]
        [SelridexWebApiAuthorize("7045", "Set Aktiv Or Not Aktiv")]
        public async Task<IHttpActionResult> SetActiveOrNoActiveConditional(string conditionalIds)
        {
            // conditionalIds arrives as one string and is handed to the service as is. The
            // resulting changes are committed by the SaveChangesAsync afterwards.
            _serviceConditionalValidation.SetActiveOrNoActiveConditional(conditionalIds);
        await _unitOfWorkAsync.SaveChangesAsync();

            return Ok();
        }

        [HttpGet]
        [Route("GetListSegmenConditional")]
        [Logger("Get List Segmen Conditional")]
        public IEnumerable<Segmen> GetListSegmenConditional()
        {
            return _serviceConditionalValidation.GetListSegmenConditional(CompanyId);
        }

        [HttpGet]
        [Route("GetRoleValidationConditional")]
        [Logger("Get Role Validation Conditional")]
        public Data<Conditional> GetListRoleValidationConditional(int segmenId, string columnName,string type, bool? isActive, int pageIndex, int pageSize)
        {
            return _serviceConditionalValidation.GetListRoleValidationConditional(segmenId, columnName,type,isActive, pageIndex, pageSize);
        }

        [HttpPost]
        [Route("TestConditionalQuery")]
        [Logger("Test Conditional Query")]
        public IHttpActionResult TestConditionalQuery(ConditionalQuery entity)
        {
            // The query is only tested and the service's result returned; no SaveChangesAsync
            // follows, so this endpoint commits nothing.
            var test = _serviceConditionalValidation.TestConditionalQuery(entity);

            return Ok(test);
        }

        #endregion

        #region CUSTOM VALIDASI COLUMN
        [HttpGet]
        [Route("GetListColumnErrorValidation")]
        [Logger("Get List Validation Column Error Validation")]
        public HttpResponseMessage GetListColumnErrorValidation(int segmenId,int period)
        {
            var data = _service.ListColumnErrorValidation(segmenId, period);
            return Request.CreateResponse(HttpStatusCode.OK, data);
        }

        [HttpGet]
        [Route("GetListCalculationValidationResult")]
        [Logger("Get List Calculation Validation Result")]
        public HttpResponseMessage GetListCalculationValidationResult(int segmenId, int period)
        {

            var data = _service.GetListCalculationValidationResult(segmenId, period);

            return Request.CreateResponse(HttpStatusCode.OK, data);
        }

        [HttpGet]
        [Route("GetCIFErrorValidation")]
        [Logger("Get CIF Debitur Error Validation Result")]
        public Data<DynamicDto> GetCIFErrorValidation(int segmenId, int period, int pageIndex, int pageSize, int action)
        {
            // Unlike the other read endpoints here, the calling UserId is passed along with the
            // paging values and the action code.
            return _service.GetCIFErrorValidation(segmenId, period, UserId, pageIndex, pageSize, action);
        }

        [HttpGet]
        [Route("GetCalculationCIFDebitur")]
        [Logger("Get Calculation CIF Debitur")]
        public Data<DynamicDto> GetCalculationCIFDebitur(int segmenId, int period)
        {
            return _service.GetCalculationCIFDebitur(segmenId, period);
        }

        [HttpPost]
        [Route("SetWarningConditional")]
        [Logger("Set Warning Conditional Validation")]
        public async Task<IHttpActionResult> SetWarningConditional(string conditionalIds)
        {
            // Same pattern as SetActiveOrNoActiveConditional: the whole id string goes to the
            // service, then the unit of work commits.
            _serviceConditionalValidation.SetWarningConditional(conditionalIds);
        await _unitOfWorkAsync.SaveChangesAsync();

            return Ok();
        }
        #endregion

        #region CORRECTION DATA REPORT
        [HttpPost]
        [Route("CorrectionDataReport")]
        [Logger("Save Correction Data Report")]
        [SelridexWebApiAuthorize(CorrectionModule.ModuleId, "Correction By Form")]
        public async Task<HttpResponseMessage> CorrectionDataReport(int segmenId, int period, [FromBody]IEnumerable<string> datas)
        {
            if (!_configService.IsExtendedVersion(CompanyId))
            {
                return SelridexResponse.BadRequest(LoggerMessage.VersionStatus);
            }
            var rows = new List<string>();
            // Each single quote is doubled, and null items stay null. ToList materialises the
            // result, so the Count and Join below work on the escaped values. A null datas body
            // makes Select throw ArgumentNullException.
            datas = datas.Select(value => value == null ? null : value.Replace("'", "''")).ToList();

            string tempCorrection = "";
            // With several values, each one is wrapped in quotes and they are joined by #: ["a",
            // "b'c"] becomes 'a'#'b''c'. A null item joins as an empty string, giving ''.
            if(datas.Count() > 1)
            {
                tempCorrection = "'" + string.Join("'#'", datas);
                tempCorrection += "'";
            } else
            {
                // One value "x" becomes 'x'. An empty list gives '' because FirstOrDefault returns
                // null and concatenating null adds nothing.
                tempCorrection = "'" + datas.FirstOrDefault() + "'";
            }

            // The built string, not the list, goes to the service together with the segment, user
            // and period; no SaveChangesAsync is called in this method.
            await _serviceSegmen.CorrectionDataReport(segmenId, tempCorrection, UserId, period);

            return SelridexResponse.Ok();
        }

        [HttpPost]
        [Route("CorrectionDataReportByExcel")]
        [Logger("Save Correction Data Report By Excel")]
        [SelridexWebApiAuthorize(CorrectionModule.ModuleId, "Correction By Excel")]
        public HttpResponseMessage CorrectionDataReportByExcel([FromBody]string[] parameters)
        {
            if (!_configService.IsExtendedVersion(CompanyId))
            {
                return SelridexResponse.BadRequest(LoggerMessage.VersionStatus);
            }

            // The Windows service named in settings is checked before the import. ImportExcel is
            // reached only if ValidateWindowsService returns without throwing.
            var serviceName = System.Configuration.ConfigurationManager.AppSettings["WindowsServiceName"];
            _serviceWINService.ValidateWindowsService(serviceName);

            // The parameters array is passed through unchanged, and nothing is awaited or
            // committed in this method.
            _serviceSegmen.ImportExcel(parameters);

            return SelridexResponse.Ok();
        }

        #endregion

        #region DELETE DATA REPORT ITEM
        [HttpPost]
        [Route("DeleteDataReportItem")]
        [Logger("Delete Data Report Item")]
        [SelridexWebApiAuthorize(ReportManagementModule.ModuleId, "Delete")]
        public async Task<HttpResponseMessage> DeleteDataReportItem(int segmenId, int dataId, int period)
        {
            // The deletion is awaited inside the service call; this method does not call
            // SaveChangesAsync afterwards.
            await _serviceSegmen.DeleteDataReportItem(segmenId, dataId, period, UserId);

            return SelridexResponse.Ok();
    }
    #endregion

        [HttpGet]
        [Route("GetRowInformationCount")]
        [Logger("Get Row Information Count")]
        public Data<DynamicDto> GetRowInformationCount(int segmenId, int period)
        {
            // The counts come straight from the service for the segment and period, with no
            // version gate and no CompanyId applied in this method.
            return _service.GetRowInformationCount(segmenId, period);

        }
    }
}
