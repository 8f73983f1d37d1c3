using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Model.StoredProcedures.Util;
using System.Collections.Generic;
using System;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace DORDANOR.Selridex.Model.Context
{
    /// <summary>
    /// Validation runs and their results, on the storage laid out at the top of
    /// SelridexEntities.Segmen.cs (its "Validation rules" and T_Validation parts).
    /// </summary>
    public partial class SelridexEntities : IValidation
    {
        /// <summary>
        /// The runs (SegmenValidationResult) of the segments of the comma list (empty: every
        /// segment) of the company in the period, newest first, ProcessByName the user's DisplayName.
        /// </summary>
        public IEnumerable<ValidationInformationProcess> GetListValidationInformationProcess(string segmenId, int period, int companyId)
        {
            var ids = (segmenId ?? "").Split(',').Where(o => o.Trim() != "").Select(int.Parse).ToList();
            var runs = SegmenValidationResult.Where(o => o.Period == period && o.Segmen.CompanyId == companyId);
            if (ids.Any())
                runs = runs.Where(o => ids.Contains(o.SegmenId.Value));
            return runs.OrderByDescending(o => o.SegmenValidationResultId).Select(o => new ValidationInformationProcess
            {
                SegmenValidationResultId = o.SegmenValidationResultId, SegmenId = o.SegmenId, Period = o.Period, Type = o.Type, Result = o.Result,
                Start = o.Start, End = o.End, ProcessBy = o.ProcessBy, ProcessByName = o.User.DisplayName
            }).ToList();
        }

        public void ValidationProcess(string segmenIds, int period, int processBy)
        {
            RunValidation(segmenIds, period, processBy, false);
        }

        public bool TechnicalValidationExcel(int segmenId, string fileName, int period)
        {
            throw new NotImplementedException("TechnicalValidationExcel");
        }

        /// <summary>
        /// A page of the run's findings (all, or those of columnName), in the order found.
        /// </summary>
        public Data<SegmenValidationResultDetail> GetListValidationFailedMessage(int segmenValidationResultId, int pageNumber, int pageSize, string columnName)
        {
            var details = SegmenValidationResultDetail.AsNoTracking().Where(o => o.SegmenValidationResultId == segmenValidationResultId);
            if (!string.IsNullOrEmpty(columnName))
                details = details.Where(o => o.ColumnName == columnName);
            var count = details.Count();
            return new Data<SegmenValidationResultDetail>
            {
                Paging = Page(pageNumber, pageSize, count),
                Content = details.OrderBy(o => o.SegmenValidationResultDetailId).Skip(pageSize * (pageNumber - 1)).Take(pageSize).ToList()
                    .Select(o => new SegmenValidationResultDetail
                    {
                        SegmenValidationResultDetailId = o.SegmenValidationResultDetailId, SegmenValidationResultId = o.SegmenValidationResultId,
                        ColumnName = o.ColumnName, DataId = o.DataId, IsWarning = o.IsWarning, Message = o.Message, FileName = o.FileName
                    }).ToList()
            };
        }

        public void ValidationPartialProcess(string segmenIds, int period, int processBy)
        {
            RunValidation(segmenIds, period, processBy, true);
        }

        /// <summary>
        /// The failures (not warnings) of the segment's latest full run (else latest run), counted by
        /// column.
        /// </summary>
        public IEnumerable<ColumnLogValidation> GetListColumnErrorValidation(int segmenId)
        {
            var latest = SegmenValidationResult.Where(o => o.SegmenId == segmenId).OrderByDescending(o => o.Type == "Full").ThenByDescending(o => o.SegmenValidationResultId).FirstOrDefault();
            if (latest == null)
                return new List<ColumnLogValidation>();
            var columns = this.PeriodColumns(segmenId, latest.Period ?? 0);
            return SegmenValidationResultDetail.Where(o => o.SegmenValidationResultId == latest.SegmenValidationResultId && o.IsWarning != true)
                .Select(o => o.ColumnName).ToList().GroupBy(o => o).Select(g => new ColumnLogValidation
                {
                    SegmenDetailId = columns.Where(c => c.ColumnName == g.Key).Select(c => c.SegmenDetailId).FirstOrDefault(), ColumnName = g.Key, ErrorCount = g.Count()
                }).OrderBy(o => o.ColumnName).ToList();
        }

        /// <summary>
        /// For the technical checks and the conditional rules, the period's rows (TotalRow) and of
        /// the validated ones those that passed, failed and (rules only) gave warnings.
        /// </summary>
        public DynamicDto GetListCalculationValidationResult(int segmenId, int period)
        {
            var segmen = Segmen.Single(o => o.SegmenId == segmenId);
            if (!this.HasTable(segmen, ReportTable.Validation))
                return new DynamicDto { Column = new List<string>(), Data = new List<object>() };
            var from = " FROM " + ReportTable.Name(segmen) + " t LEFT JOIN " + ReportTable.Name(segmen, ReportTable.Validation) + " v ON v.`Id` = t.`Id` WHERE t.`Period` = @p0";
            using (var command = this.Command("SELECT 'Technical' AS `Type`, COUNT(*) AS `TotalRow`, COUNT(NULLIF(v.`FailedTechnical` = 0, 0)) AS `Passed`, "
                + "COUNT(NULLIF(v.`FailedTechnical` > 0, 0)) AS `Failed`, 0 AS `Warning`" + from
                + " UNION ALL SELECT 'Conditional', COUNT(*), COUNT(NULLIF(v.`FailedConditional` = 0, 0)), COUNT(NULLIF(v.`FailedConditional` > 0, 0)), COUNT(NULLIF(v.`Warning` > 0, 0))" + from, period))
                return DynamicObject.Build(command);
        }

        /// <summary>
        /// A page of the debtor CIFs (partial-key values) of the segment's period whose rows failed,
        /// by CIF, with their failures and warnings. action: 1 technical failures, 2 conditional
        /// ones, 3 failed CIFs that are partial data of the segment, any other all failed CIFs.
        /// </summary>
        public Data<DynamicDto> GetCIFErrorValidation(int segmenId, int period, int processBy, int pageIndex, int pageSize, int action)
        {
            var segmen = Segmen.Single(o => o.SegmenId == segmenId);
            if (!this.HasTable(segmen, ReportTable.Validation))
                return new Data<DynamicDto> { Paging = Page(pageIndex, pageSize, 0), Content = new DynamicDto { Column = new List<string>(), Data = new List<object>() } };
            var having = action == 1 ? "SUM(v.`FailedTechnical`) > 0" : action == 2 ? "SUM(v.`FailedConditional`) > 0" : "SUM(v.`FailedTechnical` + v.`FailedConditional`) > 0";
            if (action == 3)
                having += " AND v.`CIF` IN " + PartialCifs(1);
            var sql = "SELECT v.`CIF`, CAST(SUM(v.`FailedTechnical`) AS SIGNED) AS `FailedTechnical`, CAST(SUM(v.`FailedConditional`) AS SIGNED) AS `FailedConditional`, CAST(SUM(v.`Warning`) AS SIGNED) AS `Warning`, COUNT(*) AS `Rows` FROM "
                + ValidatedRows(segmen) + " WHERE v.`Period` = @p0 AND v.`CIF` IS NOT NULL GROUP BY v.`CIF` HAVING " + having;
            var count = Convert.ToInt32(Scalar("SELECT COUNT(*) FROM (" + sql + ") c", period, segmenId));
            using (var command = this.Command(sql + " ORDER BY v.`CIF` LIMIT @p2 OFFSET @p3", period, segmenId, pageSize, pageSize * (pageIndex - 1)))
                return new Data<DynamicDto> { Paging = Page(pageIndex, pageSize, count), Content = DynamicObject.Build(command) };
        }

        /// <summary>
        /// A row a segment (segmenId 0: every segment fed for the period): its Code, the counts of
        /// its debtor CIFs that passed, failed technical checks, conditional rules, failed while
        /// partial data of the segment, failed at all, and Pending, its rows of type 'P'.
        /// </summary>
        public Data<DynamicDto> GetCalculationCIFDebitur(int segmenId, int period)
        {
            var ids = segmenId != 0 ? new List<int?> { segmenId } : SegmenFeedingHistory.Where(o => o.Period == period).Select(o => o.SegmenId).ToList();
            var segmens = Segmen.AsNoTracking().Where(o => o.TableName != null).OrderBy(o => o.SegmenId).ToList().Where(o => ids.Contains(o.SegmenId) && this.HasTable(o, ReportTable.Validation)).ToList();
            var rows = new List<object>();
            var column = new List<string>();
            foreach (var segmen in segmens)
            {
                using (var command = this.Command("SELECT @p1 AS `Code`, COUNT(NULLIF(c.`Failed` = 0, 0)) AS `TotalCIFPassed`, COUNT(NULLIF(c.`Technical` > 0, 0)) AS `TotalCIFErrorTechnical`, "
                    + "COUNT(NULLIF(c.`Conditional` > 0, 0)) AS `TotalCIFErrorConditional`, COUNT(NULLIF(c.`Failed` > 0 AND c.`InPartial`, 0)) AS `TotalCIFErrorInPartial`, "
                    + "COUNT(NULLIF(c.`Failed` > 0, 0)) AS `TotalAllCIFError`, (SELECT COUNT(*) FROM " + ValidatedRows(segmen)
                    + " WHERE t.`Period` = @p0 AND v.`Type` = 'P') AS `Pending` FROM (SELECT v.`CIF`, SUM(v.`FailedTechnical`) AS `Technical`, "
                    + "SUM(v.`FailedConditional`) AS `Conditional`, SUM(v.`FailedTechnical` + v.`FailedConditional`) AS `Failed`, MAX(v.`CIF` IN " + PartialCifs(2) + ") AS `InPartial` FROM "
                    + ValidatedRows(segmen) + " WHERE v.`Period` = @p0 AND v.`CIF` IS NOT NULL GROUP BY v.`CIF`) c", period, segmen.Code, segmen.SegmenId))
                {
                    var result = DynamicObject.Build(command);
                    column = (List<string>)result.Column;
                    rows.AddRange(result.Data);
                }
            }
            return new Data<DynamicDto> { Paging = Page(1, Math.Max(rows.Count, 1), rows.Count), Content = new DynamicDto { Column = column, Data = rows } };
        }

        /// <summary>
        /// The counts of the period's rows: all, of type 'N' and 'P' (the tabs of
        /// GetListDataInformation), validated, failed and with warnings.
        /// </summary>
        public Data<DynamicDto> GetRowInformationCount(int segmenId, int period)
        {
            var segmen = Segmen.Single(o => o.SegmenId == segmenId);
            if (!this.HasTable(segmen, ReportTable.Validation))
                return new Data<DynamicDto> { Paging = Page(1, 1, 0), Content = new DynamicDto { Column = new List<string>(), Data = new List<object>() } };
            using (var command = this.Command("SELECT COUNT(*) AS `Total`, COUNT(NULLIF(COALESCE(v.`Type`, 'N') = 'N', 0)) AS `Normal`, COUNT(NULLIF(v.`Type` = 'P', 0)) AS `Pending`, "
                + "COUNT(v.`Id`) AS `Validated`, COUNT(NULLIF(v.`FailedTechnical` + v.`FailedConditional` > 0, 0)) AS `Failed`, COUNT(NULLIF(v.`Warning` > 0, 0)) AS `Warning` FROM "
                + ReportTable.Name(segmen) + " t LEFT JOIN " + ReportTable.Name(segmen, ReportTable.Validation) + " v ON v.`Id` = t.`Id` WHERE t.`Period` = @p0", period))
                return new Data<DynamicDto> { Paging = Page(1, 1, 1), Content = DynamicObject.Build(command) };
        }

        /// <summary>
        /// The engine of ValidationProcess and ValidationPartialProcess, for each segment of the
        /// comma list: validates the period's rows (partial: its partial rows), sets the final
        /// ValidationStatus or ValidationPartialStatus ("Success", or "Failed" with the error in
        /// TransactionLog), lowers the company's JobValidationCount that the caller raised and
        /// writes a ValidationLog row.
        /// </summary>
        private void RunValidation(string segmenIds, int period, int processBy, bool isPartial)
        {
            foreach (var segmenId in segmenIds.Split(',').Select(int.Parse))
            {
                var segmen = Segmen.AsNoTracking().Single(o => o.SegmenId == segmenId);
                var start = DateTime.Now;
                var query = new string[1];
                string message, error = null;
                try
                {
                    message = ValidateRows(segmen, period, processBy, isPartial, start, query);
                }
                catch (Exception e)
                {
                    error = LogError("Validation", isPartial ? "ValidationPartialProcess" : "ValidationProcess", segmenId, period, e, query[0], processBy);
                    message = "Validation failed";
                }
                Finish(segmen, period, Stages[isPartial ? "ValidationPartial" : "Validation"], error, processBy);
                this.Execute("INSERT INTO `dbo`.`ValidationLog` (`Date`, `Thread`, `Level`, `Logger`, `SegmenId`, `SegmenCode`, `Period`, `Message`, `Exception`, `Runtime`, `CompanyId`) "
                    + "VALUES (NOW(3), @p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)", Environment.CurrentManagedThreadId.ToString(), error == null ? "INFO" : "ERROR",
                    isPartial ? "ValidationPartialProcess" : "ValidationProcess", segmenId, segmen.Code, period, message, error, (DateTime.Now - start).ToString(@"hh\:mm\:ss"), segmen.CompanyId);
            }
        }

        /// <summary>
        /// Checks each value of the rows with the segment's rule set, the primary key for
        /// uniqueness and the rows with the active Conditional rules of their columns; replaces the
        /// rows' T_Validation rows, writes the run (SegmenValidationResult with a detail a finding,
        /// and a "Validation" correction log with a detail a row at fault) and sets the type of the
        /// company's validated rows of the period. Returns the message of the run; query[0] holds
        /// the query last run.
        /// </summary>
        private string ValidateRows(Segmen segmen, int period, int processBy, bool isPartial, DateTime start, string[] query)
        {
            var columns = this.PeriodColumns(segmen.SegmenId, period);
            var rules = new List<Tuple<int, string, string>>();
            using (var command = this.Command("SELECT `SegmenDetailId`, `Rule`, `Value` FROM `dbo`.`SegmenRuleValidation` WHERE `SegmenId` = @p0", segmen.SegmenId))
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                    rules.Add(Tuple.Create(reader.GetInt32(0), reader.GetString(1), reader.IsDBNull(2) ? null : reader.GetString(2)));
            var table = ReportTable.Name(segmen);
            var where = " WHERE t.`Period` = @p0" + (isPartial ? " AND " + PartialRows(segmen, period, 1) : "");
            var rows = new List<Tuple<long, string[], int[]>>();
            query[0] = "SELECT t.`Id`" + string.Concat(columns.Select(o => ", t." + ReportTable.Quote(o.ColumnName))) + " FROM " + table + " t" + where;
            using (var command = this.Command(query[0], period, segmen.SegmenId))
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                    rows.Add(Tuple.Create(Convert.ToInt64(reader[0]), columns.Select((o, i) => reader.IsDBNull(i + 1) ? null : reader.GetString(i + 1)).ToArray(), new int[3]));
            // a finding: column, row, warning, message; a row's counts: technical, conditional, warning
            var findings = new List<Tuple<string, long, bool, string>>();
            Action<Tuple<long, string[], int[]>, string, bool, int, string> found = (row, column, warning, count, text) =>
            {
                findings.Add(Tuple.Create(column, row.Item1, warning, text));
                row.Item3[count]++;
            };
            var references = new Dictionary<string, HashSet<string>>();
            foreach (var row in rows)
                for (var i = 0; i < columns.Count; i++)
                    foreach (var rule in rules.Where(o => o.Item1 == columns[i].SegmenDetailId))
                    {
                        if (rule.Item2 == "Reference" && !references.ContainsKey(rule.Item3))
                            references[rule.Item3] = new HashSet<string>(Reference.Where(o => o.CompanyId == segmen.CompanyId && o.Category == rule.Item3).Select(o => o.Code).ToList(), StringComparer.OrdinalIgnoreCase);
                        var text = Check(columns[i], rule.Item2, rule.Item3, row.Item2[i], references);
                        if (text != null)
                            found(row, columns[i].ColumnName, false, 0, text);
                    }
            var keys = columns.Select((o, i) => i).Where(i => columns[i].IsPrimaryKey == true).ToList();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var row in rows.Where(o => keys.Any() && !seen.Add(string.Join("|", keys.Select(i => o.Item2[i])))))
                found(row, columns[keys[0]].ColumnName, false, 0, "Duplicate primary key " + string.Join("|", keys.Select(i => row.Item2[i])));
            var ids = columns.Select(o => o.SegmenDetailId).ToList();
            var byId = rows.ToDictionary(o => o.Item1);
            foreach (var rule in Conditional.AsNoTracking().Include(o => o.Operation1).Include("ConditionalDetail.Operation1")
                .Where(o => o.IsActive && ids.Contains(o.SegmenDetailId)).OrderBy(o => o.ConditionalId).ToList())
            {
                var column = columns.Single(o => o.SegmenDetailId == rule.SegmenDetailId);
                var values = new List<object> { period, segmen.SegmenId };
                var operations = new[] { rule.Operation1 }.Concat(rule.ConditionalDetail.OrderBy(o => o.ConditionalDetailId).Select(o => o.Operation1))
                    .Where(o => o != null && (Unary.Contains(o.Code) || Binary.Contains(o.Code))).ToList();
                if (!operations.Any())
                    continue;
                var condition = string.Join(" AND ", operations.Select(o =>
                {
                    values.Add(column.DefaultValue);
                    return "t." + ReportTable.Quote(column.ColumnName) + " " + o.Code + (Unary.Contains(o.Code) ? "" : " @p" + (values.Count - 1));
                }));
                var text = "Rule " + rule.ConditionalId + " (" + rule.Type + ") not met: " + column.ColumnName + " "
                    + string.Join(" and ", operations.Select(o => o.Label + (Unary.Contains(o.Code) ? "" : " " + column.DefaultValue)));
                query[0] = "SELECT t.`Id` FROM " + table + " t" + where + " AND NOT COALESCE(" + condition + ", FALSE)";
                using (var command = this.Command(query[0], values.ToArray()))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        found(byId[Convert.ToInt64(reader[0])], column.ColumnName, rule.IsWarning == true, rule.IsWarning == true ? 2 : 1, text);
            }

            var failed = rows.Count(o => o.Item3[0] + o.Item3[1] > 0);
            var warned = rows.Count(o => o.Item3[2] > 0);
            var key = columns.FindIndex(o => o.IsPartialKeyColumn == true);
            var validation = ReportTable.Name(segmen, ReportTable.Validation);
            var guid = Guid.NewGuid().ToString();
            var byRow = findings.ToLookup(o => o.Item2);
            using (var transaction = Database.BeginTransaction())
            {
                query[0] = "DELETE FROM " + validation + " WHERE `Period` = @p0" + (isPartial ? " AND `Id` IN (SELECT t.`Id` FROM " + table + " t" + where + ")" : "");
                this.Execute(query[0], period, segmen.SegmenId);
                InsertRows(validation, "`Id`, `Period`, `CIF`, `FailedTechnical`, `FailedConditional`, `Warning`",
                    rows.Select(o => new object[] { o.Item1, period, key < 0 ? null : o.Item2[key], o.Item3[0], o.Item3[1], o.Item3[2] }));
                this.Execute("INSERT INTO `dbo`.`SegmenValidationResult` (`SegmenId`, `Period`, `Type`, `Result`, `Start`, `End`, `TotalFailed`, `TotalWarning`, `ProcessBy`) "
                    + "VALUES (@p0, @p1, @p2, @p3, @p4, NOW(3), @p5, @p6, @p7)", segmen.SegmenId, period, isPartial ? "Partial" : "Full",
                    rows.Count == 0 ? "NONE" : failed > 0 ? "Failed" : warned > 0 ? "Warning" : "Passed", start, failed, warned, processBy);
                var resultId = Convert.ToInt32(Scalar("SELECT LAST_INSERT_ID()"));
                InsertRows("`dbo`.`SegmenValidationResultDetail`", "`SegmenValidationResultId`, `ColumnName`, `DataId`, `IsWarning`, `Message`",
                    findings.Select(o => new object[] { resultId, o.Item1, o.Item2, o.Item3, o.Item4 }));
                this.Execute("INSERT INTO `dbo`.`ValidationCorrectionLog` (`CorrectionGuid`, `SegmenId`, `Period`, `Action`, `Start`, `End`, `TotalFailed`, `TotalWarning`, `ProcessBy`) "
                    + "VALUES (@p0, @p1, @p2, 'Validation', @p3, NOW(3), @p4, @p5, @p6)", guid, segmen.SegmenId, period, start, failed, warned, processBy);
                InsertRows("`dbo`.`ValidationCorrectionLogDetail`", "`CorrectionGuid`, `DataId`, `Type`, `Result`, `Message`", rows.Where(o => o.Item3.Sum() > 0).Select(o => new object[]
                {
                    guid, o.Item1, o.Item3[0] > 0 ? "Technical" : "Conditional", o.Item3[0] + o.Item3[1] > 0 ? "Failed" : "Warning",
                    string.Join("; ", byRow[o.Item1].Select(f => f.Item1 + ": " + f.Item4))
                }));
                transaction.Commit();
            }

            // A row is pending ('P') while its CIF failed in a debtor segment of the company.
            var segmens = Segmen.AsNoTracking().Where(o => o.CompanyId == segmen.CompanyId && o.TableName != null).OrderBy(o => o.SegmenId).ToList().Where(o => this.HasTable(o, ReportTable.Validation)).ToList();
            var debtors = string.Join(" UNION ", segmens.Where(o => o.IsDebitur == true).Select(o => "SELECT v.`CIF` FROM " + ValidatedRows(o)
                + " WHERE v.`Period` = @p0 AND v.`FailedTechnical` + v.`FailedConditional` > 0"));
            foreach (var other in segmens)
            {
                query[0] = "UPDATE " + ReportTable.Name(other, ReportTable.Validation) + " SET `Type` = "
                    + (debtors == "" ? "'N'" : "IF(`CIF` IN (SELECT `CIF` FROM (" + debtors + ") d), 'P', 'N')") + " WHERE `Period` = @p0";
                this.Execute(query[0], period);
            }
            return rows.Count + " rows validated: " + failed + " failed, " + warned + " with warnings";
        }

        private static readonly string[] Unary = { "IS NULL", "IS NOT NULL" }, Binary = { "=", "<>", "!=", ">", "<", ">=", "<=", "LIKE", "NOT LIKE" };

        /// <summary>
        /// What is wrong with the value by the rule of the column (null: nothing). Only Mandatory
        /// looks at an empty value. Type "Numeric" is a number, "Date" a date in ColumnFormat
        /// (yyyyMMdd without one); the Format of a Numeric value is how it is written.
        /// </summary>
        private static string Check(SegmenDetail column, string rule, string value, string text, Dictionary<string, HashSet<string>> references)
        {
            if (string.IsNullOrEmpty(text))
                return rule == "Mandatory" ? "Mandatory value is empty" : null;
            var numeric = string.Equals(column.ColumnType, "Numeric", StringComparison.OrdinalIgnoreCase);
            var isNumber = decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var number);
            switch (rule)
            {
                case "Length":
                    return text.Length > int.Parse(value) ? "Length " + text.Length + " of '" + text + "' is over " + value : null;
                case "Type":
                    if (numeric)
                        return isNumber ? null : "'" + text + "' is not Numeric";
                    return !string.Equals(value, "Date", StringComparison.OrdinalIgnoreCase) || DateTime.TryParseExact(text,
                        string.IsNullOrEmpty(column.ColumnFormat) ? "yyyyMMdd" : column.ColumnFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out _) ? null : "'" + text + "' is not a Date " + column.ColumnFormat;
                case "Format":
                    return !numeric || !isNumber || number.ToString(value, CultureInfo.InvariantCulture) == text ? null : "'" + text + "' is not in format " + value;
                case "Reference":
                    return references[value].Contains(text) ? null : "'" + text + "' is not a code of reference " + value;
                case "Regex":
                    return Regex.IsMatch(text, value) ? null : "'" + text + "' does not match " + value;
            }
            return null;
        }

        /// <summary>
        /// Inserts the rows (values in the order of columns) into table, 500 a statement.
        /// </summary>
        private void InsertRows(string table, string columns, IEnumerable<object[]> rows)
        {
            var list = rows.ToList();
            for (var first = 0; first < list.Count; first += 500)
            {
                var batch = list.Skip(first).Take(500).ToList();
                var width = batch[0].Length;
                this.Execute("INSERT INTO " + table + " (" + columns + ") VALUES "
                    + string.Join(", ", batch.Select((o, j) => "(" + string.Join(", ", o.Select((v, k) => "@p" + (j * width + k))) + ")")), batch.SelectMany(o => o).ToArray());
            }
        }

        /// <summary>
        /// The segment's T_Validation rows (alias v) of rows still in its report table (alias t):
        /// those of rows that feeding replaced or that were deleted do not count.
        /// </summary>
        private static string ValidatedRows(Segmen segmen)
        {
            return ReportTable.Name(segmen, ReportTable.Validation) + " v JOIN " + ReportTable.Name(segmen) + " t ON t.`Id` = v.`Id`";
        }
    }
}
