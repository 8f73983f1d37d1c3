/*
 * Exercises data sources, delimiters, file-name headers and templates through the HTTP API, mostly
 * as a user of a fresh company made by NewCompanyUser. Source connections reuse the server, port
 * and login parsed from the tests' own connection string, so the sample database on that server is
 * reachable. InsertSource posts a source under a unique name and finds its id again with an OData
 * filter on that name. Two tests send twelve requests at once through SendAtOnce to check that
 * overlapping writes each take effect. Template rows are shared by every company, so the template
 * tests delete what they add.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using MySqlConnector;
using Newtonsoft.Json.Linq;
using Xunit;
using static Selridex.Tests.BackEnd;

namespace Selridex.Tests
{
    /// <summary>
    /// Data sources (api/DataSource, odata/DataSource) on the sample source database that the
    /// start makes and on CSV files of the test's own; delimiters, file-name headers and the
    /// initial templates.
    /// </summary>
    public class DataSourceTests
    {
        /// <summary>
        /// Parsed once from the same DefaultConnection string that BackEnd uses, so every source
        /// below points at the test database server with its login.
        /// </summary>
        private static readonly MySqlConnectionStringBuilder Db =
            new MySqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString);
        /// <summary>
        /// Query-string prefix shared by ListDatabase and ListSchema; each call appends its own
        /// password, so a wrong one can be tried.
        /// </summary>
        private static readonly string Server = $"serverName={Db.Server}&port={Db.Port}&userName={Db.UserID}";

        private static JToken Get(string url, string token) => Json(Send(HttpMethod.Get, url, token));

        /// <summary>
        /// The name is "s" plus 32 hex digits, so the OData filter on it matches just this row.
        /// Taking value[0] fails the test if the insert left no row visible to this token.
        /// </summary>
        private static int InsertSource(string token, JObject source)
        {
            source["Name"] = "s" + Guid.NewGuid().ToString("N");
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/DataSource/InsertDataSource", token, source.ToString()).StatusCode);
            return (int)Get($"odata/DataSource?$filter=Name eq '{source["Name"]}'", token)["value"][0]["DataSourceId"];
        }

        /// <summary>
        /// Oracle sources carry the database name in ServiceName_SID, other types in DatabaseName.
        /// The plain password goes in PasswordText, and the assertions below compare it with what
        /// the API returns.
        /// </summary>
        private static JObject SampleSource(string type) => new JObject
        {
            ["Type"] = type, ["ServerName"] = Db.Server, ["Port"] = Db.Port, ["UserName"] = Db.UserID,
            [type == "ORACLE" ? "ServiceName_SID" : "DatabaseName"] = "sample", ["PasswordText"] = Db.Password
        };

        [Fact]
        public void StoredPasswordsAreEncryptedAndGivenBack()
        {
            var token = Token(NewCompanyUser("0|Simple|20991231"), Password, "LOCAL");
            var id = InsertSource(token, SampleSource("SQLSERVER"));

            // The stored Password read through OData must differ from the plain text, while
            // GetDecryptDataSource must return the plain text again.
            Assert.NotEqual(Db.Password, (string)Get($"odata/DataSource({id})", token)["Password"]);
            Assert.Equal(Db.Password, (string)Get($"api/DataSource/GetDecryptDataSource?dataSourceId={id}", token));

            // The update switches the type to ORACLE and sets a new password. LinkServer is then
            // "ORACLE_" plus the id, e.g. "ORACLE_42" for source 42.
            var update = SampleSource("ORACLE");
            update["DataSourceId"] = id;
            update["PasswordText"] = "Changed#1";
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/DataSource/UpdateDataSource", token, update.ToString()).StatusCode);
            Assert.Equal("Changed#1", (string)Get($"api/DataSource/GetDecryptDataSource?dataSourceId={id}", token));
            Assert.Equal("ORACLE_" + id, (string)Get($"odata/DataSource({id})", token)["LinkServer"]);
        }

        [Fact]
        public void UsersOfTheUserRoleNeitherReadSourcePasswordsNorChangeDelimiters()
        {
            var admin = Token(NewCompanyUser("0|Simple|20991231"), Password, "LOCAL");
            // roleId 3 gives this user another role than the default 1. With privileges left true,
            // its group still holds every access name, so the 401 answers below come from the role
            // alone.
            var token = Token(NewCompanyUser("0|Simple|20991231", roleId: 3), Password, "LOCAL");
            var id = InsertSource(admin, SampleSource("SQLSERVER"));
            // The admin makes the delimiter, so the refused PUT, PATCH and DELETE below target a
            // row that exists.
            var delimiterId = (int)Json(Send(HttpMethod.Post, "odata/Delimiter", admin, "{\"Code\":\"|\"}"))["DelimiterId"];

            Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Get, $"api/DataSource/GetDecryptDataSource?dataSourceId={id}", token).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Post, "odata/Delimiter", token, "{\"Code\":\";\"}").StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Put, $"odata/Delimiter({delimiterId})", token, $"{{\"DelimiterId\":{delimiterId},\"Code\":\";\"}}").StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Send(new HttpMethod("PATCH"), $"odata/Delimiter({delimiterId})", token, "{\"Code\":\";\"}").StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Delete, $"odata/Delimiter({delimiterId})", token).StatusCode);
            // Read straight from the database: the code is still "|", so none of the refused
            // writes changed it.
            Assert.Equal("|", Scalar("SELECT Code FROM Delimiter WHERE DelimiterId = @p0", delimiterId));
        }

        [Fact]
        public void DeletingASourceUnmapsItsColumnsAndUnpublishesTheirSegments()
        {
            var user = NewCompanyUser("0|Simple|20991231");
            var token = Token(user, Password, "LOCAL");
            // Posted directly to odata/DataSource without a password. The LinkServer check shows
            // that this insert path also sets "ORACLE_" plus the id.
            var created = Json(Send(HttpMethod.Post, "odata/DataSource", token,
                "{\"Type\":\"ORACLE\",\"Name\":\"ora\",\"ServiceName_SID\":\"sample\",\"IsDeleted\":false}"));
            var id = (int)created["DataSourceId"];
            Assert.Equal("ORACLE_" + id, (string)Get($"odata/DataSource({id})", token)["LinkServer"]);
            // Rows are added by SQL: a reportable period named after the user, a published segment
            // of the user's company in that period, and a detail mapping CIF to Customer.CIF of
            // this source. Because both the period and the segment carry the user name, each
            // INSERT ... SELECT finds the row made before it.
            Execute("INSERT INTO ReportablePeriod (Name, IsDeleted, CreatedDate, CreatedBy) SELECT @p0, 0, NOW(), UserId FROM User WHERE UserName = @p0", user);
            Execute("INSERT INTO Segmen (Name, Code, ReportablePeriodId, IsPublished, Version, CompanyId, CreatedBy) SELECT @p0, 'S1', p.ReportablePeriodId, 1, 1, u.CompanyId, u.UserId"
                + " FROM User u JOIN ReportablePeriod p ON p.Name = u.UserName WHERE u.UserName = @p0", user);
            Execute("INSERT INTO SegmenDetail (SegmenId, ColumnName, Version, DataSourceId, SourceTableName, SourceColumnName, IsReplaceActive, CreatedBy)"
                + " SELECT SegmenId, 'CIF', 1, @p1, 'Customer', 'CIF', 1, CreatedBy FROM Segmen WHERE Name = @p0", user, id);
            // The segment id is found through OData, so the check also requires the new user to
            // see the segment.
            var segmenId = (int)Get($"odata/Segmen?$filter=Name eq '{user}'", token)["value"][0]["SegmenId"];

            // Deleting answers 204, but the source is only flagged IsDeleted and can still be
            // read. Its segment loses IsPublished, and the detail loses its source and source
            // column and drops to Version 0.
            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Delete, $"odata/DataSource({id})", token).StatusCode);

            Assert.True((bool)Get($"odata/DataSource({id})", token)["IsDeleted"]);
            Assert.False((bool)Get($"odata/Segmen({segmenId})", token)["IsPublished"]);
            var detail = Get($"odata/Segmen({segmenId})/SegmenDetail", token)["value"][0];
            Assert.Equal(JTokenType.Null, detail["DataSourceId"].Type);
            Assert.Equal(JTokenType.Null, detail["SourceColumnName"].Type);
            Assert.Equal(0, (int)detail["Version"]);
        }

        [Fact]
        public void SourcesDeletedAtOnceAreEachDeleted()
        {
            var token = Token(NewCompanyUser("0|Simple|20991231"), Password, "LOCAL");
            // Twelve sources are inserted one after another. Then twelve UpdateDataSource bodies,
            // each setting IsDeleted on its own id, are sent at once, and every source must end up
            // deleted.
            var ids = Enumerable.Range(0, 12).Select(i => InsertSource(token, new JObject { ["Type"] = "SQLSERVER" })).ToList();

            var answers = SendAtOnce(HttpMethod.Post, "api/DataSource/UpdateDataSource", token, ids.Select(id => new JObject { ["DataSourceId"] = id, ["Type"] = "SQLSERVER", ["IsDeleted"] = true }.ToString()).ToArray());

            Assert.All(answers, o => Assert.Equal(HttpStatusCode.OK, o.StatusCode));
            Assert.All(ids, id => Assert.True((bool)Get($"odata/DataSource({id})", token)["IsDeleted"]));
        }

        [Fact]
        public void SourceDatabasesAreExplored()
        {
            var token = Token(NewCompanyUser("0|Simple|20991231"), Password, "LOCAL");

            // With a wrong password ListDatabase answers an empty JSON list rather than an error
            // body. ListSchema on sample lists exactly "sample".
            Assert.Contains("sample", Get($"api/DataSource/ListDatabase?{Server}&password={Db.Password}", token).Values<string>());
            Assert.Empty(Get($"api/DataSource/ListDatabase?{Server}&password=wrong", token));
            Assert.Equal(new[] { "sample" }, Get($"api/DataSource/ListSchema?{Server}&password={Db.Password}&databaseName=sample", token).Values<string>());

            var id = InsertSource(token, SampleSource("SQLSERVER"));
            // Tables and columns are compared in order, so the Customer columns must come back in
            // the sequence CIF, Name, BirthDate, City.
            Assert.Equal(new[] { "Account", "Customer" }, Get($"api/DataSource/ListTable?dataSourceId={id}", token).Values<string>());
            Assert.Equal(new[] { "CIF", "Name", "BirthDate", "City" }, Get($"api/DataSource/ListColumn?dataSourceId={id}&tableName=Customer", token).Values<string>());
        }

        [Fact]
        public void ConnectionTestsAnswerOneOrZero()
        {
            var token = Token(NewCompanyUser("0|Simple|20991231"), Password, "LOCAL");
            // One body carries both ServerName and HostName plus ServiceName, so the same builder
            // serves both the SqlServer and the Oracle test. The answer is a bare integer: 1 when
            // the connection works, 0 when it fails.
            Func<string, string, string, int> test = (type, password, database) => (int)Json(Send(HttpMethod.Post, "api/DataSource/TestConnection" + type, token,
                new JObject { ["ServerName"] = Db.Server, ["HostName"] = Db.Server, ["Port"] = Db.Port, ["UserName"] = Db.UserID, ["Password"] = password, ["ServiceName"] = database }.ToString()));

            Assert.Equal(1, test("SqlServer", Db.Password, null));
            Assert.Equal(0, test("SqlServer", "wrong", null));
            Assert.Equal(1, test("Oracle", Db.Password, "sample"));
            // For Oracle the database name decides: the right password with a missing database
            // still answers 0.
            Assert.Equal(0, test("Oracle", Db.Password, "missing"));
        }

        [Fact]
        public void CsvFilesAreReadWithTheirDelimiterAndFirstRow()
        {
            var token = Token(NewCompanyUser("0|Simple|20991231"), Password, "LOCAL");
            // A randomly named folder under the temp path. Each file has a title line, then a
            // header row, with "|" between fields and "\n" line ends.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(folder, "debtor.txt"), "Debtors of 202401\nCIF|Name\nC1|Ana\nC2|Budi\n");
            File.WriteAllText(Path.Combine(folder, "facility.txt"), "Facilities\nNo|CIF\n");
            var delimiterId = (int)Json(Send(HttpMethod.Post, "odata/Delimiter", token, "{\"Code\":\"|\"}"))["DelimiterId"];

            // TestConnectionCsv lists the folder's file names; for a folder that does not exist it
            // answers JSON null.
            Assert.Equal(new[] { "debtor.txt", "facility.txt" }, Json(Send(HttpMethod.Post, "api/DataSource/TestConnectionCsv", token,
                new JObject { ["FilePath"] = folder }.ToString())).Values<string>());
            Assert.Equal(JTokenType.Null, Json(Send(HttpMethod.Post, "api/DataSource/TestConnectionCsv", token,
                new JObject { ["FilePath"] = folder + "/missing" }.ToString())).Type);
            // firstRow=2 skips the title line. Row 2 "CIF|Name" becomes the columns, "C1|Ana" is
            // Data[0] and "C2|Budi" is Data[1].
            var sample = Get($"api/DataSource/ViewDataCsv?filePath={folder}/debtor.txt&delimiterId={delimiterId}&firstRow=2", token);
            Assert.Equal(new[] { "CIF", "Name" }, sample["Column"].Values<string>());
            Assert.Equal(new[] { "C2", "Budi" }, sample["Data"][1].Values<string>());
            // With an empty delimiterId the header row "CIF|Name" is not split, so exactly one
            // column comes back.
            Assert.Single(Get($"api/DataSource/ViewDataCsv?filePath={folder}/debtor.txt&delimiterId=&firstRow=2", token)["Column"]);

            // A CSV source over the same folder: ListTable gives the two files, and ListColumn
            // reads facility.txt's header from row 2 as "No", "CIF".
            var id = InsertSource(token, new JObject { ["Type"] = "CSV", ["Path"] = folder, ["DelimiterId"] = delimiterId, ["FirstRow"] = 2 });
            Assert.Equal(2, Get($"api/DataSource/ListTable?dataSourceId={id}", token).Count());
            Assert.Equal(new[] { "No", "CIF" }, Get($"api/DataSource/ListColumn?dataSourceId={id}&tableName=facility.txt", token).Values<string>());
            Directory.Delete(folder, true);
        }

        [Fact]
        public void TemplateDelimitersKeepTheirCode()
        {
            var token = Token(NewCompanyUser("0|Simple|20991231"), Password, "LOCAL");
            // A PUT whose body id matches answers 204. A body id of id + 1 answers 400 and leaves
            // the code ",". PATCH then sets "#".
            var id = (int)Json(Send(HttpMethod.Post, "odata/InitialDelimiter", token, "{\"Code\":\";\"}"))["InitialDelimiterId"];

            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Put, $"odata/InitialDelimiter({id})", token, $"{{\"InitialDelimiterId\":{id},\"Code\":\",\"}}").StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, Send(HttpMethod.Put, $"odata/InitialDelimiter({id})", token, $"{{\"InitialDelimiterId\":{id + 1},\"Code\":\",\"}}").StatusCode);
            Assert.Equal(",", (string)Get($"odata/InitialDelimiter({id})", token)["Code"]);
            Assert.Equal(HttpStatusCode.NoContent, Send(new HttpMethod("PATCH"), $"odata/InitialDelimiter({id})", token, "{\"Code\":\"#\"}").StatusCode);
            // Ordered by id, the list holds one earlier row with code "|" followed by this one.
            Assert.Equal(new[] { "|", "#" }, Get("odata/InitialDelimiter?$orderby=InitialDelimiterId", token)["value"].Select(o => (string)o["Code"]));
            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Delete, $"odata/InitialDelimiter({id})", token).StatusCode);
            // A second DELETE of the same id answers 404, so the first one removed the row.
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Delete, $"odata/InitialDelimiter({id})", token).StatusCode);
        }

        [Fact]
        public void HeadersAndTemplatesKeepTheirDetailsInOrder()
        {
            var token = Token(NewCompanyUser("0|Simple|20991231"), Password, "LOCAL");
            // Empty header rows are made through OData and get their details from SaveHeader and
            // InitialSaveHeader with id=0.
            var header = (int)Json(Send(HttpMethod.Post, "odata/FileNameHeader", token, "{}"))["FileNameHeaderId"];
            var initialHeader = (int)Json(Send(HttpMethod.Post, "odata/InitialFileNameHeader", token, "{}"))["InitialFileNameHeaderId"];
            // Shared JSON fragment, used both to create the template and inside the
            // InitialSaveColumns body.
            var template = "\"Code\":\"T01\",\"Name\":\"Template\",\"ReportablePeriodId\":1";
            var initialSegmen = (int)Json(Send(HttpMethod.Post, "odata/InitialSegmen", token, "{" + template + "}"))["InitialSegmenId"];

            // The first detail posts Order 7 and the second none, yet both read back as 1 and 2,
            // so details are numbered by their position in the array.
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/Segmen/SaveHeader?id=0", token,
                $"{{\"FileNameHeaderId\":{header},\"FileNameHeaderDetail\":[{{\"FileNameHeaderId\":{header},\"Order\":7}},{{\"FileNameHeaderId\":{header}}}]}}").StatusCode);
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/Segmen/InitialSaveHeader?id=0", token,
                $"{{\"InitialFileNameHeaderId\":{initialHeader},\"InitialFileNameHeaderDetail\":[{{\"InitialFileNameHeaderId\":{initialHeader}}},{{\"InitialFileNameHeaderId\":{initialHeader}}}]}}").StatusCode);
            // Three columns posted in this order must come back with Sequence 1, 2 and 3 and their
            // type, length and MCO unchanged.
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/Segmen/InitialSaveColumns?id=0", token, $"{{\"InitialSegmenId\":{initialSegmen},{template},\"InitialSegmenDetail\":["
                + "{\"ColumnName\":\"CIF\",\"ColumnType\":\"Character\",\"Length\":20,\"MCO\":\"M\"},{\"ColumnName\":\"Amount\",\"ColumnType\":\"Numeric\",\"Length\":18,\"MCO\":\"M\"},"
                + "{\"ColumnName\":\"Start\",\"ColumnType\":\"Date\",\"Length\":8,\"MCO\":\"O\"}]}").StatusCode);
            // The seeded template saved as it stands: its last column's conditional and detail are replaced.
            var seeded = (JObject)Get("odata/InitialSegmen(1)", token);
            // The OData annotation is removed so the posted body is a plain entity. Its details
            // are the seeded ones, in Sequence order and limited to four fields.
            seeded.Remove("@odata.context");
            seeded["InitialSegmenDetail"] = Get("odata/InitialSegmenDetail?$filter=InitialSegmenId eq 1&$orderby=Sequence&$select=ColumnName,ColumnType,Length,MCO", token)["value"];
            // The last column gets one conditional holding one empty detail. The check below then
            // expects the conditional details, joined to their conditional and column, to
            // concatenate to exactly "Currency".
            seeded["InitialSegmenDetail"].Last["InitialConditional"] = JArray.Parse("[{\"InitialConditionalDetail\":[{}]}]");
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/Segmen/InitialSaveColumns?id=1", token, seeded.ToString()).StatusCode);
            // A body of JSON null answers 404.
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Post, "api/Segmen/InitialSaveHeader?id=0", token, "null").StatusCode);

            Assert.Equal(new[] { 1, 2 }, Get($"odata/FileNameHeader({header})/FileNameHeaderDetail?$orderby=Order", token)["value"].Select(o => (int)o["Order"]));
            Assert.Equal(new[] { 1, 2 }, Get($"odata/InitialFileNameHeader({initialHeader})/InitialFileNameHeaderDetail?$orderby=Order", token)["value"].Select(o => (int)o["Order"]));
            Assert.Equal(new[] { "1 CIF Character 20 M", "2 Amount Numeric 18 M", "3 Start Date 8 O" }, Get($"odata/InitialSegmenDetail?$filter=InitialSegmenId eq {initialSegmen}&$orderby=Sequence", token)["value"]
                .Select(o => $"{o["Sequence"]} {o["ColumnName"]} {o["ColumnType"]} {o["Length"]} {o["MCO"]}"));
            var saved = Get($"odata/InitialSegmen({initialSegmen})", token);
            Assert.Equal("T01 Template 1", $"{saved["Code"]} {saved["Name"]} {saved["ReportablePeriodId"]}");
            Assert.Equal("Currency", Scalar("SELECT GROUP_CONCAT(ColumnName) FROM InitialConditionalDetail JOIN InitialConditional USING (InitialConditionalId) JOIN InitialSegmenDetail USING (InitialSegmenDetailId)"));
            // The templates are every company's: the next new company must not copy these.
            Execute("DELETE FROM InitialSegmenDetail WHERE InitialSegmenId = @p0; DELETE FROM InitialSegmen WHERE InitialSegmenId = @p0;"
                + " DELETE FROM InitialFileNameHeaderDetail WHERE InitialFileNameHeaderId = @p1; DELETE FROM InitialFileNameHeader WHERE InitialFileNameHeaderId = @p1", initialSegmen, initialHeader);
        }

        [Fact]
        public void TemplatesSavedAtOnceKeepTheirOwnColumns()
        {
            var token = Token(NewCompanyUser("0|Simple|20991231"), Password, "LOCAL");
            // Twelve templates are created one by one. Then InitialSaveColumns runs for all of
            // them at once, each with its own columns A{id} and B{id}.
            var ids = Enumerable.Range(0, 12).Select(i => (int)Json(Send(HttpMethod.Post, "odata/InitialSegmen", token, "{\"Code\":\"T01\",\"Name\":\"Template\",\"ReportablePeriodId\":1}"))["InitialSegmenId"]).ToList();
            try
            {
                var answers = SendAtOnce(HttpMethod.Post, "api/Segmen/InitialSaveColumns?id=0", token, ids.Select(id =>
                    $"{{\"InitialSegmenId\":{id},\"Code\":\"T01\",\"Name\":\"Template\",\"ReportablePeriodId\":1,\"InitialSegmenDetail\":[{{\"ColumnName\":\"A{id}\"}},{{\"ColumnName\":\"B{id}\"}}]}}").ToArray());

                Assert.All(answers, o => Assert.Equal(HttpStatusCode.OK, o.StatusCode));
                // For id 57, for example, the template must read back "A57,B57" in Sequence order,
                // so no request's columns landed on another template. The finally block removes
                // the templates even when an assertion fails.
                Assert.All(ids, id => Assert.Equal($"A{id},B{id}", Scalar("SELECT GROUP_CONCAT(ColumnName ORDER BY Sequence) FROM InitialSegmenDetail WHERE InitialSegmenId = @p0", id)));
            }
            finally
            {
                // The templates are every company's: the next new company must not copy these.
                foreach (var id in ids)
                    Execute("DELETE FROM InitialSegmenDetail WHERE InitialSegmenId = @p0; DELETE FROM InitialSegmen WHERE InitialSegmenId = @p0", id);
            }
        }
    }
}
