/*
 * Web API endpoint that saves one uploaded file, taken from the form field "file", into the folder
 * set by AppConfigs.UploadPath. A file of the same name is replaced, and the start and end are
 * logged. It reads the multipart data through HttpContext.Current. It answers 200 when the file is
 * saved and 500 when no file was sent. Any exception is logged and turned into a 500
 * HttpResponseException.
 */
using DORDANOR.Selridex.API.Controllers;
using DORDANOR.Selridex.Model.Context;
using DORDANOR.Selridex.Repository.Enum;
using DORDANOR.Selridex.Service;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace DORDANOR.Selridex.API.Utils
{
    public class UploadFileController : SelridexApiController
    {
        private readonly IAppConfigService _service;

        public UploadFileController(IAppConfigService service)
        {
            _service = service;
        }
        [HttpPost]
        public HttpResponseMessage FileUpload(string filepath)
        {
            HttpResponseMessage result = new HttpResponseMessage();
            try
            {
                var httpRequest = HttpContext.Current.Request;

                // Count counts files under any field name. If none is named "file", the lookup
                // gives null, the next access throws, and the catch block returns 500.
                if (httpRequest.Files.Count > 0)
                {
                    var httpPostedFile = httpRequest.Files["file"];

                    Logger.Info(LoggerController.Controller(typeof(UploadFileController))
                            , LoggerMessage.TypeMessage.Insert
                                  , "Process Upload File" + httpPostedFile.FileName, "UploadFile", "POST", "UploadFile");

                    string pathString = _service.GetConfig(AppConfigs.UploadPath);

                    // Path.GetFileName drops any folder part the client sent, so "dir\a.xlsx" is
                    // saved as "a.xlsx" in the upload folder.
                    string strFilePhysicalPath = Path.Combine(pathString, Path.GetFileName(httpPostedFile.FileName));

                    // An existing file with the same name is deleted first, so SaveAs replaces it.
                    if (File.Exists(strFilePhysicalPath))
                        File.Delete(strFilePhysicalPath);

                    httpPostedFile.SaveAs(strFilePhysicalPath);

                    Logger.Info(LoggerController.Controller(typeof(UploadFileController))
                        , LoggerMessage.TypeMessage.Insert
                              , "Finish Upload File " + strFilePhysicalPath, "UploadFile", "POST", "UploadFile");
                    result.StatusCode = HttpStatusCode.OK;
                }
                else
                {
                    result.StatusCode = HttpStatusCode.InternalServerError;
                }
                return result;
            }
            catch (Exception ex)
            {
                // The inner exception's message is logged when the outer one has none. The client
                // gets only the bare 500, without the message.
                string message = ex.Message == null ? ex.InnerException.Message : ex.Message;
                Logger.Error(LoggerController.Controller(typeof(UploadFileController))
                       , LoggerMessage.TypeMessage.Insert
                             , message, "UploadFile", "POST", "UploadFile");
                 
                throw new HttpResponseException(HttpStatusCode.InternalServerError);
            }

        }

    }
}
