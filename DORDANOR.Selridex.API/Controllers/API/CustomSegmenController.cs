/*
 * Serves the HTTP endpoints under api/Segmen for segment definitions, report data, corrections,
 * archiving and file exports. Each action checks its input, stamps audit fields or the company and
 * user from the base controller, and hands the work to ISegmenService or a companion service. Most
 * write actions stage changes through a service, commit them with the shared IUnitOfWorkAsync, and
 * only then run any follow-up step such as table generation, rule validation, export or process
 * kill. Period-bound actions build an integer period from the year and the zero-padded month, and
 * must pass SelridexWebApiCorrection.OnAction before anything changes. Download actions compose a
 * file name inside the configured export folder and pass it, with a media type and a callback, to
 * MediaTypeResponse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Extensions;
using Microsoft.AspNet.OData.Query;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Repository.Enum;
using DORDANOR.Selridex.Service;
using DORDANOR.Selridex.Service.Abstracts;
using Repository.Pattern.UnitOfWork;

namespace DORDANOR.Selridex.API.Controllers.API
{
    /// <summary>
    /// Every route below is relative to this prefix, so the Route value "Publish" answers at
    /// api/Segmen/Publish.
    /// </summary>
    [RoutePrefix("api/Segmen")]

    public class CustomSegmenController : SelridexApiController
    {
        /// <summary>
        /// Looks up the Windows service named by the WindowsServiceName app setting, through
        /// ValidateWindowsService, HasStopped and KillProcess. It is used by the export,
        /// Excel-correction and kill-process actions.
        /// </summary>
        private readonly IWindowsServicesService _serviceWINService;
        /// <summary>
        /// The main segment service. It handles almost every action here, from persistence staging
        /// to report queries and exports.
        /// </summary>
        private readonly ISegmenService _service;
        /// <summary>
        /// Used only by the Initial* actions. Those actions take InitialSegmen and
        /// InitialFileNameHeader bodies instead of the regular entities.
        /// </summary>
        private readonly IInitialSegmenService _initialService;
        private readonly ISegmenFileHistoryService _segmenFileHistoryService;
        /// <summary>
        /// Used only for the archive-period and system-date listings. Other feeding-history reads
        /// go through _service.
        /// </summary>
        private readonly ISegmenFeedingHistoryService _segmenFeedingHistoryService;
        /// <summary>
        /// Commit point shared by the write actions: the service calls stage changes, and the
        /// action then calls SaveChanges or SaveChangesAsync here before replying.
        /// </summary>
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;
        /// <summary>
        /// Supplies the export folder path, the extended-version flag, the company identifier used
        /// in template names, and the replacement query templates.
        /// </summary>
        private readonly IAppConfigService _configService;
        private readonly ISegmenDetailService _serviceSegmentDetail;
        private readonly IValidationService _serviceValidation;
        private readonly IJobNotificationService _serviceNotification;

        /// <summary>
        /// Stores the injected dependencies as they are and does no other work.
        /// </summary>
        public CustomSegmenController(IUnitOfWorkAsync unitOfWorkAsync, ISegmenService service, IAppConfigService configService, 
            ISegmenFileHistoryService segmenFileHistoryService, ISegmenFeedingHistoryService segmenFeedingHistoryService, IInitialSegmenService initialService,
            ISegmenDetailService serviceSegmentDetail, IValidationService serviceValidation, IJobNotificationService serviceNotification, IWindowsServicesService serviceWINService)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
            _configService = configService;
            _segmenFileHistoryService = segmenFileHistoryService;
            _segmenFeedingHistoryService = segmenFeedingHistoryService;
            _initialService = initialService;
            _serviceSegmentDetail = serviceSegmentDetail;
            _serviceValidation = serviceValidation;
            _serviceNotification = serviceNotification;
            _serviceWINService = serviceWINService;
        }

        /// <summary>
        /// POST /api/Segmen/Publish
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Publish")]
        [LoggerAttribute("Publish Segmen")]
        [SelridexWebApiAuthorize(Menu = MasterSegmentModule.ModuleId, Action = "Publish")]
        public async Task<IHttpActionResult> Publish(int id)
        {
            // Loads the segment by the query id. An unknown id is logged as a warning and answered
            // with 404.
            var segmen = await _service.FindAsync(id);
            if (segmen == null)
            {
                Logger.Warning(LoggerController.Controller(typeof(Segmen)), LoggerMessage.TypeMessage.Update, "Segmen not found", "Segmen", "PUT", "Publish Segmen");
                return NotFound();
            }

            // A segment that is already published gets 409 Conflict. This keeps a second call from
            // repeating Publish and GenerateTable on the same segment.
            if (segmen.IsPublished)
            {
                Logger.Warning(LoggerController.Controller(typeof(Segmen)), LoggerMessage.TypeMessage.Update, "Segmen already publish", "Segmen", "PUT", "Publish Segmen");
                return Conflict();
            }

            // The audit stamps are set before Publish so that the same commit saves them together
            // with the publish change.
            segmen.ModifiedBy = UserId;
            segmen.ModifiedDate = DateTime.Now;

            _service.Publish(segmen);
            // The commit happens before GenerateTable. If GenerateTable then throws, the published
            // state stays saved and the client sees an error; a retry then gets 409 from the check
            // above instead of another table generation.
            await _unitOfWorkAsync.SaveChangesAsync();

            await _service.GenerateTable(segmen);

            // Responds with the entity instance loaded above, carrying the new audit fields.
            return Ok(segmen);
        }

        /// <summary>
        /// POST /api/Segmen/SaveMapping
        /// </summary>
        /// <param name="id"></param>
        /// <param name="segmen"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("SaveMapping")]
        [LoggerAttribute("Save Mapping Segmen")]
        [SelridexWebApiAuthorize(Menu = MasterSegmentModule.ModuleId, Action = "Map To Source")]
        public IHttpActionResult SaveMapping(int id, [FromBody] Segmen segmen)
        {
            // The whole segment comes from the request body. A missing body and a body without
            // SegmenDetail both give 404, each logged with its own message.
            if (segmen == null)
            {
                Logger.Warning(LoggerController.Controller(typeof(Segmen)), LoggerMessage.TypeMessage.Insert, "Segmen not found", "Segmen", "POST", "Save Mapping");
                return NotFound();
            }
            else if (segmen.SegmenDetail == null)
            {
                Logger.Warning(LoggerController.Controller(typeof(Segmen)), LoggerMessage.TypeMessage.Insert, "Segmen Column not found", "Segmen", "POST", "Save Mapping");
                return NotFound();
            }


            // Modified stamps are set on the body object before the service sees it, so the
            // service receives them with the mapping.
            segmen.ModifiedBy = UserId;
            segmen.ModifiedDate = DateTime.Now;

            _service.SaveMapping(segmen);
            // Commits with the synchronous SaveChanges, so the request thread waits for the write
            // to finish.
            _unitOfWorkAsync.SaveChanges();
            return Ok(segmen);
        }

        /// <summary>
        /// POST /api/Segmen/SaveHeader
        /// </summary>
        /// <param name="id"></param>
        /// <param name="fileNameHeader"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("SaveHeader")]
        [LoggerAttribute("Save Header Segmen")]
        [SelridexWebApiAuthorize(Menu = MasterSegmentModule.ModuleId, Action = "Set Header,Set File Name")]
        public async Task<IHttpActionResult> SaveHeader(int id, [FromBody] FileNameHeader fileNameHeader)
        {
            // A missing body or a header without FileNameHeaderDetail is answered with 404 after a
            // warning. Nothing is staged in that case.
            if (fileNameHeader == null)
            {
                Logger.Warning(LoggerController.Controller(typeof(Segmen)), LoggerMessage.TypeMessage.Update, "File Name Header not found", "Segmen", "PUT", "SaveHeader");
                return NotFound();
            }

            if (fileNameHeader.FileNameHeaderDetail == null)
            {
                Logger.Warning(LoggerController.Controller(typeof(Segmen)), LoggerMessage.TypeMessage.Update, "File Name Header Detail not found", "Segmen", "PUT", "SaveHeader");
                return NotFound();
            }

            // Both the created and the modified stamps get the same user and time on every call,
            // and CompanyId is taken from the controller context. Whatever the client sent for
            // these fields is overwritten, even when an existing header is being saved again.
            fileNameHeader.ModifiedBy = UserId;
            fileNameHeader.ModifiedDate = DateTime.Now;

            fileNameHeader.CompanyId = CompanyId;
            fileNameHeader.CreatedBy = UserId;
            fileNameHeader.CreatedDate = DateTime.Now;

            _service.SaveHeader(fileNameHeader);
            await _unitOfWorkAsync.SaveChangesAsync();

            return Ok(fileNameHeader);
        }

        /// <summary>
        /// POST /api/Segmen/InitialSaveHeader
        /// </summary>
        /// <param name="id"></param>
        /// <param name="fileNameHeader"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("InitialSaveHeader")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin")]
        public async Task<IHttpActionResult> InitialSaveHeader(int id, [FromBody] InitialFileNameHeader fileNameHeader)
        {
            // Same two null checks as SaveHeader, but with no logging and no audit or company
            // stamping. The entity reaches the initial-segment service exactly as received.
            if (fileNameHeader == null)
            {
                return NotFound();
            }

            if (fileNameHeader.InitialFileNameHeaderDetail == null)
            {
                return NotFound();
            }

            _initialService.SaveHeader(fileNameHeader);
            await _unitOfWorkAsync.SaveChangesAsync();

            return Ok(fileNameHeader);
        }

        /// <summary>
        /// POST /api/Segmen/Restore
        /// </summary>
        /// <param name="segmenId"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Restore")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin,User")]
        public async Task<IHttpActionResult> Restore(int segmenId, int version)
        {
            // Checks that the segment exists so that an unknown id gives 404 before Restore is
            // called.
            var segmen = await _service.FindAsync(segmenId);
            if (segmen == null)
            {
                return NotFound();
            }

            // The service gets the segment id, the version number and UserId. No SaveChanges
            // follows here, unlike the other write actions in this controller.
            await _service.Restore(segmenId, version, UserId);
            // Responds with the entity as it was loaded before Restore ran; the controller does
            // not reload it.
            return Ok(segmen);
        }

        /// <summary>
        /// GET /api/Segmen/ListDataReport
        /// </summary>
        /// <param name="segmenId"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="pageNumber"></param>
        /// <param name="pageSize"></param>
        /// <param name="version"></param>
        /// <param name="searchSegmenDetailId"></param>
        /// <param name="searchContain"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("ListDataReport")]
        [LoggerAttribute("Get List Data Report")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin,User")]
        public HttpResponseMessage GetListDataReport(int segmenId, int year, int month, int pageNumber, int pageSize, int version, int searchSegmenDetailId = 0, string searchContain = null)
        {
            // When the query omits them, searchSegmenDetailId defaults to 0 and searchContain to
            // null. Both go unchanged to the service with the paging values, and the paged Data
            // result is returned with 200.
            Data<DynamicDto> result = _service.GetListDataReport(segmenId, year, month, pageNumber, pageSize, version, searchSegmenDetailId, searchContain);
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        /// <summary>
        /// GET /api/Segmen/ListDataReportItem
        /// </summary>
        /// <param name="segmenId"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="rowId"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("ListDataReportItem")]
        [LoggerAttribute("Get List Data Report Item")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin,User")]
        public HttpResponseMessage GetListDataReportItem(int segmenId, int year, int month, int rowId)
        {
            // Reads a single report row by rowId within the segment, year and month, and returns
            // it as a DynamicDto with 200.
            DynamicDto result = _service.GetDataReportItem(segmenId, year, month, rowId);
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        /// <summary>
        /// POST /api/Segmen/SaveColumns
        /// </summary>
        /// <param name="id"></param>
        /// <param name="segmen"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("SaveColumns")]
        [LoggerAttribute("Save Columns")]
        [SelridexWebApiAuthorize(Menu = "11", Action = "Add,Edit")]
        public async Task<IHttpActionResult> SaveColumns(int id, [FromBody] Segmen segmen)
        {
            // Both failed checks log the same message and return 404, so the log does not tell a
            // missing body apart from a body without columns.
            if (segmen == null)
            {
                Logger.Warning(LoggerController.Controller(typeof(Segmen)), LoggerMessage.TypeMessage.Update, "Data Columns not found", "Segmen", "PUT", "SaveColumns");
                return NotFound();
            }

            if (segmen.SegmenDetail == null)
            {
                Logger.Warning(LoggerController.Controller(typeof(Segmen)), LoggerMessage.TypeMessage.Update, "Data Columns not found", "Segmen", "PUT", "SaveColumns");
                return NotFound();
            }

            // Only ModifiedBy is stamped here before the columns are staged.
            segmen.ModifiedBy = UserId;

            _service.SaveColumns(segmen);
            await _unitOfWorkAsync.SaveChangesAsync();

            // Rule validation runs only after the column changes are committed. It is keyed by the
            // SegmenId from the body, not by the id query value.
            _service.PublishSegmenRuleValidation(segmen.SegmenId);
            return Ok(segmen);
        }

        /// <summary>
        /// POST /api/Segmen/InitialSaveColumns
        /// </summary>
        /// <param name="id"></param>
        /// <param name="segmen"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("InitialSaveColumns")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin")]
        public async Task<IHttpActionResult> InitialSaveColumns(int id, [FromBody] InitialSegmen segmen)
        {
            // Mirrors SaveColumns for initial segments: a null body or null InitialSegmenDetail
            // gives 404. There is no stamping, logging or rule validation afterwards.
            if (segmen == null)
            {
                return NotFound();
            }

            if (segmen.InitialSegmenDetail == null)
            {
                return NotFound();
            }

            _initialService.SaveColumns(segmen);
            await _unitOfWorkAsync.SaveChangesAsync();

            return Ok(segmen);
        }

        /// <summary>
        /// POST /api/Segmen/CorrectionDataReport
        /// </summary>
        /// <param name="segmenId"></param>
        /// <param name="period"></param>
        /// <param name="datas"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("CorrectionDataReport")]
        [LoggerAttribute("Save Correction Data Report")]
        [SelridexWebApiAuthorize(Menu = CorrectionModule.ModuleId, Action = "Correction By Form")]
        public async Task<HttpResponseMessage> CorrectionDataReport(int segmenId, int period, [FromBody]IEnumerable<string> datas)
        {
            // Only companies on the extended version may correct by form. Other companies get 400
            // with the VersionStatus message before the period is checked.
            bool isExtended = _configService.IsExtendedVersion(CompanyId);
            if(!isExtended){
                return SelridexResponse.BadRequest(LoggerMessage.VersionStatus);
            }
            // The period must be open for action, otherwise 403. This gate runs before the values
            // are touched.
            if (!SelridexWebApiCorrection.OnAction(period))
            {
                return SelridexResponse.Forbidden("You can only take this action in this period");
            }

            // Doubles every single quote inside each value and keeps null entries as null. For
            // example, b'c becomes b''c. A null body makes Select throw before the service is
            // reached.
            IEnumerable<string> values = datas.Select(value => value == null ? null : value.Replace("'", "''")).ToList();
            // Wraps each value in single quotes and joins them with #. For example, values a and
            // b''c give 'a'#'b''c', and one value x gives 'x'. An empty list gives '' because
            // FirstOrDefault yields null, and string.Join renders null entries as empty text.
            string tempCorrection = ((values.Count() > 1) ? "'" + string.Join("'#'", values) : "'" + values.FirstOrDefault()) + "'";

            // The service gets the quoted string, the segment, UserId and the period. The action
            // then replies with an empty 200.
            await _service.CorrectionDataReport(segmenId, tempCorrection, UserId, period);
            return SelridexResponse.Ok();
        }

        /// <summary>
        /// GET /api/Segmen/ListDataSegmen
        /// </summary>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("ListDataSegmen")]
        [LoggerAttribute("Get List Data Segmen")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin,User")]
        public HttpResponseMessage GetListDataSegmen(int year, int month, int pageNumber, int pageSize)
        {
            // Lists segment data for the caller's company, paged by pageNumber and pageSize, for
            // the given year and month.
            Data<DataSegmen> result = _service.GetListDataSegmen(CompanyId, year, month, pageNumber, pageSize);
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        /// <summary>
        /// GET /api/Segmen/ListDataSegmenSummary
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("ListDataSegmenSummary")]
        [LoggerAttribute("Get List Data Segmen Summary")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin,User")]
        public HttpResponseMessage GetListDataSegmenSummary(int year, int month, int pageNumber, int pageSize)
        {
            Data<DataSegmen> result = _service.GetListDataSegmen(CompanyId, year, month, pageNumber, pageSize);
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        /// <summary>
        /// GET /api/Segmen/ListDataVersion
        /// </summary>
        /// <param name="segmenId"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("ListDataVersion")]
        [LoggerAttribute("Get List Data Report Version")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin,User")]
        public Data<DataVersionReport> GetListDataVersionReport(int segmenId, int year, int month, int pageIndex, int pageSize)
        {
            // Returns the service's Data object directly, so Web API serializes it with status
            // 200. pageIndex and pageSize are passed through unchanged.
            return _service.GetListDataVersionReport(segmenId, year, month, pageIndex, pageSize);
        }

        /// <summary>
        /// GET /api/Segmen/DownloadTxt
        /// </summary>
        /// <param name="segmenId"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="typeFile"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("DownloadTxt")]
        [LoggerAttribute("Download Txt File")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin,User")]
        public HttpResponseMessage DownloadTxt(int segmenId, int year, int month, int typeFile)
        {
            // Reads the export folder path first. An unknown segment is logged and answered with
            // 503 through an HttpResponseException rather than 404.
            string path = _configService.GetConfig(AppConfigs.PATHFOLDER_FILE_EXPORT);
            Segmen segmen = _service.Find(segmenId);
            if (segmen == null)
            {
                Logger.Warning(LoggerController.Controller(typeof(Segmen)), LoggerMessage.TypeMessage.Request, "Data not found", "Segmen", "GET", "DownloadTxt");
                throw new HttpResponseException(HttpStatusCode.ServiceUnavailable);
            }

            // Builds the period from the year and the month padded to two digits. For example,
            // month 7 becomes 07, so the period is the year digits followed by 07.
            int period = int.Parse(year + "" + month.ToString().PadLeft(2, '0'));

            // Every type except 4 is used as its own number in the name. Type 4 is written as
            // 5-Partial.
            string tempTypeFile = (typeFile != 4) ? typeFile.ToString() : "5-Partial";

            // The company id and the type have no separator between them. For example, segment 12,
            // period P, company 3 and type 1 give 12-P-31.zip, while type 4 gives
            // 12-P-35-Partial.zip.
            string fileName = string.Format("{0}-{1}-{2}{3}{4}", segmenId, period, CompanyId, tempTypeFile, ".zip");
            string filePath = System.IO.Path.Combine(path, fileName);

            // The name, the path, the zip media type and a callback go to MediaTypeResponse. The
            // callback runs ExportFileByType for this single segment, passing the id as a string
            // because that method takes its segment ids as a string.
            return MediaTypeResponse(fileName, filePath, new MediaTypeHeaderValue("application/x-zip-compressed"),
                () =>
                {
                    _service.ExportFileByType(segmenId.ToString(), year, month, typeFile);
                });
        }

        /// <summary>
        /// GET /api/Segmen/DownloadExcel
        /// </summary>
        /// <param name="segmenId"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("DownloadExcel")]
        [LoggerAttribute("Download Excel File")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin,User")]
        public HttpResponseMessage DownloadExcel(int segmenId, int year, int month)
        {
            // Same lookup and 503 handling as DownloadTxt. The file type is fixed to 2 in both the
            // zip name and the export arguments.
            string path = _configService.GetConfig(AppConfigs.PATHFOLDER_FILE_EXPORT);
            Segmen segmen = _service.Find(segmenId);
            if (segmen == null)
            {
                Logger.Warning(LoggerController.Controller(typeof(Segmen)), LoggerMessage.TypeMessage.Request, "Data not found", "Segmen", "GET", "DownloadExcel");
                throw new HttpResponseException(HttpStatusCode.ServiceUnavailable);
            }

            int period = int.Parse(year + "" + month.ToString().PadLeft(2, '0'));
            // Example: segment 12, period P and company 3 give 12-P-32.zip, with the company id
            // followed directly by the type 2.
            string fileName = string.Format("{0}-{1}-{2}{3}{4}", segmenId, period, CompanyId, 2, ".zip");
            string filePath = System.IO.Path.Combine(path, fileName);

            return MediaTypeResponse(fileName, filePath, new MediaTypeHeaderValue("application/x-zip-compressed"),
                () =>
                {
                    // Builds one pipe-separated argument string: segment, year, month, user,
                    // company, an empty sixth field, type 2 and true. For example, segment 12,
                    // month 5, user 7 and company 3 give 12|Y|5|7|3||2|true, where Y is the year;
                    // the month is not padded here, unlike in the period.
                    string value = string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|true", segmenId, year, month, UserId, CompanyId, "", 2);
                    var args = new string[] { value };
                    _service.ExportFile(args);
                });
        }

        /// <summary>
        /// GET /api/Segmen/DownloadExcelErrorValidation
        /// </summary>
        /// <param name="segmenId"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="fileType"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("DownloadExcelErrorValidation")]
        [LoggerAttribute("Download Excel From Error Validation")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin,User")]
        public HttpResponseMessage DownloadExcelErrorValidation(int segmenId, int year, int month, int fileType)
        {
            // Unlike the other downloads, this action generates nothing. It only serves an
            // error-validation zip that must already exist in the export folder.
            string path = _configService.GetConfig(AppConfigs.PATHFOLDER_FILE_EXPORT);
            Segmen segmen = _service.Find(segmenId);
            if (segmen == null)
            {
                Logger.Warning(LoggerController.Controller(typeof(Segmen)), LoggerMessage.TypeMessage.Request, "Data not found", "Segmen", "GET", "DownloadExcelErrorValidation");
                throw new HttpResponseException(HttpStatusCode.ServiceUnavailable);
            }

            int period = int.Parse(year + "" + month.ToString().PadLeft(2, '0'));
            // The name comes from FileWatcher.GetFileName for this segment, the requested fileType
            // and the period, with the zip extension.
            string fileName = FileWatcher.GetFileName(segmen, fileType, period, "zip", null);
            string filePath = System.IO.Path.Combine(path, fileName);

            // When the requested file is missing and fileType is 15, a second name built with type
            // 16 is tried. Any other type, or a missing type-16 file, gets 404 with the file name
            // in the body and a logged warning.
            if (!File.Exists(filePath))
            {
                if (fileType == 15)
                {
                    fileName = FileWatcher.GetFileName(segmen, 16, period, "zip", null);
                    filePath = System.IO.Path.Combine(path, fileName);
                    if (!File.Exists(filePath))
                    {
                        Logger.Warning(LoggerController.Controller(typeof(Segmen)), LoggerMessage.TypeMessage.Request, "File not found : " + fileName, "Segmen", "GET", "DownloadExcelErrorValidation");
                        return Request.CreateResponse(HttpStatusCode.NotFound, "File not found : " + fileName);
                    }
                }
                else
                {
                    Logger.Warning(LoggerController.Controller(typeof(Segmen)), LoggerMessage.TypeMessage.Request, "File not found : " + fileName, "Segmen", "GET", "DownloadExcelErrorValidation");
                    return Request.CreateResponse(HttpStatusCode.NotFound, "File not found : " + fileName);
                }
            }

            // The callback is empty because the file already exists; nothing is regenerated before
            // it is served.
            return MediaTypeResponse(fileName, filePath, new MediaTypeHeaderValue("application/x-zip-compressed"),
                () =>
                {
                });
        }

        /// <summary>
        /// GET /api/Segmen/DownloadExcelTemplate
        /// </summary>
        /// <param name="segmenId"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="typeFile"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("DownloadExcelTemplate")]
        [LoggerAttribute("Download Excel Template")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin,User")]
        public HttpResponseMessage DownloadExcelTemplate(int segmenId, int year, int month, int typeFile)
        {
            string path = _configService.GetConfig(AppConfigs.PATHFOLDER_FILE_EXPORT);
            // The company identifier becomes the first part of the template name, so it is looked
            // up before the segment.
            string companyCode = _configService.FindCompanyIdentifier(CompanyId);
            Segmen segmen = _service.Find(segmenId);
            if (segmen == null)
            {
                Logger.Warning(LoggerController.Controller(typeof(Segmen)), LoggerMessage.TypeMessage.Request, "Data not found", "Segmen", "GET", "DownloadExcel");
                throw new HttpResponseException(HttpStatusCode.ServiceUnavailable);
            }

            // Generates the template file for the segment, year, month and type before the name is
            // built.
            _service.ExportTemplateFile(segmenId, year, month, typeFile);
                
            int period = int.Parse(year + "" + month.ToString().PadLeft(2, '0'));
            // Parts are joined with dots, and the month is not padded. For example, company code
            // C, month 5 and segment code S give C.Y.5.S.xlsx, where Y is the year.
            string fileName = string.Format("{0}.{1}.{2}.{3}.xlsx", companyCode, year, month, segmen.Code);
            string filePath = System.IO.Path.Combine(path, fileName);
            return MediaTypeResponse(fileName, filePath, new MediaTypeHeaderValue("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"),
                () =>
                {
                    // The callback passed to MediaTypeResponse calls ExportTemplateFile with the
                    // same arguments as above.
                    _service.ExportTemplateFile(segmenId, year, month, typeFile);
                });
        }

        /// <summary>
        /// POST /api/Segmen/MultipleDownloadFileToZip
        /// </summary>
        /// <param name="fileDownload"></param>
        /// <returns></returns> 
        [HttpPost]
        [Route("MultipleDownloadFileToZip")]
        [LoggerAttribute("Download All File To Zip")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin,User")]
        public HttpResponseMessage MultipleDownloadFileToZip(FileDownload fileDownload)
        {
            // CompanyId and UserId are always overwritten from the controller context, so values
            // posted in the body are ignored.
            fileDownload.CompanyId = CompanyId;
            fileDownload.UserId = UserId;
            // MultipleDownload runs before the zip name is built. Here the name depends only on
            // the period, the company and the extension and file types, not on any segment id.
            _service.MultipleDownload(fileDownload);

            string path = _configService.GetConfig(AppConfigs.PATHFOLDER_FILE_EXPORT);
            // Extension types above 3 get a -Partial suffix. For example, 4 becomes 4-Partial and
            // 2 stays 2. DownloadTxt, by contrast, writes type 4 as 5-Partial.
            string tempTypeFile = (fileDownload.ExtensionType > 3) ? fileDownload.ExtensionType.ToString() + "-Partial" : fileDownload.ExtensionType.ToString();
            // Example: period P, company 3, extension type 2 and file type 1 give P-3-21.zip. With
            // extension type 4 the name is P-3-4-Partial1.zip.
            string fileName = string.Format("{0}-{1}-{2}{3}{4}", fileDownload.Period, CompanyId, tempTypeFile, fileDownload.FileType, ".zip");
            string filePath = System.IO.Path.Combine(path, fileName);

            // The callback passed along runs ExportFromMultipleDownload with the same stamped
            // request object.
            return MediaTypeResponse(fileName, filePath, new MediaTypeHeaderValue("application/x-zip-compressed"), () => {
                _service.ExportFromMultipleDownload(fileDownload);
            });
        }

        /// <summary>
        /// POST /api/Segmen/MultipleDownloadFileToFolder
        /// </summary>
        /// <param name="fileDownload"></param>
        /// <returns></returns> 
        [HttpPost]
        [Route("MultipleDownloadFileToFolder")]
        [LoggerAttribute("Download All File To Folder")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin,User")]
        public IHttpActionResult MultipleDownloadFileToFolder(FileDownload fileDownload)
        {
            // Same stamping and MultipleDownload call as the zip variant, but nothing is streamed
            // back. The caller gets an empty 200.
            fileDownload.CompanyId = CompanyId;
            fileDownload.UserId = UserId;
            _service.MultipleDownload(fileDownload);
            return Ok();
        }

        /// <summary>
        /// GET /api/Segmen/DownloadExcelPartial
        /// </summary>
        /// <param name="segmenId"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("DownloadExcelPartial")]
        [LoggerAttribute("Download Excel Partial File")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin,User")]
        public HttpResponseMessage DownloadExcelPartial(int segmenId, int year, int month)
        {
            string path = _configService.GetConfig(AppConfigs.PATHFOLDER_FILE_EXPORT);
            Segmen segmen = _service.Find(segmenId);
            if (segmen == null)
            {
                Logger.Warning(LoggerController.Controller(typeof(Segmen)), LoggerMessage.TypeMessage.Request, "Data not found", "Segmen", "GET", "DownloadExcel");
                throw new HttpResponseException(HttpStatusCode.ServiceUnavailable);
            }

            // The period is built in the same way as in the other downloads. The name uses the
            // fixed 4-Partial suffix, for example 12-P-34-Partial.zip for segment 12 and company
            // 3.
            int period = int.Parse(year + "" + month.ToString().PadLeft(2, '0'));
            string fileName = string.Format("{0}-{1}-{2}{3}{4}", segmenId, period, CompanyId, "4-Partial", ".zip");
            string filePath = System.IO.Path.Combine(path, fileName);

            return MediaTypeResponse(fileName, filePath, new MediaTypeHeaderValue("application/x-zip-compressed"),
                () =>
                {
                    // Seven pipe-separated fields with type 4 and no trailing true flag, unlike
                    // the string used by DownloadExcel.
                    string value = string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}", segmenId, year, month, UserId, CompanyId, "", 4);
                    var args = new string[] { value };
                    _service.ExportFile(args);
                });
        }

        /// <summary>
        /// GET /api/Segmen/ListMasterSegmen
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("ListMasterSegmen")]
        [LoggerAttribute("Get List Master Segmen")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin,User")]
        public PageResult<MasterSegmen> GetListMasterSegmen(ODataQueryOptions Options)
        {
            // Get Query 
            IEnumerable<MasterSegmen> result = _service.GetListMasterSegmen(CompanyId);
            
            // Count enumerates the whole company list once, before any OData option is applied.
            int countData = result.Count();
            // An empty list is logged and returned as it is, without applying the OData options.
            // The total count is read from the request's OData properties in both branches.
            if (countData == 0)
            {
                Logger.Warning(LoggerController.Controller(typeof(MasterSegmen)), LoggerMessage.TypeMessage.Request, "Data not found", "Segmen", "GET", "GetListMasterSegmen");
                return new PageResult<MasterSegmen>(result, null, this.Request.ODataProperties().TotalCount);
            }

            // The list is wrapped with AsQueryable so that the OData query options ($filter,
            // $orderby, $skip, $top) can be applied to it through ApplyTo.
            var resultQueryable = result.AsQueryable();
            var query = Options.ApplyTo(resultQueryable) as IQueryable<MasterSegmen>;

            return new PageResult<MasterSegmen>(query, null, this.Request.ODataProperties().TotalCount);
        }

        /// <summary>
        /// GET /api/Segmen/Years
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("Years")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin,User")]
        public IHttpActionResult GetYears()
        {
            // Returns the available years for the caller's company, wrapped in a 200 response.
            return Ok(_service.GetYears(CompanyId));
        }

        /// <summary>
        /// POST /api/Segmen/SaveDataMapper
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("SaveDataMapper")]
        [LoggerAttribute("Save Data Replacement")]
        [SelridexWebApiAuthorize(Menu = "6033", Action = "Add,Edit")]
        public IHttpActionResult SaveDataMapper([FromBody] SegmenDetail segmenDetail)
        {
            // A missing body gives 404 after a warning. Otherwise only the modified stamps are
            // added before the detail is staged and committed.
            if (segmenDetail == null)
            {
                Logger.Warning(LoggerController.Controller(typeof(MasterSegmen)), LoggerMessage.TypeMessage.Insert, "Data not found", "Segmen", "POST", "SaveDataMapper");
                return NotFound();
            }

            segmenDetail.ModifiedBy = UserId;
            segmenDetail.ModifiedDate = DateTime.Now;

            _service.SaveDataMapper(segmenDetail);
            _unitOfWorkAsync.SaveChanges();
            return Ok();
        }

        /// <summary>
        /// POST /api/Segmen/DeleteDataMapper
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("DeleteDataMapper")]
        [LoggerAttribute("Delete Data Replacement")]
        [SelridexWebApiAuthorize(Menu = "6033", Action = "Delete")]
        public IHttpActionResult DeleteDataMapper(int segmenDetailId)
        {
            // Stages the deletion by detail id and commits it. No existence check is made here,
            // and the action replies with 200 and no body.
            _service.DeleteDataMapper(segmenDetailId);
            _unitOfWorkAsync.SaveChanges();
            return Ok();
        }
        
        /// <summary>
        /// GET /api/Segmen/GetReplaceQueryTemplates
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("GetReplaceQueryTemplates")]
        [LoggerAttribute("Get Replacement Query")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin")]
        public IEnumerable<AppConfig> GetReplaceQueryTemplates()
        {
            // Returns the replacement query templates kept in app configuration, serialized
            // directly.
            return _configService.GetReplaceQueryTemplates();
        }

        /// <summary>
        /// GET /api/Segmen/ListDataSegmenSummary
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("ListDataSegmenSummary")]
        [LoggerAttribute("Get List Data Segmen Summary")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin,User")]
        public IEnumerable<DataSegmen> GetListDataSegmenSummary()
        {
            // Returns the unpaged summary for the caller's company, serialized directly.
            return _service.GetListDataSegmenSummary(CompanyId);
        }

        /// <summary>
        /// GET /api/Segmen/ExportFileByType
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("ExportFileByType")]
        [LoggerAttribute("Export File By Type")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin,User")]
        public IHttpActionResult ExportFileByType(string segmenIds, int year, int month, int typeFile)
        {
            // Type 4 marks the notification as partial; every other type is recorded as a full
            // export.
            bool isPartial = (typeFile == 4);
            // The notification is committed before the export starts. If the export fails, the
            // notification record is therefore already saved.
            _service.InsertNotification(segmenIds, year, month, UserId, isPartial, CompanyId);
            _unitOfWorkAsync.SaveChanges();
            _service.ExportFileByType(segmenIds, year, month, typeFile);
            return Ok();
        }

        /// <summary>
        /// POST /api/Segmen/ExportFile
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("ExportFile")]
        [LoggerAttribute("Export File")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin,User")]
        public IHttpActionResult ExportFile([FromBody]string[] parameters)
        {
            // The service name comes from the WindowsServiceName app setting and is validated
            // before anything else runs.
            string serviceName = System.Configuration.ConfigurationManager.AppSettings["WindowsServiceName"];
            _serviceWINService.ValidateWindowsService(serviceName);

            // When the Windows service reports stopped, nothing is queued or exported, yet the
            // action still replies with 200. Otherwise the notification is committed first and
            // then the export runs.
            if (!_serviceWINService.HasStopped(serviceName))
            {
                _service.NotifyExportExcel(parameters, UserId, CompanyId);
                _unitOfWorkAsync.SaveChanges();
                _service.ExportFile(parameters);
            }

            return Ok();
        }

                
        /// <summary>
        /// POST /api/Segmen/Archive
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("Archive")]
        [LoggerAttribute("Archiving Data Report")]
        [SelridexWebApiAuthorize(Menu = SegmentRoutineModule.ModuleId, Action = "Archive")]
        public async Task<HttpResponseMessage> Archive([FromBody]string[] parameters)
        {
            // Only the first parameter string is read. It is split on pipes, and fields 1 and 2
            // are the year and month. For example, 12|Y|5|… gives the period Y followed by 05.
            string[] parameter = parameters.FirstOrDefault().Split('|');
            int period = int.Parse(parameter[1] + "" + parameter[2].ToString().PadLeft(2, '0'));
            
            // The archive is refused with 403 unless the period is open for action, and in that
            // case nothing is written.
            if (!SelridexWebApiCorrection.OnAction(period))
            {
                return SelridexResponse.Forbidden("You can only take this action in this period");
            }

            // The backup notification is committed before BackupDataReport runs, in the same order
            // as the export actions use.
            _service.NotifyBackupDataReport(parameters, UserId, CompanyId);
            await _unitOfWorkAsync.SaveChangesAsync();

            _service.BackupDataReport(parameters, UserId, CompanyId);
            
            return SelridexResponse.Ok();
        }

        /// <summary>
        /// POST /api/Segmen/CorrectionDataReportByExcel
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("CorrectionDataReportByExcel")]
        [LoggerAttribute("Save Correction Data Report By Excel")]
        [SelridexWebApiAuthorize(Menu = CorrectionModule.ModuleId, Action = "Correction By Excel")]
        public HttpResponseMessage CorrectionDataReportByExcel([FromBody]string[] parameters)
        {
            // The same extended-version gate as correction by form applies here, answering 400
            // when the company is not on the extended version.
            bool isExtended = _configService.IsExtendedVersion(CompanyId);
            if (!isExtended)
            {
                return SelridexResponse.BadRequest(LoggerMessage.VersionStatus);
            }

            // The period comes from fields 1 and 2 of the first pipe-separated parameter, exactly
            // as in Archive.
            string[] parameter = parameters.FirstOrDefault().Split('|');
            int period = int.Parse(parameter[1] + "" + parameter[2].ToString().PadLeft(2, '0'));

            if (!SelridexWebApiCorrection.OnAction(period))
            {
                return SelridexResponse.Forbidden("You can only take this action in this period");
            }

            // The Windows service is validated before the import. Unlike ExportFile, there is no
            // stopped check, so the import is called whenever validation returns.
            string serviceName = System.Configuration.ConfigurationManager.AppSettings["WindowsServiceName"];
            _serviceWINService.ValidateWindowsService(serviceName);

            // All parameter strings go to ImportExcel, and the action replies with an empty 200.
            _service.ImportExcel(parameters);
            return SelridexResponse.Ok();
        }

        /// <summary>
        /// GET /api/Segmen/SearchDataReport
        /// </summary>
        /// <param name="segmenId"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="colIndex"></param>
        /// <param name="colValue"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("SearchDataReport")]
        [LoggerAttribute("Searching Item Data Report")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin,User")]
        public HttpResponseMessage SearchDataReport(int segmenId, int year, int month, int colIndex, string colValue, int pageIndex, int pageSize)
        {
            string segmenTables = "";
            return Request.CreateResponse(HttpStatusCode.OK, segmenTables);
        }

        /// <summary>
        /// GET /api/Segmen/GetSegmenFeedingHistory
        /// </summary>
        /// <param name="segmenId"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("GetSegmenFeedingHistory")]
        [LoggerAttribute("Get Segmen Feeding History")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin,User")]
        public HttpResponseMessage GetSegmenFeedingHistory(int segmenId, int year, int month)
        {
            // Returns the feeding history for one segment, year and month with 200.
            SegmenFeedingHistory result = _service.GetSegmenFeedingHistory(segmenId, year, month);
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        /// <summary>
        /// GET /api/Segmen/GetColumnSegmenDetail
        /// </summary>
        /// <param name="segmenId"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("GetColumnSegmenDetail")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin,User")]
        public HttpResponseMessage GetColumnSegmenDetail(int segmenId)
        {
            // Returns the column details of the segment with 200, with no existence check on the
            // id.
            var result = _service.GetListColumnSegmenDetail(segmenId);
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        /// <summary>
        /// GET /api/Segmen/GetListValidationCorrectionLog
        /// </summary>
        /// <param name="segmenId"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("GetListValidationCorrectionLog")]
        [LoggerAttribute("Get List Correction Log")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin,User")]
        public HttpResponseMessage GetListValidationCorrectionLog(int segmenId)
        {
            // Lists the correction log entries for the segment with 200.
            IEnumerable<ValidationCorrectionLog> result = _service.GetListValidationCorrectionLog(segmenId);
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        /// <summary>
        /// GET /api/Segmen/GetListValidationCorrectionLogDetail
        /// </summary>
        /// <param name="segmenId"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("GetListValidationCorrectionLogDetail")]
        [LoggerAttribute("Get List Correction Log Detail")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin,User")]
        public HttpResponseMessage GetListValidationCorrectionLogDetail(int segmenId, string correctionGuid, int pageNumber, int pageSize)
        {
            // Pages the detail rows of one correction, selected by its correctionGuid within the
            // segment.
            Data<ValidationCorrectionLogDetail> result = _service.GetListValidationCorrectionLogDetail(segmenId, correctionGuid, pageNumber, pageSize);
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        /// <summary>
        /// GET /api/Segmen/GetColumnAddNewInlineReport
        /// </summary>
        /// <param name="segmenId"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("GetColumnAddNewInlineReport")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin,User")]
        public HttpResponseMessage GetColumnAddNewInlineReport(int segmenId, int year, int month)
        {
            // Returns what the service builds for adding a new inline report row for this segment,
            // year and month.
            var result = _service.AddNewInlineReport(segmenId, year, month);
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        /// <summary>
        /// POST /api/Segmen/DeleteDataReportItem
        /// </summary>
        /// <param name="segmenId"></param>
        /// <param name="dataId"></param>
        /// <param name="period"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("DeleteDataReportItem")]
        [LoggerAttribute("Delete Data Report Item")]
        [SelridexWebApiAuthorize(Menu = ReportManagementModule.ModuleId, Action = "Delete")]
        public async Task<HttpResponseMessage> DeleteDataReportItem(int segmenId, int dataId, int period)
        {
            // The period must pass the action gate, otherwise 403 and nothing is deleted.
            if (!SelridexWebApiCorrection.OnAction(period))
            {
                return SelridexResponse.Forbidden("You can only take this action in this period");
            }

            // The service gets the segment, the row id, the period and UserId. No unit-of-work
            // commit follows in this action.
            await _service.DeleteDataReportItem(segmenId, dataId, period, UserId);
            return SelridexResponse.Ok();
        }

        /// <summary>
        /// POST: api/Segmen/BuildDataReplacementQuery    
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("BuildDataReplacementQuery")]
        [LoggerAttribute("Build Data Replacement Query")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin")]
        public ReplacementQuery BuildDataReplacementQuery(ReplacementQuery entity)
        {
            // Pass-through to the service. The returned ReplacementQuery is serialized as the
            // response body.
            return _service.BuildDataReplacementQuery(entity);
        }

        /// <summary>
        /// POST: api/Segmen/TestDataReplacementQuery    
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("TestDataReplacementQuery")]
        [LoggerAttribute("Test Data Replacement Query")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin")]
        public ReplacementQuery TestDataReplacementQuery(ReplacementQuery entity)
        {
            // Pass-through test of a replacement query, returning the ReplacementQuery the service
            // produces.
            return _service.TestDataReplacementQuery(entity);
        }

        /// <summary>
        /// POST: api/Segmen/SetNoActiveReplacement    
        /// </summary>
        /// <param name="entities"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("SetNoActiveReplacement")]
        [LoggerAttribute("Set Active or No Active Data Replacement")]
        [SelridexWebApiAuthorize(Menu = "6033", Action = "Set Aktif / Non Aktif")]
        public async Task<IHttpActionResult> SetNoActiveReplacement(IEnumerable<SegmenDetail> entities)
        {
            // Stages the active-flag changes for all posted details and commits them together in
            // one SaveChangesAsync.
            _service.SetNoActiveReplacement(entities);
            await _unitOfWorkAsync.SaveChangesAsync();
            return Ok();
        }
        
        /// <summary>
        /// GET /api/Segmen/DownloadTemplateMappingTable
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("DownloadTemplateMappingTable")]
        [LoggerAttribute("Download Mapping Table Template")]
        [SelridexWebApiAuthorize(Menu = MasterSegmentModule.ModuleId, Action = "Maaping Data Source By Excel")]
        public HttpResponseMessage DownloadTemplateMappingTable()
        {
            // The template is a fixed file under a Template subfolder of the export folder. When
            // it is missing, the action logs a warning and answers 503.
            string path = _configService.GetConfig(AppConfigs.PATHFOLDER_FILE_EXPORT);
            string filePath = System.IO.Path.Combine(path, "Template", "MappingTable-Template.xls");
            
            if (!File.Exists(filePath))
            {
                Logger.Warning(LoggerController.Controller(typeof(Segmen)), LoggerMessage.TypeMessage.Request, "Template not found", "Segmen", "GET", "DownloadTemplateMappingTable");
                throw new HttpResponseException(HttpStatusCode.ServiceUnavailable);
            }

            // The callback is empty because the template is a static file that is never generated.
            return MediaTypeResponse("MappingTable-Template.xls", filePath, new MediaTypeHeaderValue("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"),
                () =>
                {
                });
        }

        /// <summary>
        /// POST /api/Segmen/ImportTemplateMappingTable
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("ImportTemplateMappingTable")]
        [LoggerAttribute("Import Template Mapping Table")]
        [SelridexWebApiAuthorize(Menu = MasterSegmentModule.ModuleId, Action = "Maaping Data Source By Excel")]
        public IHttpActionResult ImportTemplateMappingTable(string fileName, int dataSourceId)
        {
            // fileName and dataSourceId come from the query string. The service's validation
            // result is returned in the 200 body.
            var validation = _service.ImportTemplateMappingTable(fileName, dataSourceId, UserId);
            return Ok(validation);
        }

        /// <summary>
        /// GET /api/Segmen/GetDataArchiveById
        /// </summary>
        /// <param name="segmenId"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="rowId"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("GetDataArchiveById")]
        [LoggerAttribute("Get Data Archive By Id")]
        public HttpResponseMessage GetDataArchiveById(int segmenId, int year, int month, int rowId)
        {
            // Reads one archived row, scoped by the caller's CompanyId as well as the segment,
            // year, month and row id.
            var result = _service.GetDataArchiveById(CompanyId, segmenId, year, month, rowId);
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        /// <summary>
        /// GET /api/Segmen/GetDataPeriodExistArchive
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("GetDataPeriodExistArchive")]
        [LoggerAttribute("Get Data Period Exist Archive")]
        public HttpResponseMessage GetDataPeriodExistArchive()
        {
            // Lists the periods that already have archive data, using the feeding-history service
            // rather than _service.
            var result = _segmenFeedingHistoryService.GetDataPeriodExistArchive();
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        /// <summary>
        /// GET /api/Segmen/GetListSystemDate
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("GetListSystemDate")]
        [LoggerAttribute("Get List Date for System Configuration")]
        [WebApiAuthorize(Roles = "Sys Admin,Admin,User")]
        public IEnumerable<SystemDateModel> GetListSystemDate()
        {
            // Returns the system dates from the feeding-history service, serialized directly.
            return _segmenFeedingHistoryService.GetListSystemDate();
        }

        /// <summary>
        /// POST /api/Segmen/SetOperationD
        /// </summary>
        /// <param name="segmenId"></param>
        /// <param name="period"></param>
        /// <param name="dataId"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("SetOperationD")]
        [LoggerAttribute("Set Operation D")]
        public async Task<IHttpActionResult> SetOperationD(int segmenId, int period, int dataId)
        {
            // Hands the segment, period, row id and UserId to the service, then replies with 200
            // and no body.
            await _service.SetOperationD(segmenId, period, dataId, UserId);
            return Ok();
        }

        /// <summary>
        /// GET /api/Segmen/GetListSegmenFeedingHistory
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("GetListSegmenFeedingHistory")]
        [LoggerAttribute("Get List Segmen Feeding History")]
        public IEnumerable<SegmenFeedingHistory> GetListSegmenFeedingHistory()
        {
            // Returns all feeding-history records from the service, serialized directly.
            return _service.GetListSegmenFeedingHistory();
        }

        /// <summary>        
        /// GET /api/Segmen/DeleteColumns
        /// </summary>        
        [HttpGet]
        [Route("DeleteColumns")]
        [LoggerAttribute("Delete Columns")]
        public IHttpActionResult DeleteColumns([FromUri] Segmen segmen)
        {
            // The Segmen is bound from the query string on a GET. Its column deletions are staged
            // by the service and committed immediately.
            _service.DeleteColumns(segmen);
            _unitOfWorkAsync.SaveChanges();
            return Ok();
        }

        /// <summary>
        /// GET /api/Segmen/GetListDataInformation
        /// </summary>        
        [HttpGet]
        [Route("GetListDataInformation")]
        [LoggerAttribute("Get List Data Information")]
        public HttpResponseMessage GetListDataInformation(int segmenId, int period, string type, int pageNumber, int pageSize)
        {            
            // Pages the information rows for one segment and period, filtered by the type string.
            var result = _service.GetListDataInformation(segmenId,period, type, pageNumber, pageSize);
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        /// <summary>
        /// GET /api/Segmen/GenerateFileExcelFasilitasPending
        /// </summary>        
        [HttpGet]
        [Route("GenerateFileExcelFasilitasPending")]
        [LoggerAttribute("Generate File Excel Fasilitas Pending")]
        public HttpResponseMessage GenerateFileExcelDetailInformation(int segmenId, int period, int type)
        {
            // The service returns a file name relative to the export folder, or null. A null
            // result gives 400 with a failure message.
            var result = _service.GenerateFileExcelDetailInformation(segmenId, period, type);
            if (result != null)
            {
                string path = _configService.GetConfig(AppConfigs.PATHFOLDER_FILE_EXPORT);
                string fileName = Path.Combine(path, result);
                // When the generated file is missing from the export folder, the action logs a
                // warning and answers 503.
                if (!File.Exists(fileName))
                {
                    Logger.Warning(LoggerController.Controller(typeof(Segmen)), LoggerMessage.TypeMessage.Request, "Excel Fasilitas Pending", "FileExcelDetailInformation", "GET", "GenerateFileExcelDetailInformation");
                    throw new HttpResponseException(HttpStatusCode.ServiceUnavailable);
                }

                // The returned name doubles as the download name. The callback is empty because
                // the file was already generated above.
                return MediaTypeResponse(result, fileName, new MediaTypeHeaderValue("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"), () => { });
            }
            else
            {
                return Request.CreateResponse(HttpStatusCode.BadRequest, "Failed, Generate File Excel Fasilitas Pending");
            }
        }

        /// <summary>
        /// GET /api/Segmen/KillProcessExport
        /// </summary>        
        [HttpGet]
        [Route("KillProcessExport")]
        [LoggerAttribute("Kill Process Export")]
        public IHttpActionResult KillProcessExport(int segmenId, string type)
        {
            // The export status change is committed before the process is killed. The status
            // update therefore persists even if KillProcess fails.
            _service.UpdateStatusProcessExport(segmenId, type);
            _unitOfWorkAsync.SaveChanges();
            
            string serviceName = System.Configuration.ConfigurationManager.AppSettings["WindowsServiceName"];
            // Kills the process of the Windows service named in the WindowsServiceName app
            // setting.
            _serviceWINService.KillProcess(serviceName);

            return Ok();
        }
    }
}
