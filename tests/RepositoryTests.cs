/*
 * Drives the repository endpoints of a published segment over HTTP with the shared BackEnd helpers
 * (Token, Send, Json, Scalar, Execute), and checks results both in the JSON answers and straight
 * in the database. Every test starts from PublishedSegment, which makes a new company user, a
 * period and the segment R01 with columns CIF, Name and City, then publishes it. Submit and Rows
 * then add, edit and list that segment's rows. RepositoryRollbackTests reuses those helpers and
 * seeds the previous-period copy and the feeding history with raw SQL before it calls the
 * roll-back endpoint.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;
using static Selridex.Tests.BackEnd;

namespace Selridex.Tests
{
    /// <summary>Repository data of a published segment (api/SelridexRepositroy) and the partial-data details.</summary>
    public class RepositoryTests
    {
        [Fact]
        public void RowsAreAddedEditedAndDeleted()
        {
            var (token, id, _) = PublishedSegment();
            // AddNewRepository answers the layout of the repository form: the row key Id, then the
            // three segment columns in the order they were saved.
            Assert.Equal(new[] { "Id", "CIF", "Name", "City" },
                Json(Send(HttpMethod.Get, $"api/SelridexRepositroy/AddNewRepository?segmenId={id}", token))["Content"]["Column"].Select(c => (string)c["Name"]));

            // DataId 0 adds a row, and this one gives all three columns.
            Assert.Equal(HttpStatusCode.OK, Submit(token, id, 0, "C1", "Ann", "Jakarta").StatusCode);
            // Only CIF and Name are given, so Submit's Zip leaves City out of the request
            // entirely.
            Assert.Equal(HttpStatusCode.OK, Submit(token, id, 0, "C2", "Budi").StatusCode);
            // Rows reads page 1 with no search. Index 0 of each row is its Id, so ids[0] and
            // ids[1] are the two added rows in listed order.
            var ids = Rows(token, id, null).Select(r => (long)r[0]).ToList();
            // A non-zero DataId edits that row. The empty City string is stored as null, as the
            // last assertion of this test shows.
            Assert.Equal(HttpStatusCode.OK, Submit(token, id, ids[1], "C2", "Budi Santoso", "").StatusCode);
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/SelridexRepositroy/DeleteRepository", token, new JObject { ["SegmenId"] = id, ["DataId"] = ids[0] }.ToString()).StatusCode);
            // This detail is built by hand because Submit can only name CIF, Name and City, and
            // Town is not a column of the segment.
            var unknown = Send(HttpMethod.Post, "api/SelridexRepositroy/SubmitRepositroy", token,
                new JObject { ["SegmenId"] = id, ["DataId"] = ids[1], ["SelridexRepositoryCorrectionDetail"] = new JArray(new JObject { ["ColumnName"] = "Town", ["NewValue"] = "x" }) }.ToString());

            // Only the first line of ExceptionMessage is compared, so any text after the first
            // newline does not affect the test.
            Assert.Equal("Unknown column Town.", ((string)Json(unknown)["ExceptionMessage"]).Split('\n')[0]);
            // Only the edited row remains: its Id, CIF, new name and a null City. Formatting.None
            // gives compact JSON so the string match is exact.
            Assert.Equal($"[[{ids[1]},\"C2\",\"Budi Santoso\",null]]", Rows(token, id, null).ToString(Newtonsoft.Json.Formatting.None));
        }

        [Fact]
        public void RowsAreSearchedPagedAndRead()
        {
            var (token, id, _) = PublishedSegment();
            // Two of the three rows share a city, and one name carries an apostrophe that must
            // survive the quoting of the search value.
            Submit(token, id, 0, "C1", "Ann O'Neil", "Jakarta");
            Submit(token, id, 0, "C2", "Budi", "Bandung");
            Submit(token, id, 0, "C3", "Citra", "Jakarta");
            // SearchData turns the condition list into a search string, which is later sent back
            // as ParameterSearch. The AndOr of the first condition joins it to the second, so the
            // wanted rows are in the city of C1 and C3 but lack the name fragment.
            var search = (string)Json(Send(HttpMethod.Post, "api/SelridexRepositroy/SearchData", token, new JObject
            {
                ["SegmenId"] = id,
                ["SelridexRepositorySearch"] = new JArray(
                    new JObject { ["ColumnName"] = "City", ["ColumnValue"] = "Jakarta", ["Operator"] = "=", ["AndOr"] = "AND NOT" },
                    new JObject { ["ColumnName"] = "Name", ["ColumnValue"] = "O'Ne", ["Operator"] = "LIKE" })
            }.ToString()));

            // Only C3 is left: C1 drops out through the NOT LIKE on its name, and C2 drops out
            // through its city.
            Assert.Equal(new[] { "C3" }, Rows(token, id, search).Select(r => (string)r[1]));
            var page = Json(Send(HttpMethod.Post, "api/SelridexRepositroy/GetListDataRepository", token, new JObject { ["SegmenId"] = id, ["PageNumber"] = 2, ["PageSize"] = 2 }.ToString()));
            // Three rows in pages of two give TotalCount 3 and TotalPages 2, rounded up. Page 2
            // holds only the third row, whose index 1 (CIF) is C3.
            Assert.Equal("3 2 C3", $"{page["Paging"]["TotalCount"]} {page["Paging"]["TotalPages"]} {page["Content"]["Data"][0][1]}");
            // The Id at index 0 of that row fetches the same row again through
            // GetDataRepositorItem.
            var item = Json(Send(HttpMethod.Post, "api/SelridexRepositroy/GetDataRepositorItem", token, new JObject { ["SegmenId"] = id, ["DataId"] = page["Content"]["Data"][0][0] }.ToString()));
            Assert.Equal("Citra", (string)item["Data"][0][2]);
            // A ParameterSearch written by hand, rather than returned by SearchData, is answered
            // with a server error.
            var tampered = Send(HttpMethod.Post, "api/SelridexRepositroy/GetListDataRepository", token,
                new JObject { ["SegmenId"] = id, ["ParameterSearch"] = "[City] = 'x' OR 1=1", ["PageNumber"] = 1, ["PageSize"] = 10 }.ToString());
            Assert.Equal(HttpStatusCode.InternalServerError, tampered.StatusCode);
        }

        [Fact]
        public void ChangeLogListsInsertsUpdatesAndDeletes()
        {
            var (token, id, table) = PublishedSegment();
            // Only CIF and Name are given, so no City entry reaches the change log.
            Submit(token, id, 0, "C1", "Ann");
            // This single row's Id is also the PK that every log entry must carry.
            var row = (long)Rows(token, id, null)[0][0];
            // Only Name changes here. An unchanged CIF would otherwise show as an UPDATE entry
            // ahead of the DELETE among the first four entries.
            Submit(token, id, row, "C1", "Anna");
            Send(HttpMethod.Post, "api/SelridexRepositroy/DeleteRepository", token, new JObject { ["SegmenId"] = id, ["DataId"] = row }.ToString());

            // The query options keep this segment's entries, order them by Id (the order of the
            // changes) and take the first four.
            var log = Json(Send(HttpMethod.Get, $"api/SelridexRepositroy/GetTransactionLogRepository?$filter=SegmenId eq {id}&$orderby=Id&$top=4", token))["Items"];

            // Each entry is rendered as type, column, old value and new value, and a missing value
            // is an empty field. So an insert shows two spaces, and the delete ends with a space.
            // With only four entries taken, the delete appears only through its CIF entry.
            Assert.Equal(new[] { "INSERT CIF  C1", "INSERT Name  Ann", "UPDATE Name Ann Anna", "DELETE CIF C1 " },
                log.Select(o => $"{o["ProcessType"]} {o["ColumName"]} {o["OldValue"]} {o["NewValue"]}"));
            // Every entry names the repository table (report table plus _Repository) and the row's
            // Id.
            Assert.All(log, o => Assert.Equal(table + "_Repository " + row, $"{o["TableName"]} {o["PK"]}"));
        }

        [Fact]
        public void PartialDataDetailsAreKept()
        {
            var (token, id, _) = PublishedSegment();
            // The DataPartial row is inserted straight into the database. LAST_INSERT_ID returns
            // its key, which Scalar yields as a string.
            var partial = Scalar("INSERT INTO DataPartial (CIF) VALUES ('C9'); SELECT LAST_INSERT_ID()");
            // The detail is created with only SegmenId, and the PATCH below links it to the
            // DataPartial row.
            var created = Send(HttpMethod.Post, "odata/DataPartialDetail", token, new JObject { ["SegmenId"] = id }.ToString());
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            var key = (int)Json(created)["DataPartialDetailId"];

            // A PUT whose body key differs from the key in the URL is refused with 400. The next
            // PUT, with matching keys, answers 204.
            Assert.Equal(HttpStatusCode.BadRequest, Send(HttpMethod.Put, $"odata/DataPartialDetail({key})", token, new JObject { ["DataPartialDetailId"] = key + 1 }.ToString()).StatusCode);
            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Put, $"odata/DataPartialDetail({key})", token, new JObject { ["DataPartialDetailId"] = key }.ToString()).StatusCode);
            // The PATCH sends only the DataPartial link and the segment.
            Assert.Equal(HttpStatusCode.NoContent, Send(new HttpMethod("PATCH"), $"odata/DataPartialDetail({key})", token, new JObject { ["DataPartialId"] = int.Parse(partial), ["SegmenId"] = id }.ToString()).StatusCode);
            Assert.Single(Json(Send(HttpMethod.Get, $"odata/DataPartialDetail?$filter=SegmenId eq {id}", token))["value"]);
            // Navigating to DataPartial returns the row inserted above, and navigating to Segmen
            // returns this test's segment.
            Assert.Equal("C9", (string)Json(Send(HttpMethod.Get, $"odata/DataPartialDetail({key})/DataPartial", token))["CIF"]);
            Assert.Equal(id, (int)Json(Send(HttpMethod.Get, $"odata/DataPartialDetail({key})/Segmen", token))["SegmenId"]);
            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Delete, $"odata/DataPartialDetail({key})", token).StatusCode);
            // Once the detail is deleted, reading its key answers 404.
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Get, $"odata/DataPartialDetail({key})", token).StatusCode);
        }

        /// <summary>
        /// A licensed user's segment "R01" with the columns CIF, Name and City, published; its token,
        /// id and report table.
        /// </summary>
        internal static (string, int, string) PublishedSegment()
        {
            // Each call makes a new company user, so the segment and its report table belong to
            // that user's company alone.
            var token = Token(NewCompanyUser("50|Simple|20991231"), Password, "LOCAL");
            var user = Json(Send(HttpMethod.Get, "api/Account/Profile", token))["User"];
            // A segment needs a reportable period, so a period is created first.
            var period = Json(Send(HttpMethod.Post, "odata/ReportablePeriod", token, new JObject { ["Name"] = "Monthly", ["CreatedBy"] = user["UserId"] }.ToString()));
            var segmen = (JObject)Json(Send(HttpMethod.Post, "odata/Segmen", token, new JObject { ["Code"] = "R01", ["Name"] = "Repository", ["ReportablePeriodId"] = period["ReportablePeriodId"], ["IsActive"] = true }.ToString()));
            // The columns get Sequence 1 to 3 in list order and Version 0. Each is mapped to the
            // same-named column of source table debtor, which Publish needs, since it refuses
            // unmapped segments.
            segmen["SegmenDetail"] = new JArray(new[] { "CIF", "Name", "City" }.Select((c, i) => new JObject
            {
                ["ColumnName"] = c, ["Length"] = 20, ["Sequence"] = i + 1, ["Version"] = 0, ["CreatedBy"] = user["UserId"], ["SourceTableName"] = "debtor", ["SourceColumnName"] = c
            }));
            // The status of SaveColumns is not checked here. The OK asserted for Publish below
            // depends on the mapped columns having been saved.
            Send(HttpMethod.Post, $"api/Segmen/SaveColumns?id={segmen["SegmenId"]}", token, segmen.ToString());
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, $"api/Segmen/Publish?id={segmen["SegmenId"]}", token).StatusCode);
            // The report table is named Report_, then the company id, then the segment code.
            // Callers append suffixes such as _Repository to reach its companion tables.
            return (token, (int)segmen["SegmenId"], "Report_" + user["CompanyId"] + "_R01");
        }

        /// <summary>Adds (dataId 0) or edits a repository row: CIF, Name, City, as many as given.</summary>
        internal static HttpResponseMessage Submit(string token, int segmen, long dataId, params string[] values)
        {
            // Zip stops at the shorter list. For example, the values C2 and Budi produce details
            // for CIF and Name only, and values beyond the third are dropped.
            var details = new JArray(new[] { "CIF", "Name", "City" }.Zip(values, (c, v) => new JObject { ["ColumnName"] = c, ["NewValue"] = v }));
            return Send(HttpMethod.Post, "api/SelridexRepositroy/SubmitRepositroy", token,
                new JObject { ["SegmenId"] = segmen, ["DataId"] = dataId, ["SelridexRepositoryCorrectionDetail"] = details }.ToString());
        }

        /// <summary>
        /// Returns the Data array of page 1 with at most ten rows. Each row is an array with Id at
        /// index 0, then CIF, Name and City. A null search lists every row.
        /// </summary>
        internal static JToken Rows(string token, int segmen, string search)
        {
            return Json(Send(HttpMethod.Post, "api/SelridexRepositroy/GetListDataRepository", token,
                new JObject { ["SegmenId"] = segmen, ["ParameterSearch"] = search, ["PageNumber"] = 1, ["PageSize"] = 10 }.ToString()))["Content"]["Data"];
        }

    }

    /// <summary>
    /// The roll-back touches every active published segment, marking those with a feeding history
    /// row of the latest period.
    /// </summary>
    public class RepositoryRollbackTests
    {
        [Fact]
        public void RollBackRestoresTheCopyOfThePreviousPeriodAndTheCounter()
        {
            var (token, id, table) = RepositoryTests.PublishedSegment();
            RepositoryTests.Submit(token, id, 0, "C1", "Ann");
            RepositoryTests.Submit(token, id, 0, "C2", "Budi");
            // Seeds the previous-period copy by copying the current repository rows, with their
            // Ids, into _RepositoryPrevious under a fixed period.
            Execute($"INSERT INTO `{table}_RepositoryPrevious` (Id, Period, CIF, Name, City) SELECT Id, 202401, CIF, Name, City FROM `{table}_Repository`");
            // copy is the listing that the roll-back must bring back.
            var copy = RepositoryTests.Rows(token, id, null);
            // After the copy, one row is edited, one deleted and one added, so the current rows
            // differ from it in all three ways.
            RepositoryTests.Submit(token, id, (long)copy[0][0], "C1", "Anna");
            Send(HttpMethod.Post, "api/SelridexRepositroy/DeleteRepository", token, new JObject { ["SegmenId"] = id, ["DataId"] = copy[1][0] }.ToString());
            RepositoryTests.Submit(token, id, 0, "C3", "Citra");
            // Adds a feeding history row for each active published segment that lacks one for the
            // latest period in the table, or for a fixed period if the table is empty. NOT EXISTS
            // keeps this insert from making duplicates.
            Execute("INSERT INTO SegmenFeedingHistory (SegmenId, Period) SELECT s.SegmenId, m.Period FROM Segmen s, (SELECT COALESCE(MAX(Period), 202402) Period FROM SegmenFeedingHistory) m "
                + "WHERE s.IsActive AND s.IsPublished AND NOT EXISTS (SELECT 1 FROM SegmenFeedingHistory h WHERE h.SegmenId = s.SegmenId AND h.Period = m.Period)");
            // This second user's segment is published after the insert above, so it has no feeding
            // history row for that period.
            RepositoryTests.PublishedSegment();
            // The first job notification's counter is read before the roll-back and must be the
            // same afterwards.
            var counter = Scalar("SELECT JobFileExcelErrorCount FROM APP.JobNotification ORDER BY JobId LIMIT 1");

            // A user made with another first argument and false is refused with 403, while the
            // segment owner's call below succeeds.
            Assert.Equal(HttpStatusCode.Forbidden, Send(HttpMethod.Post, "api/SelridexRepositroy/RollBackRepositoryToPreviousPeriod", Token(NewCompanyUser("0|Simple|20991231", false), Password, "LOCAL")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/SelridexRepositroy/RollBackRepositoryToPreviousPeriod", token).StatusCode);

            Assert.Equal(copy.ToString(), RepositoryTests.Rows(token, id, null).ToString());
            Assert.Equal(counter, Scalar("SELECT JobFileExcelErrorCount FROM APP.JobNotification ORDER BY JobId LIMIT 1"));
            // The segment's newest feeding history row records the outcome of the roll-back in
            // RoolbackRepository.
            Assert.Equal("Success", Scalar("SELECT RoolbackRepository FROM SegmenFeedingHistory WHERE SegmenId = @p0 ORDER BY Period DESC LIMIT 1", id));
        }
    }
}
