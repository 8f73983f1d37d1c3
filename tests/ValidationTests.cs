/*
 * Integration tests of the validation runs and their listings. xUnit builds a new instance per
 * test, so the constructor gives each test a fresh company user, a zeroed job counter row, two
 * currency references, and two segments fed with rows. One conditional rule is added to each
 * segment. Each test starts a run through Validate. It then checks the rows the run left in
 * SegmenFeedingHistory, SegmenValidationResult and its detail, ValidationLog and TransactionLog,
 * or checks the listing and analysis endpoints. Only Period is static and shared across tests.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;
using static Selridex.Tests.BackEnd;

namespace Selridex.Tests
{
    /// <summary>
    /// Validation runs of a fed period of two segments with bad rows, and their results. The debtor
    /// segment D01 (CIF the primary and partial key, Name mandatory of length 5, Currency of the
    /// reference category Currency and filled by a conditional rule) and F01 (CIF, Account the
    /// primary key, Amount Numeric; a warning rule: Account is not its default TEST).
    /// </summary>
    public class ValidationTests
    {
        /// <summary>The period fed here: the latest fed one, at least the reporting period.</summary>
        static readonly int Period = int.Parse(Scalar("SELECT GREATEST(COALESCE(MAX(Period), 0), DATE_FORMAT(NOW() - INTERVAL 1 MONTH, '%Y%m')) FROM SegmenFeedingHistory"));
        /// <summary>
        /// A field initializer, so the token exists before the constructor body uses it.
        /// </summary>
        readonly string token = Token(NewCompanyUser("0|Extended|20991231"), Password, "LOCAL");
        readonly JToken user;
        readonly int d01, f01;

        public ValidationTests()
        {
            // The profile supplies the CompanyId, UserId and DisplayName used by every test.
            user = Json(Send(HttpMethod.Get, "api/Account/Profile", token))["User"];
            // All counters start at 0; the tests expect JobValidationCount back at 0 after a run,
            // even a failing one.
            Execute("INSERT INTO APP.JobNotification (JobFeedingCount, JobFileExcelCount, JobFileTextCount, JobFileExcelErrorCount, JobValidationCount, JobGenerateCount, "
                + "JobUploadExcelCount, JobArchiveCount, CompanyId) VALUES (0, 0, 0, 0, 0, 0, 0, 0, @p0)", (int)user["CompanyId"]);
            // Only IDR and USD are codes, so C4's EUR fails the reference check.
            Execute("INSERT INTO Reference (Category, Code, CompanyId) VALUES ('Currency', 'IDR', @p0), ('Currency', 'USD', @p0)", (int)user["CompanyId"]);
            // Traced: C1 passes. C2's name is 10 long, over 5. C3 has an empty mandatory name. C4
            // has EUR. C5's empty currency fails only the conditional rule. That gives 4 failed
            // rows of 5.
            d01 = Fed("D01", true, new[] { "CIF||10|M|{IsPrimaryKey:true,IsPartialKeyColumn:true}", "Name||5|M|{}", "Currency||3|O|{ReferenceCategory:'Currency'}" },
                "C1|Ann|IDR", "C2|Bobbington|USD", "C3||IDR", "C4|Dan|EUR", "C5|Eve|");
            // Traced: C6 has '1x' in the Numeric Amount and its Account equals the default TEST.
            // C7 repeats primary key A1.
            f01 = Fed("F01", false, new[] { "CIF||10|M|{IsPartialKeyColumn:true}", "Account||10|M|{IsPrimaryKey:true,DefaultValue:'TEST'}", "Amount|Numeric|12|O|{}" },
                "C1|A1|100", "C4|A2|50", "C6|TEST|1x", "C7|A1|5");
            // The asserted findings show operation 6 as "Currency is filled" and operation 2 as
            // "Account is not equal to TEST". Only the second is a warning.
            Rule(d01, "Currency", 6, false);
            Rule(f01, "Account", 2, true);
        }

        [Fact]
        public void FullValidationOfTwoSegmentsFindsTheBadRowsSetsTheStatusAndReleasesTheCounter()
        {
            // Period - 100 is the same month a year earlier (202405 → 202305); that run is refused
            // with 403.
            Assert.Equal(HttpStatusCode.Forbidden, Validate("ValidationProcess", Period - 100));
            Assert.Equal(HttpStatusCode.OK, Validate("ValidationProcess", Period));

            // Both runs record Success even though rows failed; row failures are kept in the
            // results, not in this status.
            Assert.Equal("Success,Success 0", Scalar("SELECT CONCAT_WS(' ', GROUP_CONCAT(h.ValidationStatus), j.JobValidationCount) FROM SegmenFeedingHistory h, APP.JobNotification j "
                + "WHERE h.SegmenId IN (@p0, @p1) AND j.CompanyId = @p2", d01, f01, (int)user["CompanyId"]));
            // The conditional's id is generated, so the expected text reads it back from the
            // database.
            Assert.Equal("Name: Length 10 of 'Bobbington' is over 5,Name: Mandatory value is empty,Currency: 'EUR' is not a code of reference Currency,"
                + "Currency: Rule " + Scalar("SELECT ConditionalId FROM Conditional c JOIN SegmenDetail d USING (SegmenDetailId) WHERE d.SegmenId = @p0", d01) + " (Conditional) not met: Currency is filled",
                Findings(d01));
            Assert.Equal("Amount: '1x' is not Numeric,Account: Duplicate primary key A1,Account: Rule " + Scalar("SELECT ConditionalId FROM Conditional c JOIN SegmenDetail d USING (SegmenDetailId) WHERE d.SegmenId = @p0", f01)
                + " (Conditional) not met: Account is not equal to TEST", Findings(f01));
            // The '1x' amount and the duplicate A1 count as 2 failed; the TEST rule, a warning,
            // counts as 1.
            Assert.Equal("Full Failed 2 1", Scalar("SELECT CONCAT_WS(' ', Type, Result, TotalFailed, TotalWarning) FROM SegmenValidationResult WHERE SegmenId = @p0", f01));
            // C1 is the only row of five that passes.
            Assert.Equal("5 rows validated: 4 failed, 0 with warnings", Scalar("SELECT Message FROM ValidationLog WHERE SegmenId = @p0", d01));
        }

        [Fact]
        public void PartialValidationChecksThePartialRowsOnly()
        {
            // Marks CIF C2 of D01 as a partial row for this user, so the partial run checks only
            // that row.
            Execute("INSERT INTO DataPartial (CIF, CreatedBy) VALUES ('C2', @p1); INSERT INTO DataPartialDetail (DataPartialId, SegmenId) VALUES (LAST_INSERT_ID(), @p0)", d01, (int)user["UserId"]);

            Assert.Equal(HttpStatusCode.OK, Validate("ValidationPartialProcess", Period));

            // CONCAT_WS skips NULLs, so four values giving three words means one status is NULL.
            // The run is Partial with 1 failed row, C2.
            Assert.Equal("Success Partial 1", Scalar("SELECT CONCAT_WS(' ', h.ValidationPartialStatus, h.ValidationStatus, r.Type, r.TotalFailed) FROM SegmenFeedingHistory h "
                + "JOIN SegmenValidationResult r ON r.SegmenId = h.SegmenId WHERE h.SegmenId = @p0", d01));
            Assert.Equal("Name: Length 10 of 'Bobbington' is over 5", Findings(d01));
            // After the partial run, the _Validation report table holds only C2.
            Assert.Equal("C2", Scalar($"SELECT GROUP_CONCAT(CIF) FROM `Report_{user["CompanyId"]}_D01_Validation`"));
        }

        [Fact]
        public void RunsAndTheirFailedMessagesAreListed()
        {
            // The run only prepares data here; its status code isn't checked.
            Validate("ValidationProcess", Period);
            var run = Scalar("SELECT SegmenValidationResultId FROM SegmenValidationResult WHERE SegmenId = @p0", d01);

            var runs = Get($"api/Validation/ListValidationInformationProcess?segmenId={d01},{f01}&period={Period}");
            // Both runs failed, and f01's is listed first.
            Assert.Equal(new[] { $"{f01} Failed", $"{d01} Failed" }, runs.Select(o => o["SegmenId"] + " " + o["Result"]));
            Assert.Equal((string)user["DisplayName"], (string)runs[0]["ProcessByName"]);
            Assert.Equal(run, (string)Get($"api/Validation/ListValidationResult?segmenId={d01}").Single()["SegmenValidationResultId"]);
            // Period is split as year Period / 100 and month Period % 100, and must give the same
            // single run.
            Assert.Equal(run, (string)Get($"api/Validation/ListValidationResultByPeriod?segmenId={d01}&year={Period / 100}&month={Period % 100}").Single()["SegmenValidationResultId"]);
            // D01 has 4 findings, so page 2 of size 3 holds only the fourth, the Currency rule
            // message.
            var page = Get($"api/Validation/ListValidationFailedMessage?segmenValidationResultId={run}&pageNumber=2&pageSize=3&columnName=");
            Assert.Equal("4 Currency", page["Paging"]["TotalCount"] + " " + page["Content"].Single()["ColumnName"]);
            // The column filter leaves the EUR finding and the rule finding.
            var currency = Get($"api/Validation/ListValidationFailedMessage?segmenValidationResultId={run}&pageNumber=1&pageSize=3&columnName=Currency");
            Assert.Equal(2, (int)currency["Paging"]["TotalCount"]);
        }

        [Fact]
        public void ErrorsAreAnalysedByColumnCalculationAndDebtorCifAndRowsSplitIntoNormalAndPending()
        {
            Validate("ValidationProcess", Period);
            var at = $"segmenId={d01}&period={Period}";

            var columns = Get($"api/Validation/GetListColumnErrorValidation?{at}")["ColumnLogValidation"];
            // Currency: C4 and C5. Name: C2 and C3.
            Assert.Equal("Currency 2,Name 2", string.Join(",", columns.Select(o => o["ColumnName"] + " " + o["ErrorCount"])));
            // Traced: technical checks fail C2, C3 and C4 and pass C1 and C5; the conditional
            // fails only C5 of 5.
            Assert.Equal("[[\"Technical\",5,2,3,0],[\"Conditional\",5,4,1,0]]", Compact(Get($"api/Validation/GetListCalculationValidationResult?{at}")["Data"]));
            Assert.Equal("[[\"C5\",0,1,0,1]]", Compact(Get($"api/Validation/GetCIFErrorValidation?{at}&pageIndex=1&pageSize=5&action=2")["Content"]["Data"]));
            Assert.Equal("[[\"D01\",1,3,1,0,4,4]]", Compact(Get($"api/Validation/GetCalculationCIFDebitur?{at}")["Content"]["Data"]));
            // segmenId=0 covers every segment of the company, and Code comes before Pending among
            // the columns.
            var all = Get($"api/Validation/GetCalculationCIFDebitur?segmenId=0&period={Period}")["Content"];
            Assert.Equal(new[] { "Code", "Pending" }, all["Column"].Select(o => (string)o).Where(o => o == "Code" || o == "Pending"));
            Assert.Contains("[\"F01\",2,2,0,0,2,1]", all["Data"].Select(Compact));
            Assert.Equal("[[4,3,1,4,2,1]]", Compact(Get($"api/Validation/GetRowInformationCount?segmenId={f01}&period={Period}")["Content"]["Data"]));
            // type P asks for pending rows, and the CIF sits at index 1 of each row.
            var pending = Get($"api/Segmen/GetListDataInformation?segmenId={f01}&period={Period}&type=P&pageNumber=1&pageSize=5")["Content"]["Data"];
            Assert.Equal("C4", (string)pending.Single()[1]);
            // Type N gives the other 3 of F01's 4 rows.
            Assert.Equal(3, (int)Get($"api/Segmen/GetListDataInformation?segmenId={f01}&period={Period}&type=N&pageNumber=1&pageSize=5")["Paging"]["TotalCount"]);
            // Once C5 leaves the report table the list is empty, so it is built from the current
            // report rows.
            Execute($"DELETE FROM `Report_{user["CompanyId"]}_D01` WHERE CIF = 'C5'");
            Assert.Equal("[]", Compact(Get($"api/Validation/GetCIFErrorValidation?{at}&pageIndex=1&pageSize=5&action=2")["Content"]["Data"]));
        }

        [Fact]
        public void AFailingRunIsRecordedFailedAndStillReleasesTheCounter()
        {
            // '([0-9' is not a valid pattern, so validating F01 throws partway.
            Execute("INSERT INTO SegmenRuleValidation (SegmenId, SegmenDetailId, Rule, Value) SELECT SegmenId, SegmenDetailId, 'Regex', '([0-9' FROM SegmenDetail WHERE SegmenId = @p0 AND ColumnName = 'Amount'", f01);

            Assert.Equal(HttpStatusCode.OK, Validate("ValidationProcess", Period));

            // Ordered by SegmenId: D01 still succeeds, F01 is Failed, and the counter is still
            // released to 0.
            Assert.Equal("Success,Failed 0", Scalar("SELECT CONCAT_WS(' ', GROUP_CONCAT(h.ValidationStatus ORDER BY h.SegmenId), j.JobValidationCount) FROM SegmenFeedingHistory h, APP.JobNotification j "
                + "WHERE h.SegmenId IN (@p0, @p1) AND j.CompanyId = @p2", d01, f01, (int)user["CompanyId"]));
            // The .NET regex parser's message is logged against evidence naming the segment and
            // period.
            Assert.StartsWith("parsing \"([0-9\"", Scalar("SELECT ErrorMessage FROM TransactionLog WHERE Module = 'Validation' AND Evidence = @p0", $"SegmenId {f01}, Period {Period}"));
            Assert.Equal("ERROR", Scalar("SELECT Level FROM ValidationLog WHERE SegmenId = @p0", f01));
        }

        [Fact]
        public void ASegmentWithoutAFeedingHistoryRowOfThePeriodIsValidatedToo()
        {
            // Without its history row D01 is still validated, and the run leaves a status row for
            // it again.
            Execute("DELETE FROM SegmenFeedingHistory WHERE SegmenId = @p0", d01);

            Assert.Equal(HttpStatusCode.OK, Validate("ValidationProcess", Period));

            Assert.Equal("Success,Success 0", Scalar("SELECT CONCAT_WS(' ', GROUP_CONCAT(h.ValidationStatus), j.JobValidationCount) FROM SegmenFeedingHistory h, APP.JobNotification j "
                + "WHERE h.SegmenId IN (@p0, @p1) AND j.CompanyId = @p2", d01, f01, (int)user["CompanyId"]));
            Assert.Equal("5 rows validated: 4 failed, 0 with warnings", Scalar("SELECT Message FROM ValidationLog WHERE SegmenId = @p0", d01));
        }

        HttpStatusCode Validate(string route, int period)
        {
            // The body is a JSON string of both ids, comma-separated; e.g. 202405 sends year 2024
            // and month 5.
            return Send(HttpMethod.Post, $"api/Validation/{route}?year={period / 100}&month={period % 100}", token, $"\"{d01},{f01}\"").StatusCode;
        }

        JToken Get(string url) => Json(Send(HttpMethod.Get, url, token));

        /// <summary>
        /// Single-line JSON, so arrays compare as exact text.
        /// </summary>
        static string Compact(JToken token) => token.ToString(Newtonsoft.Json.Formatting.None);

        /// <summary>The segment's findings of its runs, "column: message" in the order found.</summary>
        static string Findings(int segmenId)
        {
            // Ordering by the detail id keeps the findings in the order the run stored them.
            return Scalar("SELECT GROUP_CONCAT(CONCAT(d.ColumnName, ': ', d.Message) ORDER BY d.SegmenValidationResultDetailId) FROM SegmenValidationResultDetail d "
                + "JOIN SegmenValidationResult r USING (SegmenValidationResultId) WHERE r.SegmenId = @p0", segmenId);
        }

        /// <summary>
        /// A segment of the user's company with the columns "Name|Type|Length|MCO|{more}",
        /// published and fed for Period the way feeding leaves it: the rows (values by |, empty as
        /// NULL) in its report table, the period's SegmenFeedingHistory row and data version 1.
        /// </summary>
        int Fed(string code, bool debtor, string[] columns, params string[] rows)
        {
            // Each segment gets its own new Monthly period.
            var period = Json(Send(HttpMethod.Post, "odata/ReportablePeriod", token, new JObject { ["Name"] = "Monthly", ["CreatedBy"] = user["UserId"] }.ToString()));
            var segmen = (JObject)Json(Send(HttpMethod.Post, "odata/Segmen", token, new JObject
            {
                ["Code"] = code, ["Name"] = code, ["ReportablePeriodId"] = period["ReportablePeriodId"], ["IsActive"] = true, ["IsDebitur"] = debtor
            }.ToString()));
            var id = (int)segmen["SegmenId"];
            // Column names in order, used for the report table's insert.
            var names = columns.Select(o => o.Split('|')[0]).ToArray();
            segmen["SegmenDetail"] = new JArray(columns.Select((c, i) =>
            {
                // Fields are Name, Type, Length, MCO and extra JSON. The extra JSON is the base
                // the fixed fields are merged into, and an empty type becomes Character.
                var f = c.Split('|');
                var detail = JObject.Parse(f[4]);
                detail.Merge(new JObject
                {
                    ["ColumnName"] = f[0], ["ColumnType"] = f[1] == "" ? "Character" : f[1], ["Length"] = int.Parse(f[2]), ["MCO"] = f[3], ["Sequence"] = i + 1, ["Version"] = 0,
                    ["CreatedBy"] = user["UserId"], ["SourceTableName"] = "source", ["SourceColumnName"] = f[0]
                });
                return detail;
            }));
            // Only Publish is checked. The inserts below need the table Report_{company}_{code} to
            // exist after it.
            Send(HttpMethod.Post, $"api/Segmen/SaveColumns?id={id}", token, segmen.ToString());
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, $"api/Segmen/Publish?id={id}", token).StatusCode);
            var table = $"Report_{user["CompanyId"]}_{code}";
            foreach (var row in rows)
                Execute($"INSERT INTO `{table}` (Period, {string.Join(", ", names)}) VALUES (@p0, NULLIF(@p1, ''), NULLIF(@p2, ''), NULLIF(@p3, ''))", new object[] { Period }.Concat(row.Split('|')).ToArray());
            // The history row and the data version below mirror what feeding leaves: Success,
            // version 1, the report table.
            Execute("INSERT INTO SegmenFeedingHistory (SegmenId, Period, FeedingStatus, VersionUsed, TableUsed) VALUES (@p0, @p1, 'Success', 1, @p2)", id, Period, table);
            Execute("INSERT INTO SegmenDataVersion (SegmenId, Period, Version, ModifiedDate) VALUES (@p0, @p1, 1, NOW())", id, Period);
            return id;
        }

        /// <summary>An active conditional rule on the segment's column with the operation (Operation1).</summary>
        void Rule(int segmenId, string column, int operationId, bool warning)
        {
            // The rule attaches to the column's SegmenDetail row, looked up by its name.
            var detail = int.Parse(Scalar("SELECT SegmenDetailId FROM SegmenDetail WHERE SegmenId = @p0 AND ColumnName = @p1", segmenId, column));
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/Validation/SaveConditional", token, new JObject
            {
                ["SegmenDetailId"] = detail, ["OperationId"] = operationId, ["Type"] = "Conditional", ["IsActive"] = true, ["IsWarning"] = warning, ["IsDefault"] = false
            }.ToString()).StatusCode);
        }

    }
}
