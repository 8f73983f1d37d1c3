/*
 * Runs integration tests of a fed period's report data under api/Segmen and api/Validation. Each
 * test builds its segments with Fed, which creates a reportable period and segment through OData,
 * saves three columns and publishes. After publishing, the test writes report rows, a
 * feeding-history row and data version 1 straight into Report_{company}_{code}. Period is worked
 * out once for the class: the later of the latest period in SegmenFeedingHistory (0 if there is
 * none) and last month as yyyyMM. Endpoints take it back as year Period / 100 and month Period %
 * 100.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;
using static Selridex.Tests.BackEnd;

namespace Selridex.Tests
{
    /// <summary>Report data of a fed period: summaries, rows, versions, corrections, deletes, logs, archive.</summary>
    public class ReportDataTests
    {
        /// <summary>The period fed here: the latest fed one, at least the reporting period.</summary>
        static readonly int Period = int.Parse(Scalar("SELECT GREATEST(COALESCE(MAX(Period), 0), DATE_FORMAT(NOW() - INTERVAL 1 MONTH, '%Y%m')) FROM SegmenFeedingHistory"));
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own user with an
        /// Extended key.
        /// </summary>
        readonly string token = Token(NewCompanyUser("0|Extended|20991231"), Password, "LOCAL");
        /// <summary>
        /// For example, Period 202405 gives year=2024 and month=5.
        /// </summary>
        string Report(int id) => $"api/Segmen/ListDataReport?segmenId={id}&year={Period / 100}&month={Period % 100}&pageNumber=1&pageSize=10";

        [Fact]
        public void ListDataSegmenPagesTheCompanysSegmentsAndTheSummaryListsSummaryOnes()
        {
            Fed("D01", false, "C1|Ann");
            Fed("S01", true, "Loans|Five");

            // Page 2 of size 1 of the company's segments.
            var page = Json(Send(HttpMethod.Get, $"api/Segmen/ListDataSegmen?year={Period / 100}&month={Period % 100}&pageNumber=2&pageSize=1", token));
            var summary = Json(Send(HttpMethod.Get, "api/Segmen/ListDataSegmenSummary", token));

            // The company has only the two segments made above. Page 2 holds S01 with VersionUsed
            // 1 from Fed's history row, and the summary list holds only the summary segment.
            Assert.Equal(2, (int)page["Paging"]["TotalCount"]);
            Assert.Equal("S01 1", page["Content"][0]["Code"] + " " + page["Content"][0]["VersionUsed"]);
            Assert.Equal(new[] { "S01" }, summary.Select(o => (string)o["Code"]));
        }

        [Fact]
        public void ListDataReportPagesAndSearchesTheRowsAndReadsOneAndItsType()
        {
            var id = Fed("D01", false, "C1|Ann", "C2|Bob", "C3|Cid");
            // The rows were inserted in one go, so the test takes them to have the ids first,
            // first + 1 and first + 2.
            var first = long.Parse(Scalar("SELECT MIN(Id) FROM `Report_" + CompanyId() + "_D01`"));
            // The Name column's detail id, used as the search column.
            var name = Scalar("SELECT SegmenDetailId FROM SegmenDetail WHERE SegmenId = @p0 AND ColumnName = 'Name'", id);

            // version=0 reads the current data. Page 2 of size 2 over three rows holds only the
            // third.
            var page = Json(Send(HttpMethod.Get, Report(id).Replace("pageNumber=1&pageSize=10", "pageNumber=2&pageSize=2") + "&version=0", token));
            // Of Ann, Bob and Cid, only Bob contains a lowercase "o".
            var search = Json(Send(HttpMethod.Get, Report(id) + $"&version=0&searchSegmenDetailId={name}&searchContain=o", token));
            var item = Json(Send(HttpMethod.Get, $"api/Segmen/ListDataReportItem?segmenId={id}&year={Period / 100}&month={Period % 100}&rowId={first + 1}", token));
            var normal = Json(Send(HttpMethod.Get, $"api/Segmen/GetListDataInformation?segmenId={id}&period={Period}&type=N&pageNumber=1&pageSize=10", token));

            Assert.Equal("3 2", page["Paging"]["TotalCount"] + " " + page["Paging"]["TotalPages"]);
            // Each data row is an array in column order: Id, CIF, Name, OperasiData.
            Assert.Equal($"[[{first + 2},\"C3\",\"Cid\",\"C\"]]", page["Content"]["Data"].ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal(new[] { "Id", "CIF", "Name", "OperasiData" }, page["Content"]["Column"].Select(c => (string)c["Name"]));
            Assert.Equal("Bob", (string)search["Content"]["Data"].Single()[2]);
            Assert.Equal("C2", (string)item["Data"].Single()[1]);
            Assert.Equal(3, (int)normal["Paging"]["TotalCount"]);
        }

        [Fact]
        public void CorrectionByFormChangesAndAddsRowsKeepsTheOldVersionAndLogsTheRun()
        {
            var id = Fed("D01", false, "C1|Ann", "C2|Bob");
            var first = Scalar("SELECT MIN(Id) FROM `Report_" + CompanyId() + "_D01`");

            // A year-earlier period (for example 202305 for 202405) is refused with 403. Each
            // entry is "Id|CIF|Name|OperasiData": an existing id with U updates that row, and an
            // empty id adds a row.
            var locked = Send(HttpMethod.Post, $"api/Segmen/CorrectionDataReport?segmenId={id}&period={Period - 100}", token, $"[\"{first}|C1|Al|U\"]");
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, $"api/Segmen/CorrectionDataReport?segmenId={id}&period={Period}", token, $"[\"{first}|C1|O'Hara|U\",\"|C3|Cid|C\"]").StatusCode);
            // The Validation route takes 0 as the id for new rows. The apostrophes check that
            // quoted names are stored as given.
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, $"api/Validation/CorrectionDataReport?segmenId={id}&period={Period}", token, "[\"0|C4|Rudi O'Brien|C\",\"0|C5|O'Neil|C\"]").StatusCode);

            Assert.Equal(HttpStatusCode.Forbidden, locked.StatusCode);
            // Current data holds all five rows, with C1 updated and the others in operation C.
            Assert.Equal("C1 O'Hara U,C2 Bob C,C3 Cid C,C4 Rudi O'Brien C,C5 O'Neil C", Rows(Report(id) + "&version=0"));
            // Each correction run added a version after Fed's version 1, and versions are listed
            // newest first.
            Assert.Equal(new[] { 3, 2, 1 }, Json(Send(HttpMethod.Get, $"api/Segmen/ListDataVersion?segmenId={id}&year={Period / 100}&month={Period % 100}&pageIndex=1&pageSize=5", token))["Content"].Select(o => (int)o["Version"]));
            // Version 1 still holds the rows as they were fed.
            Assert.Equal("C1 Ann C,C2 Bob C", Rows(Report(id) + "&version=1"));
            var log = Json(Send(HttpMethod.Get, $"api/Segmen/GetListValidationCorrectionLog?segmenId={id}", token));
            Assert.Equal(new[] { "Correction By Form", "Correction By Form" }, log.Select(o => (string)o["Action"]));
            var detail = Json(Send(HttpMethod.Get, $"api/Segmen/GetListValidationCorrectionLogDetail?segmenId={id}&correctionGuid={log.Last()["CorrectionGuid"]}&pageNumber=1&pageSize=5", token));
            // The last log entry holds one update and one insert, which is the first, Segmen-route
            // run. So logs are listed newest first.
            Assert.Equal("Update Success,Insert Success", string.Join(",", detail["Content"].Select(o => o["Type"] + " " + o["Result"])));
        }

        [Fact]
        public void DeleteDataReportItemOnBothRoutesAndSetOperationDRemoveRows()
        {
            var id = Fed("D01", false, "C1|Ann", "C2|Bob", "C3|Cid");
            var first = long.Parse(Scalar("SELECT MIN(Id) FROM `Report_" + CompanyId() + "_D01`"));

            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, $"api/Segmen/DeleteDataReportItem?segmenId={id}&dataId={first}&period={Period}", token).StatusCode);
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, $"api/Validation/DeleteDataReportItem?segmenId={id}&dataId={first + 1}&period={Period}", token).StatusCode);
            // Rows are deleted through both routes and the third is set to operation D.
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, $"api/Segmen/SetOperationD?segmenId={id}&period={Period}&dataId={first + 2}", token).StatusCode);

            // After all three calls, current data shows none of the rows, while version 1 still
            // holds the three fed rows.
            Assert.Equal("", Rows(Report(id) + "&version=0"));
            Assert.Equal("C1 Ann C,C2 Bob C,C3 Cid C", Rows(Report(id) + "&version=1"));
        }

        [Fact]
        public void ArchiveCopiesThePeriodAndTheArchivedRowsAreRead()
        {
            var id = Fed("D01", false, "C1|Ann", "C2|Bob");
            var first = long.Parse(Scalar("SELECT MIN(Id) FROM `Report_" + CompanyId() + "_D01`"));
            // The job count before archiving, for comparison afterwards.
            var jobs = Scalar("SELECT JobArchiveCount FROM APP.JobNotification ORDER BY JobId LIMIT 1");
            // Gives every active, published segment a history row for Period. NOT EXISTS skips
            // segments that already have one, such as the one Fed made.
            Execute("INSERT INTO SegmenFeedingHistory (SegmenId, Period) SELECT SegmenId, @p0 FROM Segmen s WHERE IsActive AND IsPublished "
                + "AND NOT EXISTS (SELECT 1 FROM SegmenFeedingHistory h WHERE h.SegmenId = s.SegmenId AND h.Period = @p0)", Period);

            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/Segmen/Archive", token, $"[\"{id}|{Period / 100}|{Period % 100}|0||0|1\"]").StatusCode);
            // Changing every live row after archiving shows that later archive reads come from the
            // copy.
            Execute($"UPDATE `Report_{CompanyId()}_D01` SET Name = 'Changed'");

            // The segment's history row is marked Archived, and the first job row's count equals
            // the value read before archiving.
            Assert.Equal("Archived " + jobs, Scalar("SELECT CONCAT_WS(' ', h.ArchiveStatus, j.JobArchiveCount) FROM SegmenFeedingHistory h, APP.JobNotification j WHERE h.SegmenId = @p0 ORDER BY j.JobId LIMIT 1", id));
            Assert.Contains(Period, Json(Send(HttpMethod.Get, "api/Segmen/GetDataPeriodExistArchive", token)).Select(o => (int)o));
            var archived = Json(Send(HttpMethod.Get, $"api/Segmen/GetDataArchiveById?segmenId={id}&year={Period / 100}&month={Period % 100}&rowId={first + 1}", token));
            // The archived row still reads Bob, not Changed.
            Assert.Equal($"[[{first + 1},\"C2\",\"Bob\",\"C\"]]", archived["Data"].ToString(Newtonsoft.Json.Formatting.None));
        }

        /// <summary>
        /// A segment of the user's company with the columns CIF, Name and OperasiData, published
        /// and fed for Period the way feeding leaves it: rows "CIF|Name" in its report table, the
        /// period's SegmenFeedingHistory row and data version 1.
        /// </summary>
        int Fed(string code, bool summary, params string[] rows)
        {
            // The profile supplies the UserId used as CreatedBy and the CompanyId in the report
            // table name.
            var user = Json(Send(HttpMethod.Get, "api/Account/Profile", token))["User"];
            var period = Json(Send(HttpMethod.Post, "odata/ReportablePeriod", token, new JObject { ["Name"] = "Monthly", ["CreatedBy"] = user["UserId"] }.ToString()));
            var segmen = (JObject)Json(Send(HttpMethod.Post, "odata/Segmen", token, new JObject { ["Code"] = code, ["Name"] = code, ["ReportablePeriodId"] = period["ReportablePeriodId"], ["IsActive"] = true, ["IsSummary"] = summary }.ToString()));
            var id = (int)segmen["SegmenId"];
            // Three columns of length 20, numbered 1 to 3 in the order CIF, Name, OperasiData.
            segmen["SegmenDetail"] = new JArray(new[] { "CIF", "Name", "OperasiData" }.Select((c, i) => new JObject
            {
                ["ColumnName"] = c, ["Length"] = 20, ["Sequence"] = i + 1, ["Version"] = 0, ["CreatedBy"] = user["UserId"], ["SourceTableName"] = "debtor", ["SourceColumnName"] = c
            }));
            // The SaveColumns answer is not checked, but Publish must succeed. The rows inserted
            // below go into the Report_{company}_{code} table.
            Send(HttpMethod.Post, $"api/Segmen/SaveColumns?id={id}", token, segmen.ToString());
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, $"api/Segmen/Publish?id={id}", token).StatusCode);
            foreach (var row in rows)
                Execute($"INSERT INTO `Report_{user["CompanyId"]}_{code}` (Period, CIF, Name, OperasiData) VALUES (@p0, @p1, @p2, 'C')", Period, row.Split('|')[0], row.Split('|')[1]);
            // The history row and version 1 are what the endpoints' version=1 reads and
            // VersionUsed refer to.
            Execute("INSERT INTO SegmenFeedingHistory (SegmenId, Period, FeedingStatus, VersionUsed, TableUsed) VALUES (@p0, @p1, 'Success', 1, @p2)", id, Period, $"Report_{user["CompanyId"]}_{code}");
            Execute("INSERT INTO SegmenDataVersion (SegmenId, Period, Version, ModifiedDate) VALUES (@p0, @p1, 1, NOW())", id, Period);
            return id;
        }

        /// <summary>
        /// The company id is read from the profile on each call.
        /// </summary>
        string CompanyId() => (string)Json(Send(HttpMethod.Get, "api/Account/Profile", token))["User"]["CompanyId"];

        /// <summary>The rows of a ListDataReport page without their Id: values by space, rows by comma.</summary>
        string Rows(string url) => string.Join(",", Json(Send(HttpMethod.Get, url, token))["Content"]["Data"].Select(r => string.Join(" ", r.Skip(1))));

    }
}
