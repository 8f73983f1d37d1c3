/*
 * Checks the api/Configuration endpoints through the shared back end. One test reads the settings
 * list as the seeded admin, edits one entry, saves it as a fresh company's user and reads it back.
 * The other calls the service control actions in a fixed order and checks the Status each one
 * reports.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;
using static Selridex.Tests.BackEnd;

namespace Selridex.Tests
{
    /// <summary>System settings and the Windows service control (api/Configuration).</summary>
    public class ConfigurationTests
    {
        [Fact]
        public void SettingsAreReadAndSaved()
        {
            var settings = Json(Send(HttpMethod.Get, "api/Configuration/GetSystemConfiguration", Token("admin", "Selridex#1", "LOCAL")));
            // Single fails if the name is missing or listed twice. The posted body is then a whole
            // setting entry from the list with only its Value changed.
            var rowsPerPage = (JObject)settings.Single(s => (string)s["Name"] == "APP_ECSREPORT_ROWPERPAGE");
            rowsPerPage["Value"] = "500";

            var token = Token(NewCompanyUser("0|Simple|20991231"), Password, "LOCAL");
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/Configuration/SaveSystemConfiguration", token, rowsPerPage.ToString()).StatusCode);

            var saved = Json(Send(HttpMethod.Get, "api/Configuration/GetSystemConfiguration", token));
            Assert.Equal("500", (string)saved.Single(s => (string)s["Name"] == "APP_ECSREPORT_ROWPERPAGE")["Value"]);
        }

        [Fact]
        public void WindowsServiceIsStoppedStartedAndRestarted()
        {
            var token = Token("admin", "Selridex#1", "LOCAL");
            // Local helper: sends a GET to the named action and returns the Status field of its
            // JSON answer.
            string Call(string action) => (string)Json(Send(HttpMethod.Get, "api/Configuration/" + action, token))["Status"];

            // The order matters: stopping first lets the status check see Stopped, and the start,
            // restart and final status calls then expect Running.
            Assert.Equal("Stopped", Call("StopWindowsService"));
            Assert.Equal("Stopped", Call("StatusWindowsService"));
            Assert.Equal("Running", Call("StartWindowsService"));
            Assert.Equal("Running", Call("RestartWindowsService"));
            Assert.Equal("Running", Call("StatusWindowsService"));
        }
    }
}
