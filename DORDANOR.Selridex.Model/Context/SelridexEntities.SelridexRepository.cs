using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Model.StoredProcedures.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DORDANOR.Selridex.Model.Context
{
    /// <summary>
    /// The repository of a segment, T_Repository, and its copy of the previous period,
    /// T_RepositoryPrevious (layout at the top of SelridexEntities.Segmen.cs).
    /// </summary>
    public partial class SelridexEntities : ISelridexRepository
    {
        /// <summary>
        /// One condition of the search that SelridexRepositoryService.SearchData writes,
        /// [column] OP 'value', with its connector to the next one (none after the last).
        /// </summary>
        private static readonly Regex RepositorySearchTerm = new Regex(
            @"\G\s*\[((?:[^\]]|\]\])*)\]\s*(NOT\s+LIKE|LIKE|<>|!=|!<|!>|<=|>=|=|<|>)\s*'((?:[^']|'')*)'\s*(?:(AND\s+NOT|OR\s+NOT|AND|OR)(?=\s)|$)",
            RegexOptions.IgnoreCase);

        /// <summary>
        /// One page of the segment's repository rows in Id order: Id, then the columns of the
        /// current version. parameterSearch is the search that SearchData writes (empty: all rows);
        /// its columns must be the segment's and its operators those SearchData allows, and its
        /// values become parameters.
        /// </summary>
        public Data<DynamicDto> GetListDataRepository(int segmenId, string parameterSearch, int pageNumber, int pageSize)
        {
            var result = new Data<DynamicDto> { Paging = new Paging { CurrentPage = pageNumber }, Content = EmptyRepositoryRows() };
            var segmen = Segmen.FirstOrDefault(o => o.SegmenId == segmenId);
            if (segmen == null || segmen.Version == 0)
                return result;
            var columns = this.PeriodColumns(segmenId, 0).Select(o => o.ColumnName).ToList();
            var values = new List<object>();
            var from = " FROM " + ReportTable.Name(segmen, ReportTable.Repository) + RepositorySearch(columns, parameterSearch, values);
            using (var command = this.Command("SELECT COUNT(*)" + from, values.ToArray()))
                result.Paging.TotalCount = Convert.ToInt32(command.ExecuteScalar());
            result.Paging.TotalPages = (int)Math.Ceiling((double)result.Paging.TotalCount / pageSize);
            values.Add(pageSize);
            values.Add(pageSize * (pageNumber - 1));
            using (var command = this.Command("SELECT `Id`" + string.Concat(columns.Select(o => ", " + ReportTable.Quote(o))) + from
                + " ORDER BY `Id` LIMIT @p" + (values.Count - 2) + " OFFSET @p" + (values.Count - 1), values.ToArray()))
                result.Content = DynamicObject.Build(command);
            return result;
        }

        /// <summary>
        /// The repository row dataId (none when there is no such row): Id, then the columns of the
        /// current version.
        /// </summary>
        public DynamicDto GetDataRepositoryItem(int segmenId, int dataId)
        {
            var segmen = Segmen.FirstOrDefault(o => o.SegmenId == segmenId);
            if (segmen == null || segmen.Version == 0)
                return EmptyRepositoryRows();
            var columns = this.PeriodColumns(segmenId, 0).Select(o => ", " + ReportTable.Quote(o.ColumnName));
            using (var command = this.Command("SELECT `Id`" + string.Concat(columns) + " FROM " + ReportTable.Name(segmen, ReportTable.Repository) + " WHERE `Id` = @p0", dataId))
                return DynamicObject.Build(command);
        }

        /// <summary>
        /// Adds a repository row (dataId 0), sets the named columns of row dataId (names split on
        /// ",", values on "[|]", "[NULL]" meaning NULL; Id is the key, not a value), or deletes row
        /// dataId when both strings are null. Each column whose value changes gets a
        /// TransactionLogRepository row: INSERT, UPDATE or DELETE, PK = the row's Id, [column].
        /// </summary>
        public void CorrectionDataRepository(int segmenId, long dataId, string columnNames, string columnValues, int processBy)
        {
            var segmen = Segmen.Single(o => o.SegmenId == segmenId);
            var table = ReportTable.Name(segmen, ReportTable.Repository);
            var details = this.PeriodColumns(segmenId, 0).Select(o => o.ColumnName).ToList();
            var type = columnNames == null && columnValues == null ? "DELETE" : dataId == 0 ? "INSERT" : "UPDATE";
            var changes = new Dictionary<string, string>();
            if (type == "DELETE")
                details.ForEach(o => changes[o] = null);
            else
            {
                var names = columnNames.Split(',');
                var values = columnValues.Split(new[] { "[|]" }, StringSplitOptions.None);
                if (names.Length != values.Length)
                    throw new ArgumentException("Every column needs one value.", "columnValues");
                for (var i = 0; i < names.Length; i++)
                {
                    if (names[i] == "Id")
                        continue;
                    var column = details.FirstOrDefault(o => string.Equals(o, names[i], StringComparison.OrdinalIgnoreCase));
                    if (column == null)
                        throw new ArgumentException("Unknown column " + names[i] + ".", "columnNames");
                    changes[column] = values[i] == "[NULL]" ? null : values[i];
                }
            }
            var old = changes.Keys.ToDictionary(o => o, o => (string)null);
            if (type != "INSERT")
                using (var command = this.Command("SELECT `Id`" + string.Concat(changes.Keys.Select(o => ", " + ReportTable.Quote(o))) + " FROM " + table + " WHERE `Id` = @p0", dataId))
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                        return;
                    for (var i = 1; i < reader.FieldCount; i++)
                        old[changes.Keys.ElementAt(i - 1)] = reader.IsDBNull(i) ? null : reader.GetString(i);
                }
            using (var transaction = Database.BeginTransaction())
            {
                var parameters = changes.Values.Cast<object>().ToList();
                if (type == "INSERT")
                {
                    this.Execute("INSERT INTO " + table + " (" + string.Join(", ", changes.Keys.Select(ReportTable.Quote)) + ") VALUES ("
                        + string.Join(", ", parameters.Select((o, i) => "@p" + i)) + ")", parameters.ToArray());
                    using (var command = this.Command("SELECT LAST_INSERT_ID()"))
                        dataId = Convert.ToInt64(command.ExecuteScalar());
                }
                else if (type == "UPDATE" && changes.Any())
                    this.Execute("UPDATE " + table + " SET " + string.Join(", ", changes.Keys.Select((o, i) => ReportTable.Quote(o) + " = @p" + i))
                        + " WHERE `Id` = @p" + parameters.Count, parameters.Concat(new object[] { dataId }).ToArray());
                else if (type == "DELETE")
                    this.Execute("DELETE FROM " + table + " WHERE `Id` = @p0", dataId);
                foreach (var change in changes.Where(o => o.Value != old[o.Key]))
                    this.Execute("INSERT INTO `dbo`.`TransactionLogRepository` (`SegmenId`, `ProcessType`, `TableName`, `PK`, `ColumName`, `OldValue`, `NewValue`, `CreatedDate`, `CreatedBy`) "
                        + "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, NOW(3), @p7)",
                        segmenId, type, segmen.TableName + ReportTable.Repository, dataId.ToString(), "[" + change.Key + "]", old[change.Key], change.Value, processBy);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Brings the segment's repository back to its copy of the previous period (rows and Ids),
        /// then sets the RoolbackRepository status that NotifyBackupRollBackRepository set to
        /// "Running" to "Success" ("Failed", the error in TransactionLog, when the copy fails) and
        /// lowers JobFileExcelErrorCount, the counter that it raised.
        /// </summary>
        public void RollBackRepositoryToPreviousPeriod(int segmenId, int processBy)
        {
            var status = "Success";
            string sql = null;
            try
            {
                var segmen = Segmen.Single(o => o.SegmenId == segmenId);
                var columns = RepositoryDataColumns(segmen);
                using (var transaction = Database.BeginTransaction())
                {
                    this.Execute(sql = "DELETE FROM " + ReportTable.Name(segmen, ReportTable.Repository));
                    this.Execute(sql = "INSERT INTO " + ReportTable.Name(segmen, ReportTable.Repository) + " (`Id`" + columns + ") SELECT `Id`" + columns
                        + " FROM " + ReportTable.Name(segmen, ReportTable.RepositoryPrevious));
                    transaction.Commit();
                }
            }
            catch (Exception e)
            {
                status = "Failed";
                LogError("Selridex Repository", "Roll Back Repository To Previous Period", segmenId, null, e, sql, processBy);
            }
            this.Execute("UPDATE `dbo`.`SegmenFeedingHistory` SET `RoolbackRepository` = @p0 WHERE `SegmenId` = @p1 AND `RoolbackRepository` = 'Running'", status, segmenId);
            this.Execute("UPDATE `APP`.`JobNotification` SET `JobFileExcelErrorCount` = GREATEST(`JobFileExcelErrorCount` - 1, 0) ORDER BY `JobId` LIMIT 1");
        }

        /// <summary>
        /// Where the repository's period changes: feeding calls this when the segment had no
        /// SegmenFeedingHistory row of the period it feeds or a later one before it added the
        /// period's row. The published segment's repository as it stands becomes its copy of the
        /// previous period (Period: the latest period fed before this one, 0 for none).
        /// </summary>
        internal void CopyRepositoryOfPreviousPeriod(int segmenId, int period)
        {
            var segmen = Segmen.Single(o => o.SegmenId == segmenId);
            if (segmen.Version == 0)
                return;
            var previous = SegmenFeedingHistory.Where(o => o.SegmenId == segmenId && o.Period < period).Max(o => o.Period) ?? 0;
            var columns = RepositoryDataColumns(segmen);
            this.Execute("DELETE FROM " + ReportTable.Name(segmen, ReportTable.RepositoryPrevious));
            this.Execute("INSERT INTO " + ReportTable.Name(segmen, ReportTable.RepositoryPrevious) + " (`Id`, `Period`" + columns + ") SELECT `Id`, @p0" + columns
                + " FROM " + ReportTable.Name(segmen, ReportTable.Repository), previous);
        }

        /// <summary>
        /// The data columns that publishing gave the repository tables (those of every published
        /// version), each quoted after a comma.
        /// </summary>
        private string RepositoryDataColumns(Entities.Segmen segmen)
        {
            var columns = SegmenDetail.Where(o => o.SegmenId == segmen.SegmenId && o.Version > 0 && o.Version <= segmen.Version).Select(o => o.ColumnName).Distinct().ToList();
            return string.Concat(columns.Select(o => ", " + ReportTable.Quote(o)));
        }

        private static DynamicDto EmptyRepositoryRows()
        {
            return new DynamicDto { Column = new List<dynamic>(), Data = new List<dynamic>() };
        }

        /// <summary>
        /// The WHERE clause of a search that SearchData wrote, its values added to values as
        /// parameters (empty for no search); anything else in it is refused. !&lt; and !&gt; become
        /// &gt;= and &lt;=.
        /// </summary>
        private static string RepositorySearch(List<string> columns, string search, List<object> values)
        {
            if (string.IsNullOrWhiteSpace(search))
                return string.Empty;
            var sql = new StringBuilder(" WHERE");
            Match match = null;
            do
            {
                match = RepositorySearchTerm.Match(search, match == null ? 0 : match.Index + match.Length);
                if (!match.Success)
                    throw new ArgumentException("The search is not one that SearchData writes.", "parameterSearch");
                var name = match.Groups[1].Value.Replace("]]", "]");
                var column = new[] { "Id" }.Concat(columns).FirstOrDefault(o => string.Equals(o, name, StringComparison.OrdinalIgnoreCase));
                if (column == null)
                    throw new ArgumentException("Unknown column " + name + ".", "parameterSearch");
                var sqlOperator = Regex.Replace(match.Groups[2].Value.ToUpper(), @"\s+", " ");
                sql.Append(" " + ReportTable.Quote(column) + " " + (sqlOperator == "!<" ? ">=" : sqlOperator == "!>" ? "<=" : sqlOperator) + " @p" + values.Count);
                values.Add(match.Groups[3].Value.Replace("''", "'"));
                if (match.Groups[4].Success)
                    sql.Append(" " + Regex.Replace(match.Groups[4].Value.ToUpper(), @"\s+", " "));
            } while (match.Groups[4].Success);
            return sql.ToString();
        }
    }
}
