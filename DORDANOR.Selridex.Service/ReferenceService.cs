/*
 * Reads and writes Reference rows for a single company. Imports and permission checks are passed
 * to a stored-procedure object, and everything else runs through the repository. Most listing and
 * search methods first load the matching rows with ToList. Paging is then done in memory: pages
 * are numbered from 1, and TotalPages is the count divided by pageSize, rounded up. Results come
 * back in a Data wrapper that holds a Paging record and the page's Content, or inside an anonymous
 * object that also names a category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Repository.Pattern.Repositories;
using Service.Pattern;

using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Service.Abstracts;

namespace DORDANOR.Selridex.Service {
    public class ReferenceService : Service<Reference>, IReferenceService {

        /// <summary>
        /// The same repository is also given to the base Service, so queries here and inserts made
        /// through the base see the same source.
        /// </summary>
        private readonly IRepositoryAsync<Reference> _repository;
        private readonly ICustomStoredProcedure _customStoredProcedures;

        public ReferenceService(IRepositoryAsync<Reference> repository, ICustomStoredProcedure customStoredProcedures)
            : base(repository) {

            _repository = repository;
            _customStoredProcedures = customStoredProcedures;


        }

        #region IReferenceService Members

        /// <summary>
        /// Passes both arguments straight to the stored procedure, with no checks here.
        /// </summary>
        public void ImportReference(string fileUrl, int companyId) {

            _customStoredProcedures.ImportReference(fileUrl, companyId);

        }

        /// <summary>
        /// Returns each distinct period of the company once, including null if some rows have no
        /// period.
        /// </summary>
        public IEnumerable<DateTime?> GetListReferencePeriod(int companyId) {

            var datetime = _repository.Queryable().Where(w => w.CompanyId == companyId).Select(o => o.Period).Distinct().ToList();
            // Materialised first, so the descending sort runs in memory; a null period sorts last.
            return datetime.OrderByDescending(o => o);
        }

        /// <summary>
        /// Returns one page of the distinct category names in a period. For example, 23 distinct
        /// names with pageSize 10 and pageNumber 3 skip 20 and take the last 3, and TotalPages is
        /// Ceiling(2.3) = 3.
        /// </summary>
        public Data<string> GetListCategory(DateTime period, int companyId, int pageNumber, int pageSize) {

            var data = new Data<string>();


            var category = _repository.Queryable().Where(w => w.Period == period && w.CompanyId == companyId).Select(o => o.Category).ToList();

            var dataView = category.Distinct();

            // Skip and Take are lazy here, so this page is only built when Content is enumerated.
            var findDataPerpage = dataView.Skip(pageSize * (pageNumber - 1)).Take(pageSize);

            // TotalCount is the number of distinct names, not the number of rows loaded.
            int count = dataView.Count();
            var paging = new Paging {
                CurrentPage = pageNumber,
                TotalCount = count,
                TotalPages = (int)Math.Ceiling((double)count / pageSize)
            };
            data.Paging = paging;
            data.Content = findDataPerpage;

            return data;
        }






        /// <summary>
        /// Gives one row per category: the first row loaded for each category name, across every
        /// period.
        /// </summary>
        public IEnumerable<Reference> GetListAllCategory(int companyId) {

            var referenceEntity = _repository.Queryable().Where(w => w.CompanyId == companyId).ToList();
            return referenceEntity
                    .GroupBy(o => o.Category)
                    .Select(x => x.First());

        }

        /// <summary>
        /// Pages through the rows of one category in one period. The count is taken from the full
        /// list, so TotalCount reflects every matching row and not only the current page.
        /// </summary>
        public Data<Reference> GetListCategoryItem(string category, DateTime period, int companyId, int pageNumber, int pageSize) {
            var data = new Data<Reference>();
            var findCategoryItem = _repository.Queryable().Where(o => o.Period == period && o.Category == category && o.CompanyId == companyId).ToList();
            var findDataPerpage = findCategoryItem.Skip(pageSize * (pageNumber - 1)).Take(pageSize);

            int count = findCategoryItem.Count;
            var paging = new Paging {
                CurrentPage = pageNumber,
                TotalCount = count,
                TotalPages = (int)Math.Ceiling((double)count / pageSize)
            };
            data.Paging = paging;
            data.Content = findDataPerpage;

            return data;
        }

        /// <summary>
        /// The rows of the category in the given period; without a period, those of every period.
        /// </summary>
        public IEnumerable<Reference> GetListReferenceByCategory(DateTime? period, string category, int companyId) {
            // The projection after ToList copies only the listed properties into new objects, so
            // properties left out, such as CreatedDate, keep their default values in the result.
            var referenceContent = _repository.GetRepository<Reference>().Queryable().Where(w => w.Category == category && w.CompanyId == companyId && (period == null || w.Period == period)).ToList();
            return referenceContent.Select(o => new Reference {
                ReferenceId = o.ReferenceId,
                Period = o.Period,
                Category = o.Category,
                Code = o.Code,
                Description = o.Description,
                Description2 = o.Description2,
                LJKCode = o.LJKCode,
                CompanyId = o.CompanyId
            }).ToList();
        }

        /// <summary>
        /// Returns the period from the top row after sorting by period in descending order, or null
        /// if the company has no rows.
        /// </summary>
        public DateTime? GetLastPeriod(int companyId) {

            return _repository.Queryable().Where(w => w.CompanyId == companyId).OrderByDescending(o => o.Period).Select(o => o.Period).FirstOrDefault();

        }

        public void SaveReference(IEnumerable<Reference> entities, int companyId) {
            // Each entity is tagged with the company and the local time before it is inserted, so
            // any CompanyId already set on an entity is overwritten.
            entities.ToList().ForEach(o => {
                o.CompanyId = companyId;
                o.CreatedDate = DateTime.Now;
                _repository.Insert(o);
            });

        }

        public object SearchReference(DateTime? period, string category, string categoryReference, int companyId, string value, int pageNumber, int pageSize) {
            // Only the exact value "Category" searches category names. Every other value goes to
            // the code or label search.
            if (category == "Category") {
                return SearchReferenceByCategory(period, category, categoryReference, companyId, value, pageNumber, pageSize);
            } else {
                return SearchReferenceByCodeAndValue(period, category, categoryReference, companyId, value, pageNumber, pageSize);
            }
        }

        private object SearchReferenceByCategory(DateTime? period, string category, string categoryReference, int companyId, string value, int pageNumber, int pageSize) {
            var referenceContent = _repository.GetRepository<Reference>().Queryable();
            var dataContentPerpage = new Data<string>();

            // Both sides are lowercased for a case-insensitive substring match, in the given period
            // (without one, in every period); the page is pageNumber (1-based) of pageSize.
            var matchingReferences = referenceContent.Where(w => w.CompanyId == companyId && (period == null || w.Period == period) && w.Category.ToLower().Contains(value.ToLower())).ToList();
            var categories = matchingReferences.Select(o => o.Category).ToList();

            var categoryContent = categories.Distinct();

            // This is the first matching name overall, not the first name on the requested page.
            // It is null when nothing matches.
            var categoryfirst = categoryContent.FirstOrDefault();
            var findDataPerpage = categoryContent.Skip(pageSize * (pageNumber - 1)).Take(pageSize);

            int count = categoryContent.Count();
            var paging = new Paging {
                CurrentPage = pageNumber,
                TotalCount = count,
                TotalPages = (int)Math.Ceiling((double)count / pageSize)
            };
            dataContentPerpage.Paging = paging;
            dataContentPerpage.Content = findDataPerpage;
            // The anonymous shape, with category and data, is what callers receive as an object.
            return new {
                category = categoryfirst,
                data = dataContentPerpage
            };
        }

        private object SearchReferenceByCodeAndValue(DateTime? period, string category, string categoryReference, int companyId, string value, int pageNumber, int pageSize) {

            var referenceContent = _repository.GetRepository<Reference>().Queryable();
            var dataContentPerpage = new Data<Reference>();

            var datas = new List<Reference>();

            // "Code" matches a substring of Code and "Label" matches a substring of Description.
            // In both cases the row's category must equal categoryReference, ignoring case. Any
            // other mode leaves datas empty.
            if (category == "Code") {
                datas = referenceContent.Where(w => w.CompanyId == companyId && (period == null || w.Period == period)
               && w.Category.ToLower() == categoryReference.ToLower()
               && w.Code.ToLower().Contains(value.ToLower())).ToList();
            }
            else if (category == "Label") {

                datas = referenceContent.Where(w => w.CompanyId == companyId && (period == null || w.Period == period)
              && w.Category.ToLower() == categoryReference.ToLower()
              && w.Description.ToLower().Contains(value.ToLower())).ToList();

            }


            // categoryReference is the default so that a name is still returned when nothing
            // matches. In that case the returned data has neither Paging nor Content set.
            var categoryfirst = categoryReference;
            if (datas.Any()) {

                // All matched rows share categoryReference up to letter case, so this picks up the
                // category spelled as it is stored, taken from the first row.
                var refunion = datas.GroupBy(o => o.Category).Select(x => x.First());

                categoryfirst = refunion.FirstOrDefault().Category;

                var findDataPerpage = datas.Skip(pageSize * (pageNumber - 1)).Take(pageSize);
                // TotalCount counts every matched row, and the page itself is taken from the rows
                // in the order the query returned them.
                int counts = datas.Count();
                var pagings = new Paging {
                    CurrentPage = pageNumber,
                    TotalCount = counts,
                    TotalPages = (int)Math.Ceiling((double)counts / pageSize)
                };
                dataContentPerpage.Paging = pagings;
                dataContentPerpage.Content = findDataPerpage;

            }
            return new {
                category = categoryfirst,
                data = dataContentPerpage
            };


        }

        /// <summary>
        /// Passes the user, navigation and access name to the stored procedure and returns its
        /// answer as is.
        /// </summary>
        public bool IsPermitted(int userId, string navigationId, string accessName) {

            return _customStoredProcedures.IsPermitted(userId, navigationId, accessName);
        }



        #endregion
    }
}
