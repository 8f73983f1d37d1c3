using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using MySqlConnector;
using Newtonsoft.Json.Linq;
using Xunit;
using static Selridex.Tests.BackEnd;

namespace Selridex.Tests
{
    /// <summary>Segment design: publishing a segment's report table (api/Segmen/Publish) and the period pickers.</summary>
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
            var table = "Report_" + user["CompanyId"] + "_D01";

            var unmapped = Send(HttpMethod.Post, $"api/Segmen/Publish?id={id}", token);
            Assert.Equal(HttpStatusCode.InternalServerError, unmapped.StatusCode);
            Assert.Equal("Segmen belum termapping !!", (string)Json(unmapped)["ExceptionMessage"]);

            SaveColumns(token, segmen, user, "CIF", "Name", "Birth Date");
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, $"api/Segmen/Publish?id={id}", token).StatusCode);
            Assert.Equal(HttpStatusCode.Conflict, Send(HttpMethod.Post, $"api/Segmen/Publish?id={id}", token).StatusCode);
            Assert.Equal("Id,Period,CIF,Name,Birth Date", Columns(table));
            Assert.Equal("Id,Period,Version,CIF,Name,Birth Date", Columns(table + "_Version"));
            Execute($"INSERT INTO `{table}` (Period, CIF, Name) VALUES (202401, 'C1', 'Ann')");

            SaveColumns(token, Json(Send(HttpMethod.Get, $"odata/Segmen({id})", token)), user, "CIF", "Name", "Gender", "Birth Date");
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, $"api/Segmen/Publish?id={id}", token).StatusCode);
            Assert.Equal("Id,Period,CIF,Name,Gender,Birth Date", Columns(table));
            Assert.Equal("Id,CIF,Name,Gender,Birth Date", Columns(table + "_Repository"));
            Assert.Equal("202401 C1 Ann", Scalar($"SELECT CONCAT_WS(' ', Period, CIF, Name, Gender) FROM `{table}`"));
            Assert.Equal(new[] { "Id", "CIF", "Name", "Gender", "Birth Date" },
                Json(Send(HttpMethod.Get, $"api/Segmen/GetColumnAddNewInlineReport?segmenId={id}&year=0&month=0", token))["Content"]["Column"].Select(c => (string)c["Name"]));
        }

        [Fact]
        public void YearsFallBackOnTheReportingPeriod()
        {
            var token = Token("admin", "Selridex#1", "LOCAL");
            var latest = Scalar("SELECT COALESCE(MAX(Period), DATE_FORMAT(NOW() - INTERVAL 1 MONTH, '%Y%m')) FROM SegmenFeedingHistory");

            var years = Json(Send(HttpMethod.Get, "api/Segmen/Years", token));

            Assert.True((int)years["maxPeriod"] >= int.Parse(latest));
            Assert.Equal(((int)years["maxPeriod"]).ToString(), (string)years["maxYear"] + ((int)years["maxMonth"]).ToString("00"));
            Assert.Equal(new[] { "0", "1" }, Json(Send(HttpMethod.Get, "api/Segmen/GetListSystemDate", token)).Select(o => (string)o["Id"]).Where(o => o != "-1"));
        }

        /// <summary>
        /// Saves the columns of the segment, the first two mapped to a source column. SaveColumns
        /// also runs PublishSegmenRuleValidation after saving, so its answer is not checked here.
        /// </summary>
        static void SaveColumns(string token, JToken segmen, JToken user, params string[] columns)
        {
            var body = (JObject)segmen.DeepClone();
            body["SegmenDetail"] = new JArray(columns.Select((c, i) => new JObject
            {
                ["ColumnName"] = c, ["Length"] = 20, ["Sequence"] = i + 1, ["Version"] = 0, ["CreatedBy"] = user["UserId"],
                ["SourceTableName"] = i < 2 ? "debtor" : null, ["SourceColumnName"] = i < 2 ? c.ToLower() : null
            }));
            Send(HttpMethod.Post, $"api/Segmen/SaveColumns?id={segmen["SegmenId"]}", token, body.ToString());
        }

        static string Columns(string table)
        {
            return Scalar("SELECT GROUP_CONCAT(COLUMN_NAME ORDER BY ORDINAL_POSITION) FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = 'dbo' AND TABLE_NAME = @p0", table);
        }

        static string Scalar(string sql, params object[] values)
        {
            using (var connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString))
            using (var command = new MySqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                connection.Open();
                return command.ExecuteScalar()?.ToString();
            }
        }
    }
}
