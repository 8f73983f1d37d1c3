/*
 * Tests two things: file upload through api/UploadFile, and the job notification hub reached over
 * the raw signalr HTTP endpoints. The upload test first sends the form without PostFile and
 * expects it to be refused. It then sends it again through PostFile and reads the file back from
 * the folder named by the UploadPath row in dbo.AppConfig. The hub test fixes the counts of job 1,
 * connects, invokes a hub method, polls for the reply, and then changes one count and polls again.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using MySqlConnector;
using Newtonsoft.Json.Linq;
using Xunit;
using static Selridex.Tests.BackEnd;

namespace Selridex.Tests
{
    /// <summary>File upload (api/UploadFile) and the job notification hub (/signalr).</summary>
    public class UploadAndHubTests
    {
        [Fact]
        public void UploadedFileLandsInTheUploadPath()
        {
            // The GUID makes the name unique, so an earlier run's file in the upload folder can't
            // satisfy the final check.
            var name = "upload-" + Guid.NewGuid().ToString("N") + ".txt";
            // A local function, so each post gets its own new form instead of sharing one content
            // object.
            MultipartFormDataContent Form() => new MultipartFormDataContent { { new ByteArrayContent(Encoding.UTF8.GetBytes("segment data")), "file", name } };

            // The bare Client, without PostFile, must get 401.
            Assert.Equal(HttpStatusCode.Unauthorized, Client.PostAsync("api/UploadFile/FileUpload?filepath=" + name, Form()).Result.StatusCode);
            var response = PostFile(name, Form());

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            string uploadPath;
            // The folder is read from the database, so the check follows whatever upload path is
            // configured there.
            using (var connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString))
            using (var command = new MySqlCommand("SELECT Value FROM dbo.AppConfig WHERE Name = 'UploadPath'", connection))
            {
                connection.Open();
                uploadPath = (string)command.ExecuteScalar();
            }
            Assert.Equal("segment data", File.ReadAllText(Path.Combine(uploadPath, name)));
        }

        [Fact]
        public void HubSendsRoutineCountsAndTheirChanges()
        {
            // Known counts make the hub's arguments predictable: excel 1, text 2, archive 3.
            Execute("UPDATE APP.JobNotification SET JobFileExcelCount = 1, JobFileTextCount = 2, JobArchiveCount = 3 WHERE JobId = 1");
            var connectionId = (string)Json(Send(HttpMethod.Post, "signalr/connect"))["ConnectionId"];
            // Takes the last token of the poll response as the newest message.
            JToken Poll() => Json(Send(HttpMethod.Get, "signalr/poll?connectionId=" + connectionId)).Last;

            var sent = Json(Send(HttpMethod.Post, "signalr/send?connectionId=" + connectionId,
                json: "{\"Hub\":\"jobNotificationHub\",\"Method\":\"getRoutineJobNotifications\",\"Args\":[]}"));
            Assert.Null(sent["Error"]);
            var first = Poll();
            Assert.Equal("recieveRoutineNotification", (string)first["Method"]);
            // Traced: index 0 is the excel count (1), index 1 the text count (2), index 5 the
            // archive count (3), and the rest are 0.
            Assert.Equal(new[] { 1, 2, 0, 0, 0, 3 }, first["Args"].Select(a => (int)a));

            Execute("UPDATE APP.JobNotification SET JobValidationCount = 4 WHERE JobId = 1");
            // A second poll with no further send sees JobValidationCount 4 at index 3, so the hub
            // pushes changes to the counts by itself.
            Assert.Equal(new[] { 1, 2, 0, 4, 0, 3 }, Poll()["Args"].Select(a => (int)a));
        }
    }
}
