/*
 * Serves a company's reference data over HTTP: import from a file location, paged listings of
 * categories and category items, period and category lookups, search, and bulk save. Every action
 * passes the inherited CompanyId to the reference service along with its own parameters. Only
 * SaveReference commits through the unit of work. The controller disposes that unit of work when
 * it is itself disposed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Transactions;
using System.Web.Http;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Repository;
using DORDANOR.Selridex.Service;
using log4net;
using Repository.Pattern.UnitOfWork;
using Service.Pattern;
using DORDANOR.Selridex.Model.StoredProcedures.Model;

namespace DORDANOR.Selridex.API.Controllers.API
{
    [RoutePrefix("api/Reference")]
    public class CustomReferenceController : SelridexApiController
    {
        private readonly IReferenceService _serviceReference;
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;
        private readonly IAppConfigService _service;

        public CustomReferenceController(IUnitOfWorkAsync unitOfWorkAsync
                                   , IReferenceService serviceReference, IAppConfigService service
)
        {
            this._unitOfWorkAsync = unitOfWorkAsync;
            this._serviceReference = serviceReference;
            this._service = service;
        }

       

        [HttpPost]
        [Route("Import")]
        [Logger("Import Reference")]
        [SelridexWebApiAuthorize("10", "Import reference")]
        public HttpResponseMessage Import(string fileUrl)
        {
            // A 400 built from ModelState is returned before the import starts when binding the
            // request produced errors.
            if (!ModelState.IsValid) return SelridexResponse.BadRequest(ModelState);
            _serviceReference.ImportReference(fileUrl, CompanyId);
            return SelridexResponse.Ok();
        }

        [HttpGet]
        [Route("ListPeriod")]
        public IEnumerable<DateTime?> GetListReferencePeriod()
        {
            return _serviceReference.GetListReferencePeriod(CompanyId);
        }

        [HttpGet]
        [Route("ListCategory")]
        [Logger("Get List Category")]
        public Data<string> GetListReferenceCategory(DateTime period, int pageNumber, int pageSize)
        {
            // pageNumber and pageSize pass straight through, and this action does not check their
            // range.
            return _serviceReference.GetListCategory(period, CompanyId, pageNumber, pageSize);
        }

        [HttpGet]
        [Route("ListCategoryItem")]
        [Logger("Get List Category Item Reference")]
        public Data<Reference> GetListReferenceCategoryItem(DateTime period, string category, int pageNumber, int pageSize)
        {
            // The service takes category before period, which is the reverse of this action's
            // parameter order.
            return _serviceReference.GetListCategoryItem(category, period, CompanyId, pageNumber, pageSize);
        }


        [HttpGet]
        [Route("GetListReferenceByCategory")]
        [Logger("Get List Reference By Category")]
        public HttpResponseMessage GetListReferenceByCategory(DateTime? period, string category)
        {
            var result = _serviceReference.GetListReferenceByCategory(period, category, CompanyId);
            // The result is wrapped in a 200 whatever it holds, including an empty collection.
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        [HttpGet]
        [Route("GetListAllCategory")]
        [Logger("Get List All Category Reference")]
        public IEnumerable<Reference> GetListAllCategory()
        {
            return _serviceReference.GetListAllCategory(CompanyId);
        }

        [HttpGet]
        [Route("GetLastPeriod")]
        [Logger("Get List Period Reference")]
        public DateTime? GetLastPeriod()
        {
            return _serviceReference.GetLastPeriod(CompanyId);
        }

        [HttpGet]
        [Route("SearchReference")]
        [Logger("Search Reference")]
        public IHttpActionResult SearchReference(DateTime? period, string categorySearch, string categoryReference, string searchValue, int pageNumber, int pageSize)
        {
            // A missing categorySearch or searchValue answers 404 before the service is called,
            // while period and categoryReference may be null.
            if (categorySearch == null) return NotFound();
            if (searchValue == null) return NotFound();
            var result = _serviceReference.SearchReference(period, categorySearch, categoryReference, CompanyId, searchValue, pageNumber, pageSize);
            return Ok(result);
        }

        [HttpPost]
        [Route("SaveReference")]
        [Logger("Save Reference")]
        [SelridexWebApiAuthorize("10", "Add Item,Edit Item,Add Item Category")] 
        public async Task<IHttpActionResult> SaveReference(IEnumerable<Reference> entities)
        {
            // Staging and committing both sit inside the try, so a failure in either becomes a 500
            // carrying the exception. Ok is reached only after the save completes.
            try
            {
                _serviceReference.SaveReference(entities, CompanyId);
                await _unitOfWorkAsync.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
            return Ok();
        }

        /// <summary>
        /// The injected unit of work is released only on the managed disposal path, and base
        /// cleanup runs after it.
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
