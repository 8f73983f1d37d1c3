/*
 * Serves navigation entries under api/Navigation by forwarding the caller's UserId, the caller's
 * CompanyId or a given roleId to INavigationService. Three routes share one service call and
 * differ only in the fixed type code they pass. The unit of work is released when the controller
 * is disposed.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Service;
using Repository.Pattern.UnitOfWork;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Net.Http;
using System.Web.Http;

namespace DORDANOR.Selridex.API.Controllers.API
{
    [RoutePrefix("api/Navigation")]
    public class CustomNavigationController : SelridexApiController
    {
        private readonly INavigationService _service;
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;
      
        public CustomNavigationController(IUnitOfWorkAsync unitOfWorkAsync,INavigationService service)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
        }

        /// <summary>
        /// Passes type code 0, while SysAdmin and AllUser make the same call with 1 and 2, so
        /// changing these numbers changes which set each route returns.
        /// </summary>
        [HttpGet]
        [Route("User")]
        public IEnumerable<DORDANOR.Selridex.Model.StoredProcedures.Model.Navigation> GetUserNavigation()
        {
            return _service.GetNavigationByUserAndType(UserId, 0);
        }

        [HttpGet]
        [Route("SysAdmin")]
        public IEnumerable<DORDANOR.Selridex.Model.StoredProcedures.Model.Navigation> GetSysAdminNavigation()
        {
            return _service.GetNavigationByUserAndType(UserId, 1);
        }

        [HttpGet]
        [Route("AllUser")]
        public IEnumerable<DORDANOR.Selridex.Model.StoredProcedures.Model.Navigation> GetAllUserNavigation()
        {
            return _service.GetNavigationByUserAndType(UserId, 2);
        }

        /// <summary>
        /// Returns the entity Navigation type, unlike the routes above, which return the
        /// stored-procedure model type of the same name; this is why both namespaces are written
        /// out in full.
        /// </summary>
        [HttpGet]
        [Route("GetNavigation")]
        public IEnumerable<DORDANOR.Selridex.Model.Entities.Navigation> GetNavigation()
        {
            return _service.GetAllNavigation(UserId, CompanyId);
        }

        /// <summary>
        /// roleId comes from the request and is paired with the caller's company, not with the
        /// caller's own role.
        /// </summary>
        [HttpGet]
        [Route("GetNavigationPermission")]
        public IEnumerable<DORDANOR.Selridex.Model.Entities.Navigation> GetNavigationPermission(int roleId)
        {
            return _service.GetNavigationPermission(roleId, CompanyId);
        }

        /// <summary>
        /// The unit of work is disposed only on explicit disposal, and before base cleanup runs.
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
