/*
 * Runs integration tests of reference data and reporting-period files through the BackEnd helpers.
 * Files are first stored with Upload, and import endpoints later read them back by file name. Each
 * test logs in as a user made by NewCompanyUser with a key expiring in 2099. Where the API gives
 * no way to set up or inspect a value, the tests go straight to the database with Execute and
 * Scalar.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using static Selridex.Tests.BackEnd;

namespace Selridex.Tests
{
    /// <summary>
    /// Reference data (api/Reference, odata/Reference...) and reporting-period files
    /// (api/ReportingPeriodFile, odata/ReportablePeriod).
    /// </summary>
    public class ReferenceTests
    {
        /// <summary>
        /// Wraps the text as UTF-8 in a multipart part named "file" under the given file name, and
        /// fails the test unless storing it returns 200.
        /// </summary>
        static void Upload(string name, string text)
        {
            var form = new MultipartFormDataContent();
            form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(text)), "file", name);
            Assert.Equal(HttpStatusCode.OK, PostFile(name, form).StatusCode);
        }

        [Fact]
        public void ImportReplacesOlderPeriodsAndKeepsThemInHistory()
        {
            var token = Token(NewCompanyUser("0|Simple|20991231"), Password, "LOCAL");
            // A random hex name keeps the uploaded files of one run apart from those of earlier
            // runs.
            var name = Guid.NewGuid().ToString("N");
            // Both files have a pipe-separated header line, then rows. The first holds period
            // 2024-01-31 with IDR and M, and the second holds period 2024-02-29 with EUR.
            Upload(name + "-1.txt", "Period|Category|Code|Description|LJKCode|Description2\n2024-01-31|Currency|IDR|Rupiah|001|\n2024-01-31|Gender|M|Male||\n");
            Upload(name + "-2.txt", "Period|Category|Code|Description|LJKCode|Description2\n2024-02-29|Currency|EUR|Euro|003|Euro zone\n");

            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/Reference/Import?fileUrl=" + name + "-1.txt", token).StatusCode);
            // After the first import, the Gender category of 2024-01-31 holds the single row M
            // with description Male.
            var gender = Json(Send(HttpMethod.Get, "api/Reference/ListCategoryItem?period=2024-01-31&category=Gender&pageNumber=1&pageSize=5", token))["Content"].Single();
            Assert.Equal("Male", (string)gender["Description"]);
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/Reference/Import?fileUrl=" + name + "-2.txt", token).StatusCode);

            // Only the EUR row is listed, so the second import replaced both rows of the first.
            var current = Json(Send(HttpMethod.Get, "api/Reference/GetListAllCategory", token)).Single();
            Assert.Equal(new object[] { "EUR", "Euro zone", "003" }, new object[] { (string)current["Code"], (string)current["Description2"], (string)current["LJKCode"] });
            // The replaced IDR and M rows now sit in ReferenceHistory. Filtering on the company of
            // the Gender row keeps other companies' history out.
            var history = Json(Send(HttpMethod.Get, $"odata/ReferenceHistory?$filter=CompanyId eq {gender["CompanyId"]}&$orderby=Code", token))["value"];
            Assert.Equal(new[] { "IDR", "M" }, history.Select(o => (string)o["Code"]));
        }

        [Fact]
        public void ChangedReferencesKeepTheirCreationDateAndCompany()
        {
            var token = Token(NewCompanyUser("0|Simple|20991231"), Password, "LOCAL");
            var reference = (JObject)Json(Send(HttpMethod.Post, "odata/Reference", token, "{\"Category\":\"Country\",\"Code\":\"ID\",\"Description\":\"Indonesia\"}"));
            var id = (int)reference["ReferenceId"];
            // The creation date is backdated in the database so the test can tell whether the
            // later PUT overwrites it.
            Execute("UPDATE Reference SET CreatedDate = '2024-01-31' WHERE ReferenceId = @p0", id);
            // The create response carries an @odata.context annotation, which is removed before
            // the entity is sent back as the PUT body.
            reference.Remove("@odata.context");
            reference["Description"] = "Republic of Indonesia";

            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Put, $"odata/Reference({id})", token, reference.ToString()).StatusCode);
            // The PATCH tries to move the row to company 1.
            Assert.Equal(HttpStatusCode.NoContent, Send(new HttpMethod("PATCH"), $"odata/Reference({id})", token, "{\"CompanyId\":1}").StatusCode);
            // Expected: the PUT's description, the backdated date and the CompanyId from the
            // create response. So the PUT keeps CreatedDate and the PATCH leaves CompanyId
            // unchanged.
            Assert.Equal($"Republic of Indonesia 2024-01-31 {reference["CompanyId"]}", Scalar("SELECT CONCAT_WS(' ', Description, DATE(CreatedDate), CompanyId) FROM Reference WHERE ReferenceId = @p0", id));
        }

        [Fact]
        public void SavedReferencesAreListedPagedAndSearched()
        {
            var token = Token(NewCompanyUser("0|Simple|20991231"), Password, "LOCAL");
            // Five rows: Country ID and SG plus City JKT in 2024-01-31, City SBY in 2024-02-29,
            // and City BDG with no period. The first row asks for CompanyId 1.
            var saved = Send(HttpMethod.Post, "api/Reference/SaveReference", token, "[{\"Period\":\"2024-01-31\",\"Category\":\"Country\",\"Code\":\"ID\",\"Description\":\"Indonesia\",\"CompanyId\":1},"
                + "{\"Period\":\"2024-01-31\",\"Category\":\"Country\",\"Code\":\"SG\",\"Description\":\"Singapore\"},"
                + "{\"Period\":\"2024-01-31\",\"Category\":\"City\",\"Code\":\"JKT\",\"Description\":\"Jakarta\"},"
                + "{\"Period\":\"2024-02-29\",\"Category\":\"City\",\"Code\":\"SBY\",\"Description\":\"Surabaya\"},"
                + "{\"Category\":\"City\",\"Code\":\"BDG\",\"Description\":\"Bandung\"}]");
            Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
            // Local helper that prefixes api/Reference/ and uses this test's token.
            JToken Get(string url) => Json(Send(HttpMethod.Get, "api/Reference/" + url, token));

            // Periods come newest first, and the row saved without a period adds a trailing null.
            Assert.Equal(new DateTime?[] { new DateTime(2024, 2, 29), new DateTime(2024, 1, 31), null }, Get("ListPeriod").Select(o => (DateTime?)o));
            // The period-less row does not count toward the last period.
            Assert.Equal(new DateTime(2024, 2, 29), (DateTime)Get("GetLastPeriod"));
            // 2024-01-31 has two categories, Country and City. With a page size of 1 that makes
            // two pages, and page 2 holds one.
            var categories = Get("ListCategory?period=2024-01-31&pageNumber=2&pageSize=1");
            Assert.Equal(2, (int)categories["Paging"]["TotalPages"]);
            Assert.Single(categories["Content"]);
            var items = Get("ListCategoryItem?period=2024-01-31&category=Country&pageNumber=1&pageSize=5")["Content"];
            Assert.Equal(2, items.Count());
            // Both Country rows share one CompanyId that is not 1, so the CompanyId 1 sent with ID
            // was replaced by the user's company.
            Assert.True(items.All(o => (int)o["CompanyId"] == (int)items[1]["CompanyId"] && (int)o["CompanyId"] != 1));
            // SBY is in the other period, so only JKT is listed as a City of 2024-01-31.
            Assert.Equal("JKT", (string)Get("GetListReferenceByCategory?period=2024-01-31&category=City").Single()["Code"]);
            // A Code search for lowercase "b" in category "city" finds SBY. So the code and
            // category comparisons ignore case, and the period-less BDG is not searched.
            Assert.Equal("SBY", (string)Get("SearchReference?period=2024-02-29&categorySearch=Code&categoryReference=city&searchValue=b&pageNumber=1&pageSize=5")["data"]["Content"].Single()["Code"]);
            Assert.Equal(2, Get("GetListAllCategory").Count());
            // A Label search matches descriptions, so "SING" finds Singapore regardless of case.
            Assert.Equal("Singapore", (string)Get("SearchReference?period=2024-01-31&categorySearch=Label&categoryReference=country&searchValue=SING&pageNumber=1&pageSize=5")["data"]["Content"].Single()["Description"]);
            // A Category search with an empty categoryReference matches category names: "tr" fits
            // Country but not City. The answer comes in "category" rather than "data".
            Assert.Equal("Country", (string)Get("SearchReference?period=2024-01-31&categorySearch=Category&categoryReference=&searchValue=tr&pageNumber=1&pageSize=5")["category"]);
            var second = Get("SearchReference?period=2024-01-31&categorySearch=Label&categoryReference=country&searchValue=n&pageNumber=2&pageSize=1")["data"];
            // "n" matches both Indonesia and Singapore, and page 2 of size 1 holds Singapore.
            Assert.Equal("2 Singapore", $"{second["Paging"]["CurrentPage"]} {second["Content"].Single()["Description"]}");
            second = Get("SearchReference?period=2024-01-31&categorySearch=Category&categoryReference=&searchValue=c&pageNumber=2&pageSize=1")["data"];
            // "c" matches both categories. Page 2 holds City, and its content is a bare category
            // name, not an object.
            Assert.Equal("2 City", $"{second["Paging"]["CurrentPage"]} {second["Content"].Single()}");
        }

        /// <summary>
        /// Each row names an entity set, its key property, a create body, the field to change and
        /// the value for the final PATCH. The same create, PUT, PATCH and DELETE cycle runs for all
        /// five sets.
        /// </summary>
        [Theory]
        [InlineData("Reference", "ReferenceId", "{\"Period\":\"2024-01-31T00:00:00Z\",\"Category\":\"Country\",\"Code\":\"VN\",\"Description\":\"Vietnam\"}", "Description", "Viet Nam")]
        [InlineData("ReferenceHistory", "ReferenceHistoryId", "{\"Category\":\"Gender\",\"Code\":\"U\",\"ExpiredDate\":\"2024-01-31T00:00:00Z\"}", "Code", "X")]
        [InlineData("OtherReference", "OtherReferenceId", "{\"Code\":\"LJKCODE\",\"Formula\":\"600001\",\"IsActive\":true}", "Formula", "600002")]
        [InlineData("RegularExpression", "RegexId", "{\"Code\":\"^[0-9]+$\",\"Description\":\"Digits\"}", "Code", "^[0-9]{6}$")]
        [InlineData("ReportablePeriod", "ReportablePeriodId", "{\"Name\":\"Monthly\",\"IsDeleted\":false,\"CreatedDate\":\"2024-01-01T00:00:00Z\",\"CreatedBy\":1}", "Name", "Quarterly")]
        public void ODataSetsAreCreatedReplacedPatchedAndDeleted(string set, string key, string json, string field, string value)
        {
            var token = Token(NewCompanyUser("0|Simple|20991231"), Password, "LOCAL");
            var created = Send(HttpMethod.Post, "odata/" + set, token, json);
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            var entity = (JObject)Json(created);
            var id = (int)entity[key];
            entity.Remove("@odata.context");

            // The PUT sends back the whole created entity with only the chosen field set to "put".
            entity[field] = "put";
            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Put, $"odata/{set}({id})", token, entity.ToString()).StatusCode);
            Assert.Equal("put", (string)Json(Send(HttpMethod.Get, $"odata/{set}({id})", token))[field]);
            Assert.Equal(HttpStatusCode.NoContent, Send(new HttpMethod("PATCH"), $"odata/{set}({id})", token, new JObject { [field] = value }.ToString()).StatusCode);
            // The patched value is read back through a $filter on the key, which returns a list.
            Assert.Contains(Json(Send(HttpMethod.Get, $"odata/{set}?$filter={key} eq {id}", token))["value"], o => (string)o[field] == value);
            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Delete, $"odata/{set}({id})", token).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Get, $"odata/{set}({id})", token).StatusCode);
        }

        [Fact]
        public void ReportablePeriodLeadsToItsUsersAndSegments()
        {
            var token = Token(NewCompanyUser("0|Simple|20991231"), Password, "LOCAL");
            var id = (int)Json(Send(HttpMethod.Post, "odata/ReportablePeriod", token, "{\"Name\":\"Monthly\",\"IsDeleted\":false,\"CreatedDate\":\"2024-01-01T00:00:00Z\",\"CreatedBy\":1,\"ModifiedBy\":2}"))["ReportablePeriodId"];
            // Two segments are tied to the new period straight in the database, with one parameter
            // used in both rows.
            Execute("INSERT INTO Segmen (Code, ReportablePeriodId, IsPublished, Version, CompanyId, CreatedBy) VALUES ('D01', @p0, 0, 0, 1, 1), ('F01', @p0, 0, 0, 1, 1)", id);

            // User follows CreatedBy (1, admin) and User1 follows ModifiedBy (2, jdoe).
            Assert.Equal("admin", (string)Json(Send(HttpMethod.Get, $"odata/ReportablePeriod({id})/User", token))["UserName"]);
            Assert.Equal("jdoe", (string)Json(Send(HttpMethod.Get, $"odata/ReportablePeriod({id})/User1", token))["UserName"]);
            Assert.Equal(new[] { "D01", "F01" }, Json(Send(HttpMethod.Get, $"odata/ReportablePeriod({id})/Segmen", token))["value"].Select(o => (string)o["Code"]));
        }

        [Fact]
        public void PeriodFilesComeFromAListFileOrFromTextFiles()
        {
            var user = NewCompanyUser("0|Simple|20991231");
            var token = Token(user, Password, "LOCAL");
            // For example 4321 gives 432101, a yyyyMM-shaped period with month 01 that is unlikely
            // to match one left by an earlier run.
            var period = new Random().Next(3000, 9999) * 100 + 1;
            // The list file gives one row per segment with its file count and total row count.
            Upload(period + "-list.txt", $"Period|SegmenCode|LJKType|LJKCode|CountFile|TotalRowSegmen\n{period}|D01|0101|600001|2|1500\n{period}|F01|0101|600001|1|320\n");
            // Text files are named LJKType.LJKCode.period.segment, with a part number when a
            // segment is split. Each holds a header line starting with "H|" and then data rows.
            Upload($"0101.600001.{period}.D01.1.txt", "H|header\nrow 1\nrow 2\n");
            Upload($"0101.600001.{period}.D01.2.txt", "H|header\nrow 3\n");
            Upload($"0101.600001.{period}.K01.txt", "H|header\nrow 1\n");
            // isFile picks the source: true reads one list file, false reads a comma-separated
            // list of text files.
            var import = $"api/ReportingPeriodFile/SaveReportTablePeriodFile?processBy=0&fileName=";

            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, import + period + "-list.txt&isFile=true", token).StatusCode);
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, import + $"0101.600001.{period}.D01.1.txt,0101.600001.{period}.D01.2.txt,0101.600001.{period}.K01.txt&isFile=false", token).StatusCode);

            Assert.Contains(Json(Send(HttpMethod.Get, "api/ReportingPeriodFile/GetListPeriod", token)), o => (int)o["Period"] == period);
            var files = Json(Send(HttpMethod.Get, "api/ReportingPeriodFile/GetListDataReportingPeriodFile?period=" + period, token)).OrderBy(o => (string)o["SegmenCode"]);
            // D01 shows 2 files and 3 rows: the header lines are not counted, and the text files
            // replaced the list file's 2 and 1500. F01 keeps the list file's 1 and 320. K01, with
            // no part number, counts as 1 file with 1 row.
            Assert.Equal(new[] { "D01 2 3", "F01 1 320", "K01 1 1" }, files.Select(o => $"{o["SegmenCode"]} {o["CountFile"]} {o["TotalRowSegmen"]}"));
            // Every entry must be marked Imported with the importing user as User1.
            Assert.True(files.All(o => (string)o["ImportStatus"] == "Imported" && (string)o["User1"]["UserName"] == user));
        }
    }
}
