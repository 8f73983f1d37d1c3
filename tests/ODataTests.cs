/*
 * Runs integration tests against the running back end through the BackEnd helpers, logging in with
 * Token and calling endpoints with Send and Json. One test reads the Company entity set with OData
 * query options. The others check that writes to the Theme set get 403 unless the user's company
 * holds an unexpired key, and that a licensed company can create, patch and delete its own theme.
 * Each test fetches its own token.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;
using static Selridex.Tests.BackEnd;

namespace Selridex.Tests
{
    /// <summary>The OData entity sets (odata/...) and the licence check on their writes.</summary>
    public class ODataTests
    {
        [Fact]
        public void CompaniesAreReadWithQueryOptions()
        {
            var token = Token("admin", "Selridex#1", "LOCAL");

            Assert.Contains(Json(Send(HttpMethod.Get, "odata/Company", token))["value"], c => (int)c["CompanyId"] == 1);
            Assert.Equal("Selridex", (string)Json(Send(HttpMethod.Get, "odata/Company(1)", token))["AppTitle"]);
            // The filter matches user names that start with "ad" or contain "doe". $count counts
            // both matches before $skip and $top apply, so the count is 2. Ordered by name, admin
            // comes first and is skipped, which leaves only jdoe.
            var users = Json(Send(HttpMethod.Get, "odata/Company(1)/User?$filter=startswith(UserName,'ad') or contains(UserName,'doe')&$orderby=UserName&$skip=1&$top=5&$count=true", token));
            Assert.Equal(2, (int)users["@odata.count"]);
            Assert.Equal(new[] { "jdoe" }, users["value"].Select(u => (string)u["UserName"]));
        }

        [Fact]
        public void WritesNeedAnActiveLicence()
        {
            const string theme = "{\"ThemeName\":\"Dark\",\"ThemeClass\":\"theme-dark\"}";

            // The admin's company has no active key here, so the write is refused with a message
            // instead of being saved.
            var unlicensed = Send(HttpMethod.Post, "odata/Theme", Token("admin", "Selridex#1", "LOCAL"), theme);
            Assert.Equal(HttpStatusCode.Forbidden, unlicensed.StatusCode);
            Assert.StartsWith("Product Key is inactive", (string)Json(unlicensed));

            // An expiry two days in the past, in the yyyyMMdd form of the key's third field; an
            // expired key is refused just like a missing one.
            var expired = DateTime.UtcNow.AddDays(-2).ToString("yyyyMMdd");
            Assert.Equal(HttpStatusCode.Forbidden,
                Send(HttpMethod.Post, "odata/Theme", Token(NewCompanyUser("0|Simple|" + expired), Password, "LOCAL"), theme).StatusCode);
        }

        [Fact]
        public void LicensedCompanyKeepsItsThemes()
        {
            // An expiry of 20991231 keeps the key active for the whole test.
            var token = Token(NewCompanyUser("0|Simple|20991231"), Password, "LOCAL");

            var created = Send(HttpMethod.Post, "odata/Theme", token, "{\"ThemeName\":\"Dark\",\"ThemeClass\":\"theme-dark\"}");
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            var id = (int)Json(created)["ThemeId"];
            Assert.True(id > 0);

            // The PATCH sends only ThemeClass, and the read-back confirms the partial update was
            // stored.
            var patched = Send(new HttpMethod("PATCH"), $"odata/Theme({id})", token, "{\"ThemeClass\":\"theme-night\"}");
            Assert.True(patched.IsSuccessStatusCode);
            Assert.Equal("theme-night", (string)Json(Send(HttpMethod.Get, $"odata/Theme({id})", token))["ThemeClass"]);

            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Delete, $"odata/Theme({id})", token).StatusCode);
            // After a 204 delete the key no longer resolves, so a read gives 404.
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Get, $"odata/Theme({id})", token).StatusCode);
        }
    }
}
