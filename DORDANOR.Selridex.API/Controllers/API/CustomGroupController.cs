/*
 * Exposes group administration over HTTP. One read action returns the current company's groups
 * with OData filtering and paging. Each write action hands the posted entity to the group or user
 * service, and most then await SaveChangesAsync on the shared unit of work, so anything the
 * service tracks there is committed in one save after the service returns.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Extensions;
using Microsoft.AspNet.OData.Query;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Service;
using DORDANOR.Selridex.Model.Entities;
using Repository.Pattern.UnitOfWork;
using System;
using DORDANOR.Selridex.Model.StoredProcedures.Context;

namespace DORDANOR.Selridex.API.Controllers.API
{
    [RoutePrefix("api/Group")]
    public class CustomGroupController : SelridexApiController
    {
        private readonly IGroupService _service;
        private readonly IUserService _serviceUser;
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;
        private readonly IAppConfigService _configService;
     

        public CustomGroupController(IUnitOfWorkAsync unitOfWorkAsync, IGroupService service
            , IUserService serviceUser, IAppConfigService configService)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
            _serviceUser = serviceUser;
            _configService = configService;
        }

       

        [HttpGet]
        [Route("GetGroup")]
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        public PageResult<CustomGroup> GetGroup(ODataQueryOptions Options)
        {
           
            // Groups are narrowed to the inherited CompanyId before any client query option is
            // applied.
            var source = _service.GetGroup(CompanyId).AsQueryable();
            // The second argument names options to ignore, so $select and $expand are skipped
            // while $filter, $orderby, $skip, $top and $count still apply. Ignoring $select keeps
            // the element type CustomGroup, so the cast yields a result rather than null.
            var result = Options.ApplyTo(source, AllowedQueryOptions.Select | AllowedQueryOptions.Expand) as IQueryable<CustomGroup>;  
            // No next-page link is sent, and TotalCount is filled only when the request asked for
            // a count.
            return new PageResult<CustomGroup>(
                    result,
                    null,
                    Request.ODataProperties().TotalCount   
                );
        }

        [HttpPost]
        [Route("UpdateGroupUserRole")]
        [WebApiAuthorize("Sys Admin", "Admin", "User")]
        public async Task<IHttpActionResult> UpdateGroupUserRole(User entity)
        {
            _serviceUser.UpdateGroupUserRole(entity);
            // The save runs after the service call, so an exception from either propagates out of
            // the action and Ok is never reached.
            await _unitOfWorkAsync.SaveChangesAsync();
            return Ok();
        }

        [HttpPost]
        [Route("UpdateGroupMember")]
        public async Task<IHttpActionResult> UpdateGroupMember(Group entity)
        {
            _service.UpdateGroupMember(entity);
            await _unitOfWorkAsync.SaveChangesAsync();
            return Ok();
        }

        [HttpPost]
        [Route("UpdateGroupPrivilage")]
        public async Task<IHttpActionResult> UpdateGroupPrivilage(Group entity)
        {
            _service.UpdateGroupPrivilege(entity);
            await _unitOfWorkAsync.SaveChangesAsync();
            return Ok();
        }
        [HttpPost]
        [Route("RemoveUserInGroupAdministrator")]
        public async Task<IHttpActionResult> RemoveUserInGroupAdministrator(User entity)
        {
            _serviceUser.RemoveUserInGroupAdministrator(entity);
            await _unitOfWorkAsync.SaveChangesAsync();
            return Ok();
        }

        [HttpPost]
        [Route("DeleteGroup")]
        public IHttpActionResult DeleteGroup(int groupId)
        {
            // Ok is returned as soon as the service call returns, because this action makes no
            // SaveChangesAsync call of its own.
            _service.DeleteGroup(groupId);
            return Ok();
        }

    }
}
