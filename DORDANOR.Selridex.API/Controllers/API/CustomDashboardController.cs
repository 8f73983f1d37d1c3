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
            var dashboardTiles = _service.GetDashBoardTiles(UserId);
            return dashboardTiles;
        }
        
        [HttpGet]
        [Route("GetCountDashboard")]
        public object GetCountDashboard()
        {
            var countDashboard = _service.GetCountDashboard(CompanyId);
            return countDashboard;
        }

        [HttpGet]
        [Route("GetVersionInfo")]
        public object GetVersionInfo()
        {
            var dashboard = _service.GetVersionInfo(CompanyId, ConfigurationManager.AppSettings["VersionInfo"]);
            return dashboard;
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
