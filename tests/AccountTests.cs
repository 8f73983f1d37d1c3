/*
 * Drives sign-in end to end over HTTP: each test gets a bearer token through the shared BackEnd
 * helpers, then calls api/Account routes with it, without it or with a bad one, and asserts on
 * status codes and the JSON that comes back. A null from Token stands for a refused sign-in. The
 * tests read the seeded accounts admin, jdoe and operator, and make fresh company users through
 * NewCompanyUser wherever a licence or a column has to differ.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;
using static Selridex.Tests.BackEnd;

namespace Selridex.Tests
{
    /// <summary>Sign-in (api/Account) with each provider key, through the started back end.</summary>
    public class AccountTests
    {
        [Fact]
        public void LocalUserSignsInAndReadsProfile()
        {
            // The seeded local administrator and its password; the last test signs in with the
            // same pair.
            var token = Token("admin", "Selridex#1", "LOCAL");

            Assert.NotNull(token);
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Get, "api/Account/Ping", token).StatusCode);
            var profile = Json(Send(HttpMethod.Get, "api/Account/Profile", token));
            Assert.Equal("admin", (string)profile["User"]["UserName"]);
            // The seeded administrator is expected to run without the extended version yet still
            // get a non-empty navigation list.
            Assert.False((bool)profile["IsExtendedVersion"]);
            Assert.NotEmpty(profile["NavigationDetails"]);

            var name = NewCompanyUser(null);
            // Clearing the new user's e-mail must not stop a LOCAL sign-in, so the password check
            // may not depend on that column.
            Execute("UPDATE `User` SET Email = NULL WHERE UserName = @p0", name);
            Assert.NotNull(Token(name, Password, "LOCAL"));
        }

        [Fact]
        public void WrongPasswordOrMissingTokenIsRefused()
        {
            // A wrong password on the token route is answered 400, while a missing or malformed
            // bearer token on a protected route below is answered 401.
            var response = Send(HttpMethod.Post, "api/Account/Token", json: "{\"UserName\":\"admin\",\"Password\":\"nope\",\"ProviderKey\":\"LOCAL\"}");

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Get, "api/Account/Ping").StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Get, "api/Account/Profile", "not-a-token").StatusCode);
        }

        [Fact]
        public void ExtendedLicenceGivesTheFullNavigation()
        {
            // The licence string given to NewCompanyUser is what the asserts below expect to
            // switch the company to the extended version.
            var token = Token(NewCompanyUser("0|Extended|20991231"), Password, "LOCAL");

            var profile = Json(Send(HttpMethod.Get, "api/Account/Profile", token));

            Assert.True((bool)profile["IsExtendedVersion"]);
            Assert.Null((string)profile["Message"]);
        }

        [Fact]
        public void DirectoryAccountsSignInWithWindowsAndMachineKeys()
        {
            // Each directory account signs in only under its own provider key; swapping the
            // password or the key between jdoe and operator gives a null token.
            Assert.NotNull(Token("jdoe", "Domain#1", "WINDOWS"));
            Assert.NotNull(Token("operator", "Machine#1", "MACHINE"));
            Assert.Null(Token("jdoe", "Machine#1", "WINDOWS"));
            Assert.Null(Token("operator", "Machine#1", "WINDOWS"));
        }

        [Fact]
        public void DirectoryLookups()
        {
            // These lookups are sent without a token, and the provider key comes back in the same
            // mixed case as it was sent.
            var domainUser = Json(Send(HttpMethod.Get, "api/Account/FindUserAd?userName=jdoe&providerKey=Windows"));
            Assert.Equal("John Doe", (string)domainUser["DisplayName"]);
            Assert.Equal("Windows", (string)domainUser["ProviderKey"]);
            var localUser = Json(Send(HttpMethod.Get, "api/Account/FindUserAd?userName=operator&providerKey=Machine"));
            Assert.Equal("Machine", (string)localUser["ProviderKey"]);
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Get, "api/Account/FindUserAd?userName=nobody&providerKey=Windows").StatusCode);

            Assert.Equal(2, (int)Json(Send(HttpMethod.Get, "api/Account/ValidateUserName?userName=jdoe"))["UserId"]);
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Get, "api/Account/ValidateUserName?userName=nobody").StatusCode);
        }

        [Fact]
        public void OnlySignedInUsersReadTheStoredAccount()
        {
            var account = Json(Send(HttpMethod.Get, "api/Account/ValidateUserName?userName=admin"));
            Assert.Equal("LOCAL", (string)account["ProviderKey"]);
            // Even without a token the stored account is returned, but its password hash and
            // security key fields must be null.
            Assert.Null(account["PasswordHash"]);
            Assert.Null(account["SecurityKey"]);

            // Unlike ValidateUserName, FindByUserName needs a signed-in caller, and with one it
            // returns the stored e-mail.
            Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Get, "api/Account/FindByUserName?userName=admin").StatusCode);
            Assert.Equal("admin@selridex.local", (string)Json(Send(HttpMethod.Get, "api/Account/FindByUserName?userName=admin", Token("admin", "Selridex#1", "LOCAL")))["Email"]);
        }
    }
}
