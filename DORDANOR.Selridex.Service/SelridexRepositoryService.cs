/*
 * Builds search filters, page and form data, and corrections for dynamic repository rows, and
 * drives the roll-back of those rows to an earlier period. Reading and writing of row data goes
 * through the stored-procedure wrapper. Segment, detail and reference lookups go through the
 * injected transaction-log repository's GetRepository calls. SearchData produces a filter string
 * that callers hand back as parameterSearch to GetListDataRepository. The add-form and list
 * methods attach each column's reference codes, while SubmitRepository and DeleteRepository both
 * end in CorrectionDataRepository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Repository;
using DORDANOR.Selridex.Service.Utilities;
using Repository.Pattern.Repositories;
using Service.Pattern;

namespace DORDANOR.Selridex.Service
{
    public class SelridexRepositoryService : Service<TransactionLogRepository>, ISelridexRepositoryService
    {
        /// <summary>
        /// Besides its own entity set, this repository is the entry point for Reference, Segmen,
        /// SegmenDetail and SegmenFeedingHistory queries through GetRepository.
        /// </summary>
        private readonly IRepositoryAsync<TransactionLogRepository> _repository;
        private readonly IRepositoryAsync<JobNotification> _repositoryJobNotification;
        private readonly IRepositoryAsync<SegmenFeedingHistory> _repositorySegmenFeedingHistory;
        private readonly ICustomStoredProcedure _customStoredProcedures;
    
        public SelridexRepositoryService(IRepositoryAsync<TransactionLogRepository> repository,
            IRepositoryAsync<JobNotification> repositoryJobNotification,
            ICustomStoredProcedure customStoredProcedures,
            IRepositoryAsync<SegmenFeedingHistory> repositorySegmenFeedingHistory)
            : base(repository)
        {
            _repository = repository;
            _repositoryJobNotification = repositoryJobNotification;
            _customStoredProcedures = customStoredProcedures;
            _repositorySegmenFeedingHistory = repositorySegmenFeedingHistory;
        }
        /// <summary>
        /// Concatenates one fragment per search item with no separator, so the joining words come
        /// only from each item's AndOr. For example, column Name, operator like, value O'Brien and
        /// AndOr and give "[Name] like '%O''Brien%' and ". An empty search list returns an empty
        /// string.
        /// </summary>
        public string SearchData(SelridexRepository entity)
        {
            var searches = new List<string>();
            if (entity.SelridexRepositorySearch.Any())
            {
                foreach (var item in entity.SelridexRepositorySearch)
                {
                    var columnName = EscapeSqlIdentifier(item.ColumnName);
                    var columnValue = EscapeSqlValue(item.ColumnValue);
                    // The token keeps the caller's casing after trimming, which is why the LIKE
                    // check below upper-cases it. Only plain LIKE gets % wildcards; NOT LIKE
                    // compares the value as written.
                    var sqlOperator = RequireAllowedToken(item.Operator, SqlComparisonOperators, "Operator");
                    // An item with a connector ends in a space and that word, so the next fragment
                    // follows directly; the last item normally has no AndOr.
                    if (!string.IsNullOrEmpty(item.AndOr))
                    {
                        var andOr = RequireAllowedToken(item.AndOr, SqlLogicalOperators, "AndOr");
                        if(sqlOperator.ToUpper() == "LIKE")
                            searches.Add(string.Format("[{0}] {1} '%{2}%' {3} ", columnName, sqlOperator, columnValue, andOr));                            
                        else
                            searches.Add(string.Format("[{0}] {1} '{2}' {3} ", columnName, sqlOperator, columnValue, andOr));                            
                    }
                    else
                    {
                        if (sqlOperator.ToUpper() == "LIKE")
                            searches.Add(string.Format("[{0}] {1} '%{2}%'", columnName, sqlOperator, columnValue));
                        else
                            searches.Add(string.Format("[{0}] {1} '{2}'", columnName, sqlOperator, columnValue));

                    }
                }
            }
            return string.Join("", searches);
        }
        private static readonly string[] SqlComparisonOperators = { "=", "<>", "!=", "<", ">", "<=", ">=", "!<", "!>", "LIKE", "NOT LIKE" };
        private static readonly string[] SqlLogicalOperators = { "AND", "OR", "AND NOT", "OR NOT" };
        /// <summary>
        /// Trims the value and matches it case-insensitively against the list. Null or any unlisted
        /// token throws ArgumentException naming the field, so a bad search stops before any SQL
        /// text is built.
        /// </summary>
        private static string RequireAllowedToken(string value, string[] allowed, string name)
        {
            var token = value == null ? null : value.Trim();
            if (token == null || !allowed.Contains(token, StringComparer.OrdinalIgnoreCase))
                throw new ArgumentException(string.Format("Unsupported value for {0}.", name), name);
            return token;
        }
        /// <summary>
        /// Doubling single quotes keeps the value inside the quoted literal it is formatted into.
        /// Null stays null, which string.Format renders as empty text.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// Doubling the closing bracket keeps the name inside the [ ] delimiters that SearchData
        /// wraps around it.
        /// </summary>
        private static string EscapeSqlIdentifier(string value)
        {
            return value == null ? null : value.Replace("]", "]]");
        }
        /// <summary>
        /// Takes one page of rows from the stored procedure, then replaces its column list with the
        /// segment's column metadata. Each column carries the Reference rows whose Category equals
        /// the column's ReferenceCategory. This runs one reference query per column.
        /// </summary>
        public Data<DynamicDto> GetListDataRepository(int segmenId, string parameterSearch, int pageNumber, int pageSize)
        {
            var list = _customStoredProcedures.GetListDataRepository(segmenId, parameterSearch, pageNumber, pageSize);
            var columns = _customStoredProcedures.GetListSegmenColumn(segmenId, 0, 0).ToList();
            columns.ForEach(o =>
                    {
                        var references = _repository.GetRepository<Reference>().Queryable().Where(r => r.Category.Equals(o.ReferenceCategory)).Select(rc => new ColumnReference
                            {
                                Code = rc.Code,
                                Description = rc.Description
                            }).ToList();
                        o.Category = new Category(){Name = o.ReferenceCategory, References = references};

                    });
            list.Content.Column = columns;
            return list;
        }
        /// <summary>
        /// Produces the same column metadata as GetListDataRepository but with an empty data list,
        /// giving a blank form for a new row.
        /// </summary>
        public Data<DynamicDto> AddNewRepository(int segmenId)
        {
            var list = new Data<DynamicDto>();
            var columns = _customStoredProcedures.GetListSegmenColumn(segmenId, 0, 0).ToList();
            list.Content = new DynamicDto();
            list.Content.Data = new List<dynamic>();
            // This empty column list is replaced by the loaded columns below.
            list.Content.Column = new List<dynamic>();
            columns.ForEach(o =>
            {
                var references = _repository.GetRepository<Reference>().Queryable().Where(r => r.Category.Equals(o.ReferenceCategory)).Select(rc => new ColumnReference
                {
                    Code = rc.Code,
                    Description = rc.Description
                }).ToList();
                o.Category = new Category() { Name = o.ReferenceCategory, References = references };

            });
            list.Content.Column = columns;
            return list;
        }
        public DynamicDto GetDataRepositoryItem(int segmenId, int dataId)
        {
          return  _customStoredProcedures.GetDataRepositoryItem(segmenId, dataId);
        }

        /// <summary>
        /// Flattens a correction into two parallel strings for the stored procedure. Columns are
        /// comma-separated and values are separated by [|], in the same item order. For example,
        /// items A and B with resolved values x and y give "A,B" and "x[|]y".
        /// </summary>
        public void SubmitRepository(SelridexRepositoryCorrection entity, int processBy)
        {
            var columns = new List<string>();
            var values = new List<string>();
            var segmen = _repository.GetRepository<Segmen>().Queryable().FirstOrDefault(o => o.SegmenId == entity.SegmenId);
            // Default details are those of the segment's current Version with IsDefault set. The
            // query is deferred and is re-run by the Any check for each correction item.
            var defaultSegmenDetails =
                _repository.GetRepository<SegmenDetail>()
                    .Queryable()
                    .Where(o => o.SegmenId == entity.SegmenId && o.Version == segmen.Version && o.IsDefault.Value);
                foreach (var item in entity.SelridexRepositoryCorrectionDetail)
                {
                    if (item.ColumnName == "Operasi Data")
                    {
                        Console.WriteLine("Operasi Data");
                    }
                    columns.Add(item.ColumnName);
                    // The flag passed to StringUtility.CompareValue is false for columns that are
                    // default details and true for all other columns.
                    if (defaultSegmenDetails.Any(o => o.ColumnName == item.ColumnName))
                    {
                        var value = StringUtility.CompareValue(item.CurrentValue, item.NewValue, false);
                        values.Add(value);
                    }
                    else
                    {
                        var value = StringUtility.CompareValue(item.CurrentValue, item.NewValue, true);
                        values.Add(value);
                    }

                }
                var columnNames = string.Join(",", columns);
                var columnValues = string.Join("[|]", values);
                CorrectionDataRepository(entity.SegmenId, entity.DataId, columnNames, columnValues, processBy);
        }
        public void CorrectionDataRepository(int segmenId, long dataId, string columnNames, string columnValues, int processBy)
        {
            _customStoredProcedures.CorrectionDataRepository(segmenId, dataId, columnNames, columnValues, processBy);
        }

        /// <summary>
        /// Sends null column names and values through the same correction procedure used for edits.
        /// </summary>
        public void DeleteRepository(SelridexRepositoryCorrection entity, int processBy)
        {
            CorrectionDataRepository(entity.SegmenId, entity.DataId, null, null, processBy);
        }
        /// <summary>
        /// Needs at least one SegmenFeedingHistory row with a period, because the Value of the
        /// maximum period is read directly. The rows marked Running are those of that latest
        /// period.
        /// </summary>
        public void NotifyBackupRollBackRepository()
        {
            var period = _repository.GetRepository<SegmenFeedingHistory>().Queryable().Max(o => o.Period).Value;
            var segmens = _repository.GetRepository<Segmen>().Queryable().Where(o => o.IsActive.Value && o.IsPublished);
            // Only the first JobNotification row is read; it is the shared row that the loop
            // updates.
            var notification = _repositoryJobNotification.Queryable().FirstOrDefault();
            foreach (var segmen in segmens)
            {
                var segmenFeedingHistory = _repositorySegmenFeedingHistory.Queryable().FirstOrDefault(o => o.SegmenId == segmen.SegmenId && o.Period == period);
                // One shared notification row is counted up once per segment that the roll-back
                // runs for, and saved once after the loop; a segment without a history row of the
                // period has no status to mark.
                notification.JobFileExcelErrorCount += 1;
                if (segmenFeedingHistory == null) continue;
                segmenFeedingHistory.RoolbackRepository = "Running";
                _repositorySegmenFeedingHistory.Update(segmenFeedingHistory);
            }
            _repositoryJobNotification.Update(notification);
        }

        /// <summary>
        /// Runs the stored-procedure roll-back once for every active, published segment, in the
        /// order the query returns them.
        /// </summary>
        public void RollBackRepositoryToPreviousPeriod(int segmenId, int processBy)
        {
            var segmens = _repository.GetRepository<Segmen>().Queryable().Where(o => o.IsActive.Value && o.IsPublished).ToList();
            segmens.ForEach(o => _customStoredProcedures.RollBackRepositoryToPreviousPeriod(o.SegmenId, processBy));
        }
        private string CompareValue(string currentValue, string newValue)
        {
            return string.IsNullOrEmpty(currentValue)
                ? string.IsNullOrEmpty(newValue) ? "[NULL]" : newValue
                : (string.IsNullOrEmpty(newValue)
                    ? currentValue
                    : (currentValue.ToLower() == newValue.ToLower() ? currentValue : newValue));
        }
    }
    
}
