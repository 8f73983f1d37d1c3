/*
 * Manages DataPartial records: deletion by key, a paged CIF search done in memory, and calls
 * passed straight to the stored-procedure wrapper for segment lists, feedback rows and detail
 * deletion.
 */
using System;
using System.Linq;
using DORDANOR.Selridex.Model.Entities;
using Repository.Pattern.Repositories;
using Service.Pattern;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Service.Abstracts;

namespace DORDANOR.Selridex.Service
{
    public class DataPartialService : Service<DataPartial>, IDataPartialService
    {
        private readonly IRepositoryAsync<DataPartial> _repository;
        private readonly ICustomStoredProcedure _customStoredProcedures;

        public DataPartialService(IRepositoryAsync<DataPartial> repository, ICustomStoredProcedure customStoredProcedures)
            : base(repository)
        {
            _repository = repository;
            _customStoredProcedures = customStoredProcedures;
        }


        /// <summary>
        /// The id is parsed from its text form, so a non-numeric value throws FormatException. The
        /// matching entity is handed to the base Delete, or null when no row has that
        /// DataPartialId.
        /// </summary>
        public override void Delete(object id)
        {
            var dataPartialId = int.Parse(id.ToString());
            var entity = _repository.Queryable().FirstOrDefault(o => o.DataPartialId == dataPartialId);
            base.Delete(entity);
        }
        /// <summary>
        /// pageIndex is 1-based, so page 3 of size 10 skips 20 rows. Every row whose CIF contains
        /// the search text, ignoring case, is loaded first, so the total count and the page come
        /// from the same list. For example, 25 matches at size 10 give TotalPages 3.
        /// </summary>
        public Data<DataPartial> SearchDataPartial(string noCifDebitur, int pageIndex, int pageSize)
        {
            Data<DataPartial> result = new Data<DataPartial>();
            int toSkip = pageSize * (pageIndex - 1);
            var totalRow = _repository.Queryable()
                .Where(o => o.CIF.ToLower().Contains(noCifDebitur.ToLower())).ToList();
            var content = totalRow.Skip(toSkip).Take(pageSize);                
            var totalCount = totalRow.Count();           
            var pagination = new Paging()
            {
                CurrentPage = pageIndex,
                TotalCount = totalCount,
                TotalPages = (int)Math.Ceiling(totalCount / (double)pageSize)
            };
            result.Content = content;
            result.Paging = pagination;
            return result;
        }
        /// <summary>
        /// These methods pass their arguments unchanged, so paging and filtering happen in the
        /// stored-procedure layer.
        /// </summary>
        public Data<PartialDataSegmen> GetListDataPartialSegmen(int companyId, int year, int month, int pageNumber, int pageSize)
        {
            return _customStoredProcedures.GetListDataPartialSegmen(companyId, year, month, pageNumber, pageSize);
        }
        public Data<DynamicDto> GetListDataPartialFeedback(int segmenId, int pageNumber, int pageSize)
        {
            return _customStoredProcedures.GetListDataPartialFeedback(segmenId, pageNumber, pageSize);
        }
        public void DeleteDetailDataPartial(int segmenId, string partialCode)
        {
            _customStoredProcedures.DeleteDetailDataPartial(segmenId, partialCode);
        }
    }
}
