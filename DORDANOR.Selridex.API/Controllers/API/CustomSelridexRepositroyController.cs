/*
 * Exposes search, paging, item reads, edits, deletion and period rollback of repository data
 * grouped by SegmenId, plus a transaction log queried with OData options. Reads forward request
 * fields to ISelridexRepositoryService. Submit, add, delete and rollback carry
 * SelridexWebApiAuthorize with code "7048" and their action names, and the writes pass the
 * caller's UserId to the service. Rollback is the only action here that saves through the unit of
 * work itself.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Extensions;
using Microsoft.AspNet.OData.Query;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Repository.Utilities;
using DORDANOR.Selridex.Service;
using Repository.Pattern.UnitOfWork;
using DORDANOR.Selridex.API.ViewModels;

namespace DORDANOR.Selridex.API.Controllers.API
{
    [RoutePrefix("api/SelridexRepositroy")]
    public class CustomSelridexRepositroyController : SelridexApiController
    {
        private readonly ISelridexRepositoryService _service;
        private readonly ITransactionLogRepositoryService _serviceTransactionLog;
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;

        public CustomSelridexRepositroyController(
            IUnitOfWorkAsync unitOfWorkAsync,
            ISelridexRepositoryService service,
            ITransactionLogRepositoryService serviceTransactionLog)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
            _serviceTransactionLog = serviceTransactionLog;
        }

        [HttpPost]
        [Route("SearchData")]
        [LoggerAttribute("Search Data Selridex Repository")]
        public IHttpActionResult SearchData(SelridexRepository entity)
        {          
            var data = _service.SearchData(entity);
            return Ok(data);
        }

        [HttpPost]
        [Route("GetListDataRepository")]
        [LoggerAttribute("Get List Data Selridex Repository")]
        public Data<DynamicDto> GetListDataRepository(SelridexRepositoryParamModel param)
        {
            // PageNumber and PageSize are nullable in the model but required here: a missing one
            // makes .Value throw InvalidOperationException.
            return _service.GetListDataRepository(param.SegmenId, param.ParameterSearch, param.PageNumber.Value, param.PageSize.Value);
        }

        [HttpPost]
        [Route("GetDataRepositorItem")]
        [LoggerAttribute("Get Data Selridex Repositor Item")]
        public DynamicDto GetDataRepositorItem(SelridexRepositoryParamModel param)
        {
            // DataId must be present for the same reason; the item is looked up by segment and id.
            return _service.GetDataRepositoryItem(param.SegmenId, param.DataId.Value);
        }

        [HttpPost]
        [Route("SubmitRepositroy")]
        [LoggerAttribute("Submit Repositroy")]
        [SelridexWebApiAuthorize("7048", "Add,Edit")]
        public IHttpActionResult SubmitRepositroy(SelridexRepositoryCorrection entity)
        {
            // Submit and delete hand the correction and UserId to the service; unlike the
            // rollback, no SaveChanges is called here.
            _service.SubmitRepository(entity, UserId);

            return Ok();
        }

        [HttpGet]
        [Route("AddNewRepository")]
        [LoggerAttribute("Add New Selridex Repository")]
        [SelridexWebApiAuthorize("7048", "Add")]
        public Data<DynamicDto> AddNewRepository(int segmenId)
        {
            return _service.AddNewRepository(segmenId);
        }
        
        [HttpPost]
        [Route("DeleteRepository")]
        [LoggerAttribute("Delete Repository")]
        [SelridexWebApiAuthorize("7048", "Delete")]
        public IHttpActionResult DeleteRepository(SelridexRepositoryCorrection entity)
        {
            _service.DeleteRepository(entity, UserId);

            return Ok();
        }

        [HttpGet]
        [Route("GetTransactionLogRepository")]
        [LoggerAttribute("Get Transaction Log Repository")]
        public PageResult<TransactionLogRepositoryCustom> GetTransactionLogRepository(ODataQueryOptions Options)
        {
            var item = _serviceTransactionLog.GetTransactionLogRepository().AsQueryable();
            // The flags name the options ApplyTo skips: $select and $expand are not applied, so
            // the result keeps its element type for the cast, while $filter, $orderby, $top and
            // $skip still are.
            var results = Options.ApplyTo(item, AllowedQueryOptions.Select | AllowedQueryOptions.Expand) as IQueryable<TransactionLogRepositoryCustom>;
            // No next-page link is given, and the total is whatever count ApplyTo stored on the
            // request, filled when the client asks for $count.
            return new PageResult<TransactionLogRepositoryCustom>(
                     results,
                     null,
                     Request.ODataProperties().TotalCount);
        }

        [HttpPost]
        [Route("RollBackRepositoryToPreviousPeriod")]
        [LoggerAttribute("Roll Back Repository To Previous Period")]
        [SelridexWebApiAuthorize("7048", "Add,Edit,Delete")]
        public IHttpActionResult RollBackRepositoryToPreviousPeriod()
        {
            // The notification's changes are saved between the two calls, so they are already
            // stored when RollBackRepositoryToPreviousPeriod runs with 0 and the caller's UserId.
            _service.NotifyBackupRollBackRepository();
            _unitOfWorkAsync.SaveChanges();
            _service.RollBackRepositoryToPreviousPeriod(0, UserId);

            return Ok();
        }
    }
}
