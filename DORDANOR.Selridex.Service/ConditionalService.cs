/*
 * Manages validation rules (Conditional) that are attached to a segment column (SegmenDetail) and
 * to that segment's version. Saving inserts or updates a rule by its id and then clears the
 * temporary validation log of the segment's table through a stored procedure. The toggle methods
 * take a comma-separated list of ids and flip one flag on each rule. The list methods keep only
 * rules on the segment's current version, then filter and page the results in memory.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Repository.Repositories;
using DORDANOR.Selridex.Service.Abstracts;
using Repository.Pattern.Repositories;
using Service.Pattern;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace DORDANOR.Selridex.Service
{
    public class ConditionalService : Service<Conditional>, IConditionalService
    {
        private readonly IRepositoryAsync<Conditional> _repository;
        private readonly IRepositoryAsync<Operation1> _repositoryOperation;
        private readonly ICustomStoredProcedure _customStoredProcedure;
        public ConditionalService(
            IRepositoryAsync<Conditional> repository,
            IRepositoryAsync<Operation1> repositoryOperation,
            ICustomStoredProcedure customStoredProcedure) : base(repository)
        {
            _repository = repository;
            _repositoryOperation = repositoryOperation;
            _customStoredProcedure = customStoredProcedure;
        }
        public IEnumerable<Operation1> GetOperationValidation()
        {
            return _repositoryOperation.Queryable().ToList();
        }
        public void SaveConditional(Conditional entity)
        {
            // An id of 0 marks a new rule; any other value is treated as an update of an existing
            // row.
            if (entity.ConditionalId == 0)
            {
                _repository.InsertConditional(entity);
            }
            else
            {
                _repository.UpdateConditional(entity);
            }
            // After the save, the rule's column and then its segment are looked up. If either is
            // missing, the method returns early, and the saved rule is kept but no log is cleared.
            var segmenDetail = _repository.GetRepository<SegmenDetail>().Queryable().FirstOrDefault(o => o.SegmenDetailId == entity.SegmenDetailId);
            //delete temp existing data
            if (segmenDetail == null)
                return;
            var segmen = _repository.GetRepository<Segmen>().Queryable().FirstOrDefault(o => o.SegmenId == segmenDetail.SegmenId);
            if (segmen == null)
                return;
            _customStoredProcedure.DeleteTempValidationLog(segmen.TableName);
        }
        public void DeleteConditional(int conditionalId)
        {
            // The rule's details are deleted before the rule itself.
            _repository.GetRepository<ConditionalDetail>().DeleteConditionalDetail(conditionalId);
            _repository.DeleteConditional(conditionalId);
        }
        public void SetActiveOrNoActiveConditional(string conditionalIds)
        {
            // For example, "3,7" processes rules 3 and 7. An empty or non-numeric piece makes
            // int.Parse throw.
            var ids = conditionalIds.Split(',');
            foreach (var id in ids)
            {
                var conditionalId = int.Parse(id);
                // An id with no matching rule gives null here, and the next line then throws.
                var entity = _repository.Queryable().FirstOrDefault(o => o.ConditionalId == conditionalId);
                // This is a toggle rather than a set, so an id listed twice ends up unchanged.
                entity.IsActive = !entity.IsActive;
                _repository.Update(entity);
            }
        }
        /// <summary>
        /// The company's segments that have at least one rule on a column of their current
        /// version.
        /// </summary>
        public IEnumerable<Segmen> GetListSegmenConditional(int companyId)
        {
            var conditionals = _repository.Queryable();
            // The Any subquery is composed into the same query, so the rule check happens in the
            // database.
            return _repository.GetRepository<Segmen>().Queryable().Where(s => s.CompanyId == companyId &&
                conditionals.Any(c => c.SegmenDetail.SegmenId == s.SegmenId && c.SegmenDetail.Version == s.Version)).ToList();
        }
        public Data<Conditional> GetListRoleValidationConditional(int segmenId, string columnName, string type, bool? isActive, int pageIndex, int pageSize)
        {
            var data = new Data<Conditional>();
            var segmen = _repository.GetRepository<Segmen>().Queryable().FirstOrDefault(o => o.SegmenId == segmenId);
            // The id must match a segment, because segmen is dereferenced here. The filters that
            // follow run in memory on this list.
            var items = _repository.GetRepository<Conditional>().Queryable().Include("SegmenDetail").Where(
                x => x.SegmenDetail.SegmenId == segmen.SegmenId &&
                    x.SegmenDetail.Version == segmen.Version).ToList();
            if (!string.IsNullOrEmpty(columnName))
            {
                // This is a case-insensitive substring match; for example, "amt" matches
                // "TotalAmt".
                items = items.Where(x => x.SegmenDetail.ColumnName.ToLower().Contains(columnName.ToLower())).ToList();
            }
            if (!string.IsNullOrEmpty(type))
            {
                items = items.Where(x => x.Type.ToLower() == type.ToLower()).ToList();
            }
            if (isActive.HasValue)
            {
                items = items.Where(x => x.IsActive == isActive).ToList();
            }
            // pageIndex is 1-based, so page 3 with a page size of 10 skips 20 rules.
            var skip = pageSize * (pageIndex - 1);
            var content = items.Skip(skip).Take(pageSize);
            // The total counts every filtered rule, not just the current page; for example, 25
            // rules with a page size of 10 give 3 pages.
            var totalCount = items.Count;
            var paging = new Paging
            {
                CurrentPage = pageIndex,
                TotalCount = totalCount,
                TotalPages = (int)Math.Ceiling(totalCount / (double)pageSize),
            };
            data.Paging = paging;
            data.Content = content;
            return data;
        }
        public ConditionalQuery TestConditionalQuery(ConditionalQuery entity)
        {
            return _customStoredProcedure.TestConditionalQuery(entity);
        }
        public void SetWarningConditional(string conditionalIds)
        {
            foreach (var id in conditionalIds.Split(','))
            {
                var conditionalId = int.Parse(id);
                var entity = _repository.Queryable().FirstOrDefault(o => o.ConditionalId == conditionalId);
                // A null IsWarning becomes true; otherwise the value is negated, so it goes null,
                // true, false, true.
                entity.IsWarning = entity.IsWarning == null ? true : !entity.IsWarning;
                _repository.Update(entity);
            }
        }
    }
}
