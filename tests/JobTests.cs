/*
 * Each test calls Segments to get a fresh company: a user and token, a temporary folder holding
 * Account.csv, the company's notification row, a database source and a CSV source, and two
 * published segments fed from them. The tests then drive manual feeds, generation, scheduled jobs
 * and the job queue through the API. They check outcomes with SQL against the
 * Report_{company}_{code} tables, SegmenFeedingHistory, JobMonitoring and the JobNotification
 * counters, which reach 0 again when a run ends.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using MySqlConnector;
using Newtonsoft.Json.Linq;
using Xunit;
using static Selridex.Tests.BackEnd;

namespace Selridex.Tests
{
    /// <summary>
    /// Jobs and feeding (api/Job, odata/Job) on two published segments of the test's own company:
    /// CUS fed from the sample source database's Customer table, ACC from a CSV file.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Serves both the direct SQL of the tests and the server and credentials of the database
        /// source created in Segments.
        /// </summary>
        private static readonly string Connection = ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString;
        /// <summary>
        /// The period that DatabaseTests records as fed, so that the period lock of
        /// GenerateDataReport lets it through whichever test ran first.
        /// </summary>
        private const int Period = 209912;

        /// <summary>
        /// Carries one test's token, CSV folder, company id and the ids of its CUS and ACC
        /// segments.
        /// </summary>
        private class Company
        {
            public string Token, Folder;
            public int Id, Customer, Account;
        }

        private static Company Segments()
        {
            var token = Token(NewCompanyUser("50|Simple|20991231"), Password, "LOCAL");
            var user = Json(Send(HttpMethod.Get, "api/Account/Profile", token))["User"];
            // A new GUID-named folder under the temp path, so each test's CSV source reads its own
            // file.
            var company = new Company { Token = token, Id = (int)user["CompanyId"], Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName };
            // A header and two rows, so the ACC feed yields A1|A2.
            File.WriteAllText(Path.Combine(company.Folder, "Account.csv"), "AccountNo,CIF,Balance\nA1,C0001,1500.00\nA2,C0002,250.00\n");
            // All counters start at 0; the tests read them back through Counter.
            Execute("INSERT INTO `APP`.`JobNotification` (JobFeedingCount, JobFileExcelCount, JobFileTextCount, JobFileExcelErrorCount, JobValidationCount,"
                + " JobGenerateCount, JobUploadExcelCount, JobArchiveCount, CompanyId) VALUES (0, 0, 0, 0, 0, 0, 0, 0, @p0)", company.Id);
            var db = new MySqlConnectionStringBuilder(Connection);
            // Reuses the server, port and credentials of DefaultConnection, pointing at the sample
            // database whose Customer table feeds CUS.
            var source = Source(token, new JObject { ["Type"] = "SQLSERVER", ["ServerName"] = db.Server, ["Port"] = db.Port, ["UserName"] = db.UserID, ["PasswordText"] = db.Password, ["DatabaseName"] = "sample" });
            var csv = Source(token, new JObject { ["Type"] = "CSV", ["Path"] = company.Folder, ["FirstRow"] = 1 });
            var period = (int)Json(Send(HttpMethod.Post, "odata/ReportablePeriod", token, new JObject { ["Name"] = "Monthly", ["CreatedBy"] = user["UserId"] }.ToString()))["ReportablePeriodId"];
            company.Customer = Segment(token, user, period, "CUS", source, "Customer", "CIF", "Name", "BirthDate");
            company.Account = Segment(token, user, period, "ACC", csv, "Account.csv", "AccountNo", "CIF", "Balance");
            return company;
        }

        /// <summary>
        /// Gives the source a unique name, then looks its id up by that name, because the insert
        /// response is not read.
        /// </summary>
        private static int Source(string token, JObject source)
        {
            source["Name"] = "s" + Guid.NewGuid().ToString("N");
            Send(HttpMethod.Post, "api/DataSource/InsertDataSource", token, source.ToString());
            return (int)Json(Send(HttpMethod.Get, $"odata/DataSource?$filter=Name eq '{source["Name"]}'", token))["value"][0]["DataSourceId"];
        }

        /// <summary>
        /// A published segment whose columns (the first its primary key) are mapped to the
        /// source's columns of the same names.
        /// </summary>
        private static int Segment(string token, JToken user, int period, string code, int source, string table, params string[] columns)
        {
            // Unlike Fed in ExportTests, no default columns are added: the listed columns are
            // numbered from 1, the first is the primary key, all are mandatory, and only BirthDate
            // is a Date.
            var segmen = Json(Send(HttpMethod.Post, "odata/Segmen", token, new JObject { ["Code"] = code, ["Name"] = code, ["ReportablePeriodId"] = period, ["IsActive"] = true }.ToString()));
            segmen["SegmenDetail"] = new JArray(columns.Select((c, i) => new JObject
            {
                ["ColumnName"] = c, ["ColumnType"] = c == "BirthDate" ? "Date" : "Character", ["Length"] = 20, ["IsPrimaryKey"] = i == 0, ["MCO"] = "M",
                ["Sequence"] = i + 1, ["Version"] = 0, ["CreatedBy"] = user["UserId"], ["DataSourceId"] = source, ["SourceTableName"] = table, ["SourceColumnName"] = c
            }));
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, $"api/Segmen/SaveColumns?id={segmen["SegmenId"]}", token, segmen.ToString()).StatusCode);
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, $"api/Segmen/Publish?id={segmen["SegmenId"]}", token).StatusCode);
            return (int)segmen["SegmenId"];
        }


        /// <summary>
        /// The column values in Id order, joined by '|', for example A1|A2.
        /// </summary>
        private static string Rows(Company company, string code, string column)
        {
            return Scalar($"SELECT GROUP_CONCAT(`{column}` ORDER BY Id SEPARATOR '|') FROM `Report_{company.Id}_{code}`");
        }

        /// <summary>
        /// The counter name is placed into the SQL as a column name, so it must be a column of
        /// JobNotification.
        /// </summary>
        private static string Counter(Company company, string counter)
        {
            return Scalar($"SELECT {counter} FROM `APP`.`JobNotification` WHERE CompanyId = @p0", company.Id);
        }

        [Fact]
        public void FeedingFillsThePeriodWhileItsCounterIsUp()
        {
            var company = Segments();
            using (var connection = new MySqlConnection(Connection))
            {
                connection.Open();
                // A write lock on a separate connection blocks the feed partway, so its
                // in-progress state can be seen.
                new MySqlCommand($"LOCK TABLES `Report_{company.Id}_CUS` WRITE", connection).ExecuteNonQuery();
                var request = new HttpRequestMessage(HttpMethod.Post, $"api/Job/FeedingDataManual?segmenId={company.Customer}&period=");
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", company.Token);
                // Not awaited here: the request runs while the table stays locked.
                var feeding = Client.SendAsync(request);
                // Polls up to 100 times, 100 ms apart (about 10 seconds), for the counter to go
                // up.
                for (var i = 0; i < 100 && Counter(company, "JobFeedingCount") != "1"; i++)
                    Thread.Sleep(100);
                Assert.Equal("Running", Scalar("SELECT FeedingStatus FROM SegmenFeedingHistory WHERE SegmenId = @p0", company.Customer));
                new MySqlCommand("UNLOCK TABLES", connection).ExecuteNonQuery();
                // Unlocking lets the feed finish; Result waits for the response.
                Assert.Equal(HttpStatusCode.OK, feeding.Result.StatusCode);
            }
            Assert.Equal("0", Counter(company, "JobFeedingCount"));
            Assert.Equal("Ana Putri|Budi Santoso|Citra Dewi", Rows(company, "CUS", "Name"));

            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, $"api/Job/MultipleFeedingDataManual?segmenIds={company.Customer},{company.Account}&period=", company.Token).StatusCode);
            Assert.Equal("A1|A2", Rows(company, "ACC", "AccountNo"));
            // Success, 3 source rows, data version 1 and the report table used.
            Assert.Equal("Success 3 1 Report_" + company.Id + "_CUS", Scalar("SELECT CONCAT_WS(' ', FeedingStatus, TotalRowSource, VersionUsed, TableUsed) FROM SegmenFeedingHistory WHERE SegmenId = @p0", company.Customer));
            // Each of the 3 fed rows is also copied into the version table under version 1.
            Assert.Equal("3", Scalar("SELECT COUNT(*) FROM `Report_" + company.Id + "_CUS_Version` WHERE Version = 1"));

            // The repository copy of a new period fails: the feed fails and leaves another feed's counter.
            Execute($"DROP TABLE `Report_{company.Id}_CUS_RepositoryPrevious`; UPDATE `APP`.`JobNotification` SET JobFeedingCount = 1 WHERE CompanyId = @p0", company.Id);
            Send(HttpMethod.Post, $"api/Job/FeedingDataManual?segmenId={company.Customer}&period={Period}", company.Token);
            Assert.Equal("Failed 1", Scalar("SELECT FeedingStatus FROM SegmenFeedingHistory WHERE SegmenId = @p0 AND Period = @p1", company.Customer, Period) + " " + Counter(company, "JobFeedingCount"));

            // An unknown segment still answers 200; the error goes only to TransactionLog. The
            // message is the one .NET gives when First or Single finds no elements.
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/Job/MultipleFeedingDataManual?segmenIds=999999&period=", company.Token).StatusCode);
            // The subquery must return one user, which holds because the company has only the user
            // made by Segments.
            Assert.Equal("Sequence contains no elements", Scalar("SELECT ErrorMessage FROM TransactionLog WHERE Module = 'Feeding' AND Evidence LIKE 'SegmenId 999999,%' AND ProcessBy = (SELECT UserId FROM User WHERE CompanyId = @p0)", company.Id));
        }

        [Fact]
        public void FeedingListAndHistoryShowTheFeedAndItsError()
        {
            var company = Segments();
            Send(HttpMethod.Post, $"api/Job/MultipleFeedingDataManual?segmenIds={company.Customer},{company.Account}&period={Period}", company.Token);
            // With the CSV gone, the second ACC feed fails with a no-file message.
            File.Delete(Path.Combine(company.Folder, "Account.csv"));
            Send(HttpMethod.Post, $"api/Job/FeedingDataManual?segmenId={company.Account}&period={Period}", company.Token);

            // Page size 1 spreads the two segments over two pages: CUS succeeded on the first and
            // ACC failed on the second.
            var list = Json(Send(HttpMethod.Get, "api/Job/ListDataFeeding?pageNumber=1&pageSize=1", company.Token));
            Assert.Equal(2, (int)list["Paging"]["TotalPages"]);
            Assert.Equal("CUS Success", list["Content"][0]["SegmenCode"] + " " + list["Content"][0]["Status"]);
            var failed = Json(Send(HttpMethod.Get, "api/Job/ListDataFeeding?pageNumber=2&pageSize=1", company.Token))["Content"][0];
            Assert.Equal("Failed", (string)failed["Status"]);
            Assert.StartsWith("There is no file", (string)failed["Message"]);
            // The failed feed left the rows of the earlier ACC feed in place.
            Assert.Equal("A1|A2", Rows(company, "ACC", "AccountNo"));

            Assert.Contains(Json(Send(HttpMethod.Get, "api/Segmen/GetListSegmenFeedingHistory", company.Token)), o => (int?)o["SegmenId"] == company.Account);
            // 209912 is split into year 2099 and month 12; the history shows the 3 Customer rows.
            Assert.Equal(3, (int)Json(Send(HttpMethod.Get, $"api/Segmen/GetSegmenFeedingHistory?segmenId={company.Customer}&year={Period / 100}&month={Period % 100}", company.Token))["TotalRowSource"]);
        }

        [Fact]
        public void GenerateCleansesTheRowsAsAsked()
        {
            var company = Segments();
            Send(HttpMethod.Post, $"api/Job/FeedingDataManual?segmenId={company.Customer}&period={Period}", company.Token);
            // Maps each column name to its SegmenDetailId for the cleansing request.
            var details = Json(Send(HttpMethod.Get, $"odata/Segmen({company.Customer})/SegmenDetail", company.Token))["value"].ToDictionary(o => (string)o["ColumnName"], o => (int)o["SegmenDetailId"]);
            // The regex matches anything that is neither a digit nor C, so generation turns
            // C0001-x back into C0001.
            Send(new HttpMethod("PATCH"), $"odata/SegmenDetail({details["CIF"]})", company.Token, "{\"Regex\":\"[^0-9C]\"}");
            Send(HttpMethod.Post, "odata/Title", company.Token, "{\"Code\":\"Dr.\"}");
            // Dirties only the C0001 row: a registered title before its name and a suffix after
            // its CIF.
            Execute($"UPDATE `Report_{company.Id}_CUS` SET Name = CONCAT('Dr. ', Name), CIF = CONCAT(CIF, '-x') WHERE CIF = 'C0001'");

            // Each cleansing step is switched on and given the detail id of its column as a
            // string.
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/Job/GenerateDataReport", company.Token, $"[{{\"SegmenId\":{company.Customer},\"Period\":{Period},"
                + $"\"IsEnableDataType\":true,\"DataTypeSegmenDetailId\":\"{details["BirthDate"]}\",\"IsEnableRegex\":true,\"RegexSegmenDetailId\":\"{details["CIF"]}\","
                + $"\"IsEnableTitle\":true,\"TitleSegmenDetailId\":\"{details["Name"]}\"}}]").StatusCode);

            Assert.Equal("C0001|C0002|C0003", Rows(company, "CUS", "CIF"));
            Assert.Equal("Ana Putri|Budi Santoso|Citra Dewi", Rows(company, "CUS", "Name"));
            // The dates come out as yyyyMMdd text.
            Assert.Equal("19850412|19791103|19920725", Rows(company, "CUS", "BirthDate"));
            // Generation ends as Success with its counter back at 0.
            Assert.Equal("Success 0", Scalar("SELECT GenerateStatus FROM SegmenFeedingHistory WHERE SegmenId = @p0", company.Customer) + " " + Counter(company, "JobGenerateCount"));
        }

        [Fact]
        public void AJobRunsItsStepsAndIsRecreatedAndDeleted()
        {
            var company = Segments();
            var name = Guid.NewGuid().ToString("N");
            // Three steps: CUS feed; ACC feed plus validation; and a disabled ACC feed, which must
            // leave no monitoring row. Status false keeps the job off schedule, so only the manual
            // run below executes it.
            var job = (JObject)Json(Send(HttpMethod.Post, "odata/Job", company.Token, $"{{\"Name\":\"{name}\",\"Type\":\"Recurring\",\"Period\":\"Daily\",\"Status\":false,"
                + $"\"JobStep\":[{{\"SegmenId\":{company.Customer},\"IsFeeding\":true,\"IsEnabled\":true}},"
                + $"{{\"SegmenId\":{company.Account},\"IsFeeding\":true,\"IsValidate\":true,\"IsEnabled\":true}},{{\"SegmenId\":{company.Account},\"IsFeeding\":true,\"IsEnabled\":false}}]}}"));
            var id = (int)job["JobId"];
            var jobGuid = Scalar("SELECT JobGuid FROM Job WHERE JobId = @p0", id);
            // Dropping the validation table makes the ACC validation step fail after its feed.
            Execute($"DROP TABLE `Report_{company.Id}_ACC_Validation`");

            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, $"api/Job/ExecuteJob?jobId={id}", company.Token).StatusCode);
            // One monitoring row per enabled action, in run order. The failed step carries the
            // database error message.
            Assert.Equal($"1 CUS Feeding Succeeded,2 ACC Feeding Succeeded,2 ACC Validation Failed Table 'dbo.Report_{company.Id}_ACC_Validation' doesn't exist", Scalar("SELECT GROUP_CONCAT("
                + "CONCAT_WS(' ', JobStepSeq, StepName, ResultStatus, message) ORDER BY JobMonitoringId) FROM JobMonitoring WHERE JobGuid = @p0", jobGuid));
            Assert.Equal("A1|A2", Rows(company, "ACC", "AccountNo"));

            // Removing the OData context leaves a plain entity body for the PUT. The body keeps
            // the JobGuid and now has a single step.
            job.Remove("@odata.context");
            job["JobGuid"] = jobGuid;
            job["JobStep"] = new JArray(new JObject { ["SegmenId"] = company.Account, ["IsFeeding"] = true, ["IsEnabled"] = true });
            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Put, $"odata/Job({id})", company.Token, job.ToString()).StatusCode);
            // The replaced step set must be exactly one step, and that step must have a
            // JobStepGuid.
            Assert.Equal("1", Scalar("SELECT COUNT(*) FROM JobStep WHERE JobId = @p0 AND JobStepGuid IS NOT NULL", id));

            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Delete, $"odata/Job({id})", company.Token).StatusCode);
            // Deleting the job must also delete its monitoring rows.
            Assert.Equal("0 0", Scalar("SELECT CONCAT((SELECT COUNT(*) FROM Job WHERE JobId = @p0), ' ', (SELECT COUNT(*) FROM JobMonitoring WHERE JobGuid = @p1))", id, jobGuid));
        }

        [Fact]
        public void AOneTimeJobRunsByItselfWhenItIsDue()
        {
            var company = Segments();
            // Due one minute ahead, so the scheduler runs the jobs within the wait below.
            var due = DateTime.Now.AddMinutes(1);
            // The date goes as midnight UTC and the time as an ISO 8601 duration; 14:05 gives
            // PT14H5M.
            Func<int, bool, int> post = (segmen, status) => (int)Json(Send(HttpMethod.Post, "odata/Job", company.Token, $"{{\"Name\":\"{Guid.NewGuid():N}\",\"Type\":\"OneTime\",\"Status\":{status.ToString().ToLower()},"
                + $"\"OneTimeOccurenceDate\":\"{due:yyyy-MM-dd}T00:00:00Z\",\"OneTimeOccurenceTime\":\"PT{due.Hour}H{due.Minute}M\","
                + $"\"JobStep\":[{{\"SegmenId\":{segmen},\"IsFeeding\":true,\"IsEnabled\":true}}]}}"))["JobId"];
            var id = post(company.Account, true);
            // Switched on by a PATCH: the job is stamped and scheduled again.
            var patched = post(company.Customer, false);
            Assert.Equal(HttpStatusCode.NoContent, Send(new HttpMethod("PATCH"), $"odata/Job({patched})", company.Token, "{\"Status\":true}").StatusCode);
            // The PATCH records the calling user as ModifiedBy.
            Assert.Equal((string)Json(Send(HttpMethod.Get, "api/Account/Profile", company.Token))["User"]["UserId"], Scalar("SELECT ModifiedBy FROM Job WHERE JobId = @p0", patched));

            string run = null;
            // Polls up to 90 times, one second apart, until both jobs have a monitoring row. A
            // null result counts as empty and splits into a single piece.
            for (var i = 0; i < 90 && (run ?? "").Split(',').Length < 2; i++, Thread.Sleep(1000))
                run = Scalar("SELECT GROUP_CONCAT(CONCAT_WS(' ', m.StepName, m.ResultStatus, m.LastRunBy) ORDER BY j.JobId) FROM JobMonitoring m JOIN Job j ON j.JobGuid = m.JobGuid WHERE j.JobId IN (@p0, @p1)", id, patched);
            // Ordered by JobId, the ACC job posted first comes first; both are run by Schedule.
            Assert.Equal("ACC Feeding Succeeded Schedule,CUS Feeding Succeeded Schedule", run);
            Assert.Equal("A1|A2", Rows(company, "ACC", "AccountNo"));
        }

        [Fact]
        public void TheQueueListsABusyRunAndKillResetsIt()
        {
            var company = Segments();
            Send(HttpMethod.Post, $"api/Job/FeedingDataManual?segmenId={company.Customer}&period=", company.Token);
            // Marks the CUS validation as running and its counter as 1, so the queue shows a busy
            // run.
            Execute("UPDATE SegmenFeedingHistory SET ValidationStatus = 'Running' WHERE SegmenId = @p0", company.Customer);
            Execute("UPDATE `APP`.`JobNotification` SET JobValidationCount = 1 WHERE CompanyId = @p0", company.Id);

            var queue = Json(Send(HttpMethod.Get, "api/Job/GetListJobQueue", company.Token)).Where(o => (int)o["SegmenId"] == company.Customer);
            Assert.Equal("Success Running", string.Join(",", queue.Select(o => o["Feeding"] + " " + o["Validation"])));

            // A user of another company may not kill this company's run.
            var outsider = Token(NewCompanyUser("50|Simple|20991231", false), Password, "LOCAL");
            Assert.Equal(HttpStatusCode.Forbidden, Send(HttpMethod.Get, $"api/Job/KillProccessJob?segmenIds={company.Customer}&jobType=Validation", outsider).StatusCode);
            // The unknown id 999999 in the list does not stop the request from succeeding.
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Get, $"api/Job/KillProccessJob?segmenIds={company.Customer},999999&jobType=Validation", company.Token).StatusCode);
            Assert.DoesNotContain(Json(Send(HttpMethod.Get, "api/Job/GetListJobQueue", company.Token)), o => (int)o["SegmenId"] == company.Customer);
            // The kill sets the status to Killed and the counter back to 0.
            Assert.Equal("Killed 0", Scalar("SELECT ValidationStatus FROM SegmenFeedingHistory WHERE SegmenId = @p0", company.Customer) + " " + Counter(company, "JobValidationCount"));
        }
    }
}
