/*
 * Serves read-only dashboard data by forwarding to IDashboardService: tiles per calling UserId,
 * and counts and version info per CompanyId, both taken from the base controller. No endpoint here
 * uses the unit of work; it is only disposed with the controller.
 */
using System.Web.Http;
using DORDANOR.Selridex.Service.Abstracts;
using Repository.Pattern.UnitOfWork;
using System.Configuration;

namespace DORDANOR.Selridex.API.Controllers.API
{
    [RoutePrefix("api/Dashboard")]
    public class CustomDashboardController : SelridexApiController
    {
        private readonly IDashboardService _service;
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;

        public CustomDashboardController(
            IUnitOfWorkAsync unitOfWorkAsync,
            IDashboardService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
        }

        [HttpGet]
        [Route("GetDashBoardTiles")]
        public object GetDashBoardTiles()
        {
            return _service.GetDashBoardTiles(UserId);
        }
        
        [HttpGet]
        [Route("GetCountDashboard")]
        public object GetCountDashboard()
        {
            return _service.GetCountDashboard(CompanyId);
        }

        [HttpGet]
        [Route("GetVersionInfo")]
        public object GetVersionInfo()
        {
            // The "VersionInfo" app setting is read on every call; if the key is absent, null is
            // passed on.
            return _service.GetVersionInfo(CompanyId, ConfigurationManager.AppSettings["VersionInfo"]);
        }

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
