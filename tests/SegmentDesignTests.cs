/*
 * Exercises segment design end to end over HTTP. It covers creating segments and their columns
 * through OData and api/Segmen, mapping columns to sources, publishing the report table and its
 * companion tables, restoring versions, building and testing replacement queries, conditional
 * validation rules and the period pickers. Most tests start from LicensedUser and NewSegmen, which
 * make a fresh company user and a segment with its own period. They then call SaveColumns, which
 * appends new columns after the default columns the segment already has and asserts that the save
 * succeeded. Results are checked both in the JSON answers and with Scalar queries on the database,
 * including information_schema for table layouts.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using MySqlConnector;
using Newtonsoft.Json.Linq;
using OfficeOpenXml;
using Xunit;
using static Selridex.Tests.BackEnd;

namespace Selridex.Tests
{
    /// <summary>
    /// Segment design: segments and their columns, mapping, publishing a segment's report table
    /// (api/Segmen/Publish), restoring a version, data replacement, validation rules and the period pickers.
    /// </summary>
    public class SegmentDesignTests
    {
        [Fact]
        public void PublishMakesTheReportTableAndRepublishKeepsItsRows()
        {
            var token = Token(NewCompanyUser("50|Simple|20991231"), Password, "LOCAL");
            var user = Json(Send(HttpMethod.Get, "api/Account/Profile", token))["User"];
            var period = Json(Send(HttpMethod.Post, "odata/ReportablePeriod", token, new JObject { ["Name"] = "Monthly", ["CreatedBy"] = user["UserId"] }.ToString()));
            var segmen = Json(Send(HttpMethod.Post, "odata/Segmen", token, new JObject { ["Code"] = "D01", ["Name"] = "Debtor", ["ReportablePeriodId"] = period["ReportablePeriodId"], ["IsActive"] = true }.ToString()));
            var id = (int)segmen["SegmenId"];
            // The report table name is Report_, then the company id, then the segment code.
            var table = "Report_" + user["CompanyId"] + "_D01";

            // Publishing before any column exists or is mapped fails with 500 and the message
            // checked below.
            var unmapped = Send(HttpMethod.Post, $"api/Segmen/Publish?id={id}", token);
            Assert.Equal(HttpStatusCode.InternalServerError, unmapped.StatusCode);
            Assert.Equal("Segmen belum termapping !!", (string)Json(unmapped)["ExceptionMessage"]);

            // SaveColumns maps only the first two columns, so Birth Date has no source.
            SaveColumns(token, segmen, user, "CIF", "Name", "Birth Date");
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, $"api/Segmen/Publish?id={id}", token).StatusCode);
            // Publishing again with nothing changed since the last publish answers 409 Conflict.
            Assert.Equal(HttpStatusCode.Conflict, Send(HttpMethod.Post, $"api/Segmen/Publish?id={id}", token).StatusCode);
            // The report table puts Id, Period and OperasiData before the segment columns, and the
            // _Version table adds Version after Period.
            Assert.Equal("Id,Period,OperasiData,CIF,Name,Birth Date", Columns(table));
            Assert.Equal("Id,Period,Version,OperasiData,CIF,Name,Birth Date", Columns(table + "_Version"));
            // This row goes into the report table so the test can show that the republish keeps
            // it.
            Execute($"INSERT INTO `{table}` (Period, CIF, Name) VALUES (202401, 'C1', 'Ann')");

            // The segment is fetched again so SaveColumns reads the defaults for its current
            // Version. Gender is placed between Name and Birth Date.
            SaveColumns(token, Json(Send(HttpMethod.Get, $"odata/Segmen({id})", token)), user, "CIF", "Name", "Gender", "Birth Date");
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, $"api/Segmen/Publish?id={id}", token).StatusCode);
            // The republish inserts Gender at its Sequence position, not at the end, and the row
            // added above stays in the table.
            Assert.Equal("Id,Period,OperasiData,CIF,Name,Gender,Birth Date", Columns(table));
            // The _Repository table has no Period column.
            Assert.Equal("Id,OperasiData,CIF,Name,Gender,Birth Date", Columns(table + "_Repository"));
            // Gender is null in the kept row, and CONCAT_WS skips nulls, so only three values are
            // joined.
            Assert.Equal("202401 C1 Ann", Scalar($"SELECT CONCAT_WS(' ', Period, CIF, Name, Gender) FROM `{table}`"));
            // The inline-report column list follows the _Repository layout: Id, OperasiData, then
            // the segment columns.
            Assert.Equal(new[] { "Id", "OperasiData", "CIF", "Name", "Gender", "Birth Date" },
                Json(Send(HttpMethod.Get, $"api/Segmen/GetColumnAddNewInlineReport?segmenId={id}&year=0&month=0", token))["Content"]["Column"].Select(c => (string)c["Name"]));
        }

        [Fact]
        public void YearsFallBackOnTheReportingPeriod()
        {
            // Signs in as the built-in admin account.
            var token = Token("admin", "Selridex#1", "LOCAL");
            // The latest feeding period, or the previous month written as yyyymm when there is no
            // history yet.
            var latest = Scalar("SELECT COALESCE(MAX(Period), DATE_FORMAT(NOW() - INTERVAL 1 MONTH, '%Y%m')) FROM SegmenFeedingHistory");

            var years = Json(Send(HttpMethod.Get, "api/Segmen/Years", token));

            Assert.True((int)years["maxPeriod"] >= int.Parse(latest));
            // maxPeriod is maxYear followed by maxMonth padded to two digits, so month 3 is
            // written 03.
            Assert.Equal(((int)years["maxPeriod"]).ToString(), (string)years["maxYear"] + ((int)years["maxMonth"]).ToString("00"));
            // Apart from the -1 entry, the system date list offers ids 0 and 1, in that order.
            Assert.Equal(new[] { "0", "1" }, Json(Send(HttpMethod.Get, "api/Segmen/GetListSystemDate", token)).Select(o => (string)o["Id"]).Where(o => o != "-1"));
        }

        [Fact]
        public void SegmentsAndTheirColumnsAreKeptThroughOData()
        {
            var (token, user) = LicensedUser();
            var segmen = NewSegmen(token, user, "D01");
            var id = (int)segmen["SegmenId"];
            // NewSegmen uses the code as the name, so a second D01 clashes on Name. OData returns
            // the refusal message under error.innererror.
            var duplicate = Send(HttpMethod.Post, "odata/Segmen", token, new JObject { ["Code"] = "D01", ["Name"] = "D01", ["ReportablePeriodId"] = segmen["ReportablePeriodId"] }.ToString());
            Assert.Equal("Segmen Name must be unique !!", (string)Json(duplicate)["error"]["innererror"]["message"]);
            SaveColumns(token, segmen, user, "CIF", "Name");

            // Navigating from the segment to Company gives the user's own company.
            Assert.Equal((int)user["CompanyId"], (int)Get(token, $"odata/Segmen({id})/Company")["CompanyId"]);
            Assert.Equal("[{\"Code\":\"D01\",\"Name\":\"D01\"}]", Get(token, $"odata/Segmen?$filter=SegmenId eq {id}&$select=Code,Name")["value"].ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal("D01", (string)Get(token, $"odata/ReportablePeriod({segmen["ReportablePeriodId"]})/Segmen?$select=Code")["value"].Single()["Code"]);
            // Index 1 in Sequence order is CIF, because the default OperasiData column comes
            // first.
            var detail = Get(token, $"odata/Segmen({id})/SegmenDetail?$orderby=Sequence")["value"][1]["SegmenDetailId"];
            Assert.Equal(HttpStatusCode.NoContent, Send(new HttpMethod("PATCH"), $"odata/SegmenDetail({detail})", token, "{\"Description\":\"Debtor name\"}").StatusCode);
            Assert.Equal("Debtor name", (string)Get(token, $"odata/SegmenDetail({detail})")["Description"]);
            Assert.Equal(id, (int)Get(token, $"odata/SegmenDetail({detail})/Segmen")["SegmenId"]);
            // Deleting a column through OData is refused, with this message in the error body.
            Assert.Equal("Doesn't allowed to access !!", (string)Json(Send(HttpMethod.Delete, $"odata/SegmenDetail({detail})", token))["error"]["innererror"]["message"]);

            // @odata.context is removed from E01's body so that the body can be sent back in a
            // PUT.
            var other = (JObject)Get(token, $"odata/Segmen({NewSegmen(token, user, "E01")["SegmenId"]})");
            other.Remove("@odata.context");
            other["Name"] = "Renamed";
            // A PUT to D01 that carries E01's SegmenId is refused with 400, and E01 keeps its
            // name.
            Assert.Equal(HttpStatusCode.BadRequest, Send(HttpMethod.Put, $"odata/Segmen({id})", token, other.ToString()).StatusCode);
            Assert.Equal("E01", (string)Get(token, $"odata/Segmen({other["SegmenId"]})")["Name"]);
            // A PATCH that sets another CompanyId still answers 204, but the stored CompanyId
            // stays the user's.
            Assert.Equal(HttpStatusCode.NoContent, Send(new HttpMethod("PATCH"), $"odata/Segmen({id})", token, "{\"CompanyId\":1}").StatusCode);
            Assert.Equal((string)user["CompanyId"], Scalar("SELECT CompanyId FROM Segmen WHERE SegmenId = @p0", id));
        }

        [Fact]
        public void DeletingASegmentTakesItsColumnsTheirRulesAndConditionals()
        {
            var (token, user) = LicensedUser();
            var kept = NewSegmen(token, user, "A01");
            var deleted = NewSegmen(token, user, "B01");
            SaveColumns(token, kept, user, "CIF");
            SaveColumns(token, deleted, user, "CIF", "Name");
            var id = (int)deleted["SegmenId"];
            // This is the Name column's id, and the conditional below is attached to it.
            var name = (int)Get(token, $"odata/Segmen({id})/SegmenDetail?$filter=ColumnName eq 'Name'")["value"][0]["SegmenDetailId"];
            // A conditional with two detail rows, so the delete below has rules, conditionals and
            // conditional details to remove.
            Send(HttpMethod.Post, "api/Validation/SaveConditional", token, new JObject { ["SegmenDetailId"] = name, ["OperationId"] = 6, ["IsDefault"] = false,
                ["ConditionalDetail"] = new JArray(new JObject { ["OperationId"] = 1 }, new JObject { ["OperationId"] = 2 }) }.ToString());

            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Delete, $"odata/Segmen({id})", token).StatusCode);
            // Deleting the same key a second time answers 404.
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Delete, $"odata/Segmen({id})", token).StatusCode);
            // No columns, rule validations or conditionals remain for the deleted segment. Here
            // @p0 is the segment id and @p1 the column id.
            Assert.Equal("0 0 0", Scalar("SELECT CONCAT_WS(' ', (SELECT COUNT(*) FROM SegmenDetail WHERE SegmenId = @p0), (SELECT COUNT(*) FROM SegmenRuleValidation WHERE SegmenId = @p0),"
                + " (SELECT COUNT(*) FROM Conditional WHERE SegmenDetailId = @p1))", id, name));
            // The other segment keeps its default column and CIF.
            Assert.Equal(new[] { "OperasiData", "CIF" }, Get(token, $"odata/Segmen({kept["SegmenId"]})/SegmenDetail?$orderby=Sequence")["value"].Select(o => (string)o["ColumnName"]));
        }

        [Fact]
        public void MasterSegmentsSayWhetherTheyCanBePublished()
        {
            var (token, user) = LicensedUser();
            // A fresh user's company starts with no segments.
            Assert.Empty(Get(token, "api/Segmen/ListMasterSegmen")["Items"]);
            // A01 ends up mapped and unpublished, B01 published, and C01 with no columns at all.
            var draft = NewSegmen(token, user, "A01");
            SaveColumns(token, draft, user, "CIF", "Name", "City");
            var published = NewSegmen(token, user, "B01");
            SaveColumns(token, published, user, "CIF");
            Send(HttpMethod.Post, $"api/Segmen/Publish?id={published["SegmenId"]}", token);
            NewSegmen(token, user, "C01");

            // ListMasterSegmen honours $top and $orderby, and descending code order gives C01,
            // then B01.
            var items = Get(token, "api/Segmen/ListMasterSegmen?$top=2&$orderby=Code desc")["Items"];
            // EnabledPublish is false for both, with the reason given in PublishMessage: C01 is
            // unmapped and B01 is already published.
            Assert.Equal(new[] { "C01 False Segmen belum termapping !!", "B01 False Segmen already publish" },
                items.Select(o => $"{o["Code"]} {o["EnabledPublish"]} {o["PublishMessage"]}"));
            Assert.Equal("Monthly", (string)items[0]["PeriodName"]);
            // A01, which is mapped and unpublished, can be published.
            Assert.True((bool)Get(token, "api/Segmen/ListMasterSegmen?$filter=Code eq 'A01'")["Items"][0]["EnabledPublish"]);
            // Only mapped columns are listed. SaveColumns maps the first two, so City is missing,
            // and the default column does not appear either.
            Assert.Equal(new[] { "CIF", "Name" }, Get(token, $"api/Segmen/GetColumnSegmenDetail?segmenId={draft["SegmenId"]}").Select(o => (string)o["Name"]));
        }

        [Fact]
        public void SavedColumnsGetTheirRulesAndMappingAndHeadersAreSaved()
        {
            var (token, user) = LicensedUser();
            var segmen = NewSegmen(token, user, "D01");
            var id = (int)segmen["SegmenId"];
            SaveColumns(token, segmen, user, "CIF", "Name", "City");
            // Saving columns adds rule validations: a Length rule for each non-default column, and
            // a Mandatory rule only for the column marked M, which is CIF as the first column. The
            // join skips default columns.
            Assert.Equal("CIF Length 20,CIF Mandatory M,Name Length 20,City Length 20", Scalar("SELECT GROUP_CONCAT(CONCAT_WS(' ', d.ColumnName, r.Rule, r.Value) ORDER BY d.Sequence, r.SegmenRuleValidationId)"
                + " FROM SegmenRuleValidation r JOIN SegmenDetail d ON d.SegmenDetailId = r.SegmenDetailId WHERE r.SegmenId = @p0 AND NOT COALESCE(d.IsDefault, 0)", id));

            var mapping = (JObject)Get(token, $"odata/Segmen({id})");
            mapping.Remove("@odata.context");
            var city = Get(token, $"odata/Segmen({id})/SegmenDetail?$filter=ColumnName eq 'City'")["value"][0]["SegmenDetailId"];
            // The mapping body holds only City, mapped to Customer.City.
            mapping["SegmenDetail"] = new JArray(new JObject { ["SegmenDetailId"] = city, ["ColumnName"] = "City", ["SourceTableName"] = "Customer", ["SourceColumnName"] = "City" });
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, $"api/Segmen/SaveMapping?id={id}", token, mapping.ToString()).StatusCode);
            // After this save only City is listed, and the earlier mappings of CIF and Name no
            // longer show.
            Assert.Equal(new[] { "City" }, Get(token, $"api/Segmen/GetColumnSegmenDetail?segmenId={id}").Select(o => (string)o["Name"]));
            var name = Get(token, $"odata/Segmen({id})/SegmenDetail?$filter=ColumnName eq 'Name'")["value"][0]["SegmenDetailId"];
            mapping["SegmenDetail"] = new JArray(new[] { name, city }.Select(o => new JObject { ["SegmenDetailId"] = o, ["SegmenId"] = id }));
            // DeleteColumns is a GET, so the segment travels in the query string. Each scalar
            // property becomes name=value, with dates in round-trip form and nulls and arrays left
            // out. Each column to delete becomes indexed SegmenDetail[i] fields.
            var query = mapping.Properties().Where(o => o.Value.Type != JTokenType.Null && o.Value.Type != JTokenType.Array)
                .Select(o => o.Name + "=" + Uri.EscapeDataString(o.Value.Type == JTokenType.Date ? ((DateTime)o.Value).ToString("o") : (string)o.Value))
                .Concat(new[] { name, city }.SelectMany((o, i) => new[] { $"SegmenDetail[{i}].SegmenDetailId={o}", $"SegmenDetail[{i}].SegmenId={id}" }));
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Get, "api/Segmen/DeleteColumns?" + string.Join("&", query), token).StatusCode);
            // Name and City are gone, leaving the default column and CIF.
            Assert.Equal(new[] { "OperasiData", "CIF" }, Get(token, $"odata/Segmen({id})/SegmenDetail?$orderby=Sequence")["value"].Select(o => (string)o["ColumnName"]));

            var header = (int)Json(Send(HttpMethod.Post, "odata/FileNameHeader", token, "{}"))["FileNameHeaderId"];
            // Two references are created. The order of their ids is the order the header details
            // should keep.
            var references = new[] { "Period", "LJKCode" }.Select(o => (int)Json(Send(HttpMethod.Post, "odata/OtherReference", token, $"{{\"Code\":\"{o}\",\"IsActive\":true}}"))["OtherReferenceId"]).ToList();
            var saved = Send(HttpMethod.Post, $"api/Segmen/SaveHeader?id={id}", token, new JObject { ["FileNameHeaderId"] = header,
                ["FileNameHeaderDetail"] = new JArray(references.Select(o => new JObject { ["FileNameHeaderId"] = header, ["OtherReferenceId"] = o })) }.ToString());
            Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
            // Ordering by `Order` gives the reference ids in the order they were sent.
            Assert.Equal(string.Join(",", references), Scalar("SELECT GROUP_CONCAT(OtherReferenceId ORDER BY `Order`) FROM FileNameHeaderDetail WHERE FileNameHeaderId = @p0", header));
        }

        [Fact]
        public void FilledMappingTemplateMapsTheColumnsItNames()
        {
            var (token, user) = LicensedUser();
            var segmen = NewSegmen(token, user, "D01");
            SaveColumns(token, segmen, user, "CIF", "Name", "City");
            // The data source points at the test database server with the credentials of
            // DefaultConnection. Its name gets a Guid so that it is unique.
            var db = new MySqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString);
            var source = new JObject { ["Name"] = "s" + Guid.NewGuid().ToString("N"), ["Type"] = "SQLSERVER", ["ServerName"] = db.Server, ["Port"] = db.Port,
                ["UserName"] = db.UserID, ["DatabaseName"] = "sample", ["PasswordText"] = db.Password };
            Send(HttpMethod.Post, "api/DataSource/InsertDataSource", token, source.ToString());
            var sourceId = (int)Get(token, $"odata/DataSource?$filter=Name eq '{source["Name"]}'")["value"][0]["DataSourceId"];

            var name = Guid.NewGuid().ToString("N") + ".xls";
            // The template is an Excel workbook, and the first cell of its first sheet is the
            // Segmen Code header.
            using (var package = new ExcelPackage(new MemoryStream(Send(HttpMethod.Get, "api/Segmen/DownloadTemplateMappingTable", token).Content.ReadAsByteArrayAsync().Result)))
            {
                var sheet = package.Workbook.Worksheets.First();
                Assert.Equal("Segmen Code", sheet.Cells[1, 1].Text);
                // Three pipe-delimited rows of segment code, column, source table and source
                // column. The first names the column in lower case, the second names a source
                // column Town, and the third names a segment code that does not exist.
                sheet.Cells[2, 1].LoadFromText("D01|name|customer|name\nD01|City|Customer|Town\nX01|CIF|Customer|CIF", new ExcelTextFormat { Delimiter = '|', EOL = "\n" });
                var form = new MultipartFormDataContent { { new ByteArrayContent(package.GetAsByteArray()), "file", name } };
                // PostFile uploads the workbook under this name, and the import below refers to it
                // by fileName.
                Assert.Equal(HttpStatusCode.OK, PostFile(name, form).StatusCode);
            }

            var results = Json(Send(HttpMethod.Post, $"api/Segmen/ImportTemplateMappingTable?fileName={name}&dataSourceId={sourceId}", token));
            // There is one result per sheet row, in order. The lower-case name row succeeds, Town
            // is not found in the source, and X01 matches no segment.
            Assert.Equal(new[] { "D01 Success ", "D01 Failed Source column not found", "X01 Failed Segmen not found" }, results.Select(o => $"{o["Code"]} {o["Status"]} {o["ErrorMessage"]}"));
            var mapped = Get(token, $"odata/Segmen({segmen["SegmenId"]})/SegmenDetail?$filter=ColumnName eq 'Name'")["value"][0];
            // The mapping is stored as the source spells it, Customer and Name, not as the sheet
            // wrote it.
            Assert.Equal($"{sourceId} Customer Name", $"{mapped["DataSourceId"]} {mapped["SourceTableName"]} {mapped["SourceColumnName"]}");
        }

        [Fact]
        public void RestoredVersionBecomesTheDraftToPublish()
        {
            var (token, user) = LicensedUser();
            var segmen = NewSegmen(token, user, "D01");
            var id = (int)segmen["SegmenId"];
            SaveColumns(token, segmen, user, "CIF", "Name");
            // This first publish becomes version 1.
            Send(HttpMethod.Post, $"api/Segmen/Publish?id={id}", token);
            var detail = Get(token, $"odata/Segmen({id})/SegmenDetail?$filter=ColumnName eq 'Name'")["value"][0]["SegmenDetailId"];
            // The operation-5 conditional is added to Name after the first publish, and City is
            // added before the second publish.
            Send(HttpMethod.Post, "odata/Conditional", token, new JObject { ["SegmenDetailId"] = detail, ["OperationId"] = 5, ["Type"] = "Conditional", ["IsActive"] = true }.ToString());
            SaveColumns(token, Get(token, $"odata/Segmen({id})"), user, "CIF", "Name", "City");
            Send(HttpMethod.Post, $"api/Segmen/Publish?id={id}", token);

            // Restoring version 1 replaces the draft with that version's columns.
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, $"api/Segmen/Restore?segmenId={id}&version=1", token).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Post, "api/Segmen/Restore?segmenId=0&version=1", token).StatusCode);
            // The restore leaves the segment unpublished, so it can be published again.
            Assert.False((bool)Get(token, $"odata/Segmen({id})")["IsPublished"]);
            // The draft (Version 0) is back to OperasiData, CIF and Name, without City, and Name
            // keeps its operation-5 conditional. CONCAT_WS skips the null OperationId of columns
            // that have no conditional.
            Assert.Equal("OperasiData,CIF,Name:5", Scalar("SELECT GROUP_CONCAT(CONCAT_WS(':', d.ColumnName, c.OperationId) ORDER BY d.Sequence) FROM SegmenDetail d"
                + " LEFT JOIN Conditional c ON c.SegmenDetailId = d.SegmenDetailId WHERE d.SegmenId = @p0 AND d.Version = 0", id));
            // Two publishes came before, so the restored draft publishes as version 3.
            Assert.Equal(3, (int)Json(Send(HttpMethod.Post, $"api/Segmen/Publish?id={id}", token))["Version"]);
        }

        [Fact]
        public void ReplacementsAreBuiltTriedAndSwitched()
        {
            var (token, user) = LicensedUser();
            var segmen = NewSegmen(token, user, "D01");
            SaveColumns(token, segmen, user, "CIF", "Name");
            Send(HttpMethod.Post, $"api/Segmen/Publish?id={segmen["SegmenId"]}", token);
            // The hyphen in the first name is what the replacement below acts on.
            Execute($"INSERT INTO `Report_{user["CompanyId"]}_D01` (Period, CIF, Name) VALUES (202401, 'C1', 'Ana-Putri'), (202401, 'C2', 'Budi')");
            var detail = (JObject)Get(token, $"odata/Segmen({segmen["SegmenId"]})/SegmenDetail?$filter=ColumnName eq 'Name'")["value"][0];
            // FindChar and ReplaceTo on the Name column define the replacement, and SaveDataMapper
            // stores them.
            detail["FindChar"] = "-";
            detail["ReplaceTo"] = "'";
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/Segmen/SaveDataMapper", token, detail.ToString()).StatusCode);
            // post sends a column id and a query to an api/Segmen action and returns the Result
            // text.
            Func<string, string, string> post = (url, query) => (string)Json(Send(HttpMethod.Post, "api/Segmen/" + url, token,
                new JObject { ["SegmenDetailId"] = detail["SegmenDetailId"], ["ReplaceQuery"] = query }.ToString()))["Result"];

            var template = (string)Get(token, "api/Segmen/GetReplaceQueryTemplates").First(o => (string)o["Name"] == "Replace")["Value"];
            var query = post("BuildDataReplacementQuery", template);
            // The built query names the column and the two characters, and the single quote is
            // doubled inside the SQL literal.
            Assert.Equal("REPLACE(`Name`, '-', '''')", query);
            // Testing runs the query over the report table's rows and answers one "old => new"
            // line per row.
            Assert.Equal("Ana-Putri => Ana'Putri\nBudi => Budi", post("TestDataReplacementQuery", query));
            // A query naming a missing column answers the database error text in Result.
            Assert.StartsWith("Unknown column 'Town'", post("TestDataReplacementQuery", "TRIM(Town)"));

            // SetNoActiveReplacement takes an array of columns and clears IsReplaceActive, which
            // Scalar reads back as False.
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/Segmen/SetNoActiveReplacement", token, new JArray(detail).ToString()).StatusCode);
            Assert.Equal("False", Scalar("SELECT IsReplaceActive FROM SegmenDetail WHERE SegmenDetailId = @p0", (int)detail["SegmenDetailId"]));
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, $"api/Segmen/DeleteDataMapper?segmenDetailId={detail["SegmenDetailId"]}", token).StatusCode);
        }

        [Fact]
        public void ConditionalRulesAreSavedSwitchedAndTried()
        {
            var (token, user) = LicensedUser();
            var segmen = NewSegmen(token, user, "D01");
            var id = (int)segmen["SegmenId"];
            SaveColumns(token, segmen, user, "CIF", "Name");
            Send(HttpMethod.Post, $"api/Segmen/Publish?id={id}", token);
            var table = $"Report_{user["CompanyId"]}_D01";
            // Only the row with a null Name matches the test query at the end of this test.
            Execute($"INSERT INTO `{table}` (Period, CIF, Name) VALUES (202401, 'C1', NULL), (202401, 'C2', 'Budi')");
            // A row in the _Validation table, which saving the conditional below clears.
            Execute($"INSERT INTO `{table}_Validation` (Id, Period) VALUES (1, 202401)");
            var detail = (int)Get(token, $"odata/Segmen({id})/SegmenDetail?$filter=ColumnName eq 'Name'")["value"][0]["SegmenDetailId"];
            Assert.True(Get(token, "api/Validation/GetOperationValidation").Count() > 1);

            var rule = new JObject { ["SegmenDetailId"] = detail, ["OperationId"] = 6, ["Type"] = "Conditional", ["IsDefault"] = false, ["ConditionalDetail"] = new JArray(new JObject { ["OperationId"] = 1 }) };
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/Validation/SaveConditional", token, rule.ToString()).StatusCode);
            // Saving the conditional empties the _Validation table.
            Assert.Equal("0", Scalar($"SELECT COUNT(*) FROM `{table}_Validation`"));
            Send(HttpMethod.Post, "odata/Conditional", token, new JObject { ["SegmenDetailId"] = detail, ["Type"] = "Mandatory", ["IsActive"] = true, ["IsDefault"] = true }.ToString());
            // The lower-case columnName still finds Name, and the empty type and isActive leave
            // both rules in the first page of five.
            var rules = Get(token, $"api/Validation/GetRoleValidationConditional?segmenId={id}&columnName=name&type=&isActive=&pageIndex=1&pageSize=5")["Content"];
            Assert.Equal(new[] { "Conditional", "Mandatory" }, rules.Select(o => (string)o["Type"]));
            var ids = string.Join(",", rules.Select(o => o["ConditionalId"]));
            // Both rules are switched and flagged as warnings, and both end inactive with the
            // warning set.
            Send(HttpMethod.Post, "api/Validation/SetActiveOrNoActiveConditional?conditionalIds=" + ids, token);
            Send(HttpMethod.Post, "api/Validation/SetWarningConditional?conditionalIds=" + ids, token);
            Assert.Equal("0 1,0 1", Scalar("SELECT GROUP_CONCAT(CONCAT_WS(' ', IsActive, IsWarning)) FROM Conditional WHERE SegmenDetailId = @p0", detail));
            // Only this segment has conditionals in the user's company.
            Assert.Equal(new[] { id }, Get(token, "api/Validation/GetListSegmenConditional").Select(o => (int)o["SegmenId"]));
            // The IsDefault rule cannot be deleted (400). The other rule can, and deleting it
            // again answers 404.
            Assert.Equal(HttpStatusCode.BadRequest, Send(HttpMethod.Get, $"api/Validation/DeleteConditional?Id={rules[1]["ConditionalId"]}", token).StatusCode);
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Get, $"api/Validation/DeleteConditional?Id={rules[0]["ConditionalId"]}", token).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Get, $"api/Validation/DeleteConditional?Id={rules[0]["ConditionalId"]}", token).StatusCode);
            // The same rule is resent without IsDefault. Its new row, the highest ConditionalId,
            // can be deleted, so a missing flag is handled like false.
            rule.Remove("IsDefault");
            Send(HttpMethod.Post, "api/Validation/SaveConditional", token, rule.ToString());
            var unflagged = Scalar("SELECT MAX(ConditionalId) FROM Conditional WHERE SegmenDetailId = @p0", detail);
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Get, $"api/Validation/DeleteConditional?Id={unflagged}", token).StatusCode);

            Func<string, string> test = query => (string)Json(Send(HttpMethod.Post, "api/Validation/TestConditionalQuery", token,
                new JObject { ["SegmenDetailId"] = detail, ["ReplaceQuery"] = query }.ToString()))["Result"];
            // Result is 1, because only the row inserted with a null Name matches.
            Assert.Equal("1", test("`Name` IS NULL"));
            Assert.StartsWith("Unknown column 'Town'", test("Town = 'x'"));
        }

        [Fact]
        public void DraftColumnsSwappedOrEditedWhileOneIsAddedAreSaved()
        {
            var (token, user) = LicensedUser();
            var id = (int)NewSegmen(token, user, "D01")["SegmenId"];
            SaveColumns(token, Get(token, $"odata/Segmen({id})"), user, "CIF", "Name");
            Func<JToken> columns = () => Get(token, $"odata/Segmen({id})/SegmenDetail?$orderby=Sequence")["value"];
            // save sends the given columns as they are, plus one new column with the next
            // Sequence.
            Func<JToken, string, HttpStatusCode> save = (kept, added) =>
            {
                var body = (JObject)Get(token, $"odata/Segmen({id})");
                body["SegmenDetail"] = new JArray(kept.Concat(new[] { new JObject { ["ColumnName"] = added, ["Length"] = 20, ["Sequence"] = kept.Count() + 1, ["Version"] = 0, ["CreatedBy"] = user["UserId"] } }));
                return Send(HttpMethod.Post, $"api/Segmen/SaveColumns?id={id}", token, body.ToString()).StatusCode;
            };

            // Name is dropped and City added in one save.
            Assert.Equal(HttpStatusCode.OK, save(new JArray(columns().Where(o => (string)o["ColumnName"] != "Name")), "City"));
            Assert.Equal(new[] { "OperasiData", "CIF", "City" }, columns().Select(o => (string)o["ColumnName"]));
            var edited = columns();
            // CIF's Length is raised to 30 in the same save that adds Gender.
            edited[1]["Length"] = 30;
            Assert.Equal(HttpStatusCode.OK, save(edited, "Gender"));
            // The default OperasiData column has Length 1, and the edited Length and both added
            // columns are kept.
            Assert.Equal(new[] { "OperasiData 1", "CIF 30", "City 20", "Gender 20" }, columns().Select(o => $"{o["ColumnName"]} {o["Length"]}"));
        }

        [Fact]
        public void NewDraftOfAPublishedSegmentKeepsTheConditionalsOfItsColumns()
        {
            var (token, user) = LicensedUser();
            var id = (int)NewSegmen(token, user, "D01")["SegmenId"];
            SaveColumns(token, Get(token, $"odata/Segmen({id})"), user, "CIF", "Name");
            Send(HttpMethod.Post, $"api/Segmen/Publish?id={id}", token);
            var name = Get(token, $"odata/Segmen({id})/SegmenDetail?$filter=ColumnName eq 'Name'")["value"][0]["SegmenDetailId"];
            // Operation 6 with details 1 and 2 is attached to Name after the publish.
            Send(HttpMethod.Post, "api/Validation/SaveConditional", token, new JObject { ["SegmenDetailId"] = name, ["OperationId"] = 6, ["Type"] = "Conditional", ["IsDefault"] = false,
                ["ConditionalDetail"] = new JArray(new JObject { ["OperationId"] = 1 }, new JObject { ["OperationId"] = 2 }) }.ToString());

            var body = (JObject)Get(token, $"odata/Segmen({id})");
            // Columns are sent back with their conditionals and conditional details expanded, plus
            // City without a Sequence.
            body["SegmenDetail"] = new JArray(Get(token, $"odata/Segmen({id})/SegmenDetail?$orderby=Sequence&$expand=Conditional($expand=ConditionalDetail)")["value"]
                .Concat(new[] { new JObject { ["ColumnName"] = "City", ["Length"] = 20, ["Version"] = 0 } }));
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, $"api/Segmen/SaveColumns?id={id}", token, body.ToString()).StatusCode);

            // In the draft (Version 0), Name still has its operation-6 conditional with details 1
            // and 2, and no other draft column has a conditional.
            Assert.Equal("Name 6 1,2", Scalar("SELECT GROUP_CONCAT(CONCAT_WS(' ', d.ColumnName, c.OperationId, (SELECT GROUP_CONCAT(x.OperationId ORDER BY x.OperationId) FROM ConditionalDetail x"
                + " WHERE x.ConditionalId = c.ConditionalId))) FROM SegmenDetail d JOIN Conditional c ON c.SegmenDetailId = d.SegmenDetailId WHERE d.SegmenId = @p0 AND d.Version = 0", id));
        }

        [Fact]
        public void MappingIsSavedWithoutTheDefaultColumnInDraftAndWhenPublished()
        {
            var (token, user) = LicensedUser();
            var segmen = NewSegmen(token, user, "D01");
            var id = (int)segmen["SegmenId"];
            // These columns have no source table, so nothing is mapped until map runs.
            segmen["SegmenDetail"] = new JArray(new[] { "CIF", "Name" }.Select((c, i) => new JObject { ["ColumnName"] = c, ["Length"] = 20, ["Sequence"] = i + 1, ["Version"] = 0, ["CreatedBy"] = user["UserId"] }));
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, $"api/Segmen/SaveColumns?id={id}", token, segmen.ToString()).StatusCode);
            // map maps one column to the same-named column of Customer, finding the column's id by
            // name in the current list.
            Func<string, HttpStatusCode> map = column =>
            {
                var mapping = (JObject)Get(token, $"odata/Segmen({id})");
                mapping["SegmenDetail"] = new JArray(new JObject { ["SegmenDetailId"] = Get(token, $"odata/Segmen({id})/SegmenDetail?$filter=ColumnName eq '{column}'")["value"][0]["SegmenDetailId"],
                    ["ColumnName"] = column, ["SourceTableName"] = "Customer", ["SourceColumnName"] = column });
                return Send(HttpMethod.Post, $"api/Segmen/SaveMapping?id={id}", token, mapping.ToString()).StatusCode;
            };

            Assert.Equal(HttpStatusCode.OK, map("CIF"));
            // Publish succeeds now that CIF is mapped.
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, $"api/Segmen/Publish?id={id}", token).StatusCode);
            Assert.Equal(HttpStatusCode.OK, map("Name"));
            // Among the Version 1 columns, only Name shows a source table.
            Assert.Equal("Name Customer", Scalar("SELECT GROUP_CONCAT(CONCAT_WS(' ', ColumnName, SourceTableName)) FROM SegmenDetail WHERE SegmenId = @p0 AND Version = 1 AND SourceTableName IS NOT NULL", id));
        }

        [Fact]
        public void SegmentsMadeAtOnceEachGetTheirDefaultColumn()
        {
            var (token, user) = LicensedUser();
            var period = Json(Send(HttpMethod.Post, "odata/ReportablePeriod", token, new JObject { ["Name"] = "Monthly", ["CreatedBy"] = user["UserId"] }.ToString()))["ReportablePeriodId"];

            // SendAtOnce sends all twelve creates together, with codes S01 to S12.
            var answers = SendAtOnce(HttpMethod.Post, "odata/Segmen", token, Enumerable.Range(1, 12).Select(i => new JObject
                { ["Code"] = $"S{i:00}", ["Name"] = $"S{i:00}", ["ReportablePeriodId"] = period, ["IsActive"] = true }.ToString()).ToArray());

            Assert.All(answers, o => Assert.Equal(HttpStatusCode.Created, o.StatusCode));
            // The company has twelve segments and, counted over all of them, twelve OperasiData
            // columns.
            Assert.Equal("12 12", Scalar("SELECT CONCAT_WS(' ', COUNT(DISTINCT s.SegmenId), COUNT(d.SegmenDetailId)) FROM Segmen s"
                + " LEFT JOIN SegmenDetail d ON d.SegmenId = s.SegmenId AND d.ColumnName = 'OperasiData' WHERE s.CompanyId = @p0", (int)user["CompanyId"]));
        }

        static (string, JToken) LicensedUser()
        {
            var token = Token(NewCompanyUser("50|Simple|20991231"), Password, "LOCAL");
            // Returns the new user's token and the User object from the profile, whose UserId and
            // CompanyId the tests reuse.
            return (token, Json(Send(HttpMethod.Get, "api/Account/Profile", token))["User"]);
        }

        static JToken NewSegmen(string token, JToken user, string code)
        {
            // Each call makes its own Monthly period, so segments in the same test get different
            // periods.
            var period = Json(Send(HttpMethod.Post, "odata/ReportablePeriod", token, new JObject { ["Name"] = "Monthly", ["CreatedBy"] = user["UserId"] }.ToString()));
            return Json(Send(HttpMethod.Post, "odata/Segmen", token, new JObject
                { ["Code"] = code, ["Name"] = code, ["ReportablePeriodId"] = period["ReportablePeriodId"], ["IsActive"] = true }.ToString()));
        }

        static JToken Get(string token, string url) => Json(Send(HttpMethod.Get, url, token));

        /// <summary>
        /// Saves the columns of the segment, the first two mapped to a source column, the first
        /// mandatory, after the default columns that the segment got when it was made (sent back
        /// as the columns screen shows them).
        /// </summary>
        static void SaveColumns(string token, JToken segmen, JToken user, params string[] columns)
        {
            // Works on a copy, so the caller's segment JSON is left as it was.
            var body = (JObject)segmen.DeepClone();
            // Defaults are read for the Version held in the segment JSON, which is why callers
            // fetch the segment again after a publish.
            var defaults = Get(token, $"odata/SegmenDetail?$filter=SegmenId eq {segmen["SegmenId"]} and IsDefault eq true and Version eq {segmen["Version"]}")["value"];
            // New columns follow the defaults, so with one default CIF gets Sequence 2. The first
            // column is M and the rest O. Only the first two get a source: table debtor, with the
            // column name in lower case.
            body["SegmenDetail"] = new JArray(defaults.Concat(columns.Select((c, i) => new JObject
            {
                ["ColumnName"] = c, ["Length"] = 20, ["MCO"] = i == 0 ? "M" : "O", ["Sequence"] = defaults.Count() + i + 1, ["Version"] = 0, ["CreatedBy"] = user["UserId"],
                ["SourceTableName"] = i < 2 ? "debtor" : null, ["SourceColumnName"] = i < 2 ? c.ToLower() : null
            })));
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, $"api/Segmen/SaveColumns?id={segmen["SegmenId"]}", token, body.ToString()).StatusCode);
        }

        static string Columns(string table)
        {
            // Gives the table's column names in ordinal order, joined by commas, from the dbo
            // schema.
            return Scalar("SELECT GROUP_CONCAT(COLUMN_NAME ORDER BY ORDINAL_POSITION) FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = 'dbo' AND TABLE_NAME = @p0", table);
        }

    }
}
