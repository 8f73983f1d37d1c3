/*
 * Checks administration routes end to end: each test makes its own licensed company user through
 * NewCompanyUser, signs it in, sets up rows with raw SQL through Execute, then calls the API and
 * checks both the JSON it returns and the rows left in the database through SelridexEntities or
 * Scalar. UserWith builds a user whose rights are limited to chosen navigations, so tests can
 * compare a full user with a narrow one. Most tests touch only the company they made; the group
 * test lends the seeded group 0 to its company and hands it back to company 1 at the end.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DORDANOR.Selridex.Model.Context;
using Newtonsoft.Json.Linq;
using Xunit;
using static Selridex.Tests.BackEnd;

namespace Selridex.Tests
{
    /// <summary>
    /// Administration: menus and tiles, module permissions, activity logs, groups, users and the
    /// company lifecycle, as licensed users of the test's own companies.
    /// </summary>
    public class AdministrationTests
    {
        /// <summary>
        /// Licence string handed to NewCompanyUser; the version info check expects "1.0 - Simple"
        /// for a company holding it.
        /// </summary>
        const string Licence = "0|Simple|20991231";

        /// <summary>
        /// Reads the id straight from the database; Single throws when the name is missing or
        /// appears twice, which fails the calling test.
        /// </summary>
        static int UserId(string userName)
        {
            using (var context = new SelridexEntities())
                return context.User.Single(o => o.UserName == userName).UserId;
        }

        /// <summary>A user of a licensed company in an active group holding the details of the given navigations.</summary>
        static string UserWith(params int[] navigationIds)
        {
            var name = NewCompanyUser(Licence, false);
            // The group takes the user's own name and, through INSERT ... SELECT, the user's
            // CompanyId, so later statements and tests can find the group by that name.
            Execute("INSERT INTO `Group` (Name, IsActive, CompanyId) SELECT @p0, 1, CompanyId FROM `User` WHERE UserName = @p0", name);
            // The cross join keeps one row only when one user and one group carry the name, which
            // links the new user to its group.
            Execute("INSERT INTO UserGroup (UserId, GroupId) SELECT u.UserId, g.GroupId FROM `User` u, `Group` g WHERE u.UserName = @p0 AND g.Name = @p0", name);
            // FIND_IN_SET matches each NavigationId against the comma-joined list: UserWith(2, 7)
            // passes "2,7" and grants every detail of navigations 2 and 7, while an empty call
            // passes "" and grants none.
            Execute("INSERT INTO GroupNavigationDetail (GroupId, NavigationDetailId) SELECT g.GroupId, d.NavigationDetailId FROM `Group` g, NavigationDetail d WHERE g.Name = @p0 AND FIND_IN_SET(d.NavigationId, @p1)",
                name, string.Join(",", navigationIds));
            return name;
        }

        static JToken Get(string url, string token) => Json(Send(HttpMethod.Get, url, token));

        [Fact]
        public void MenusAndTilesFollowTheUsersPrivileges()
        {
            var full = Token(NewCompanyUser(Licence), Password, "LOCAL");
            var reader = Token(UserWith(7), Password, "LOCAL");

            // A user with full rights is expected to see exactly the SysAdmin entries 1, 4, 5 and
            // 6032, in that order.
            Assert.Equal(new[] { 1, 4, 5, 6032 }, Get("api/Navigation/SysAdmin", full).Select(o => (int)o["Id"]));
            Assert.DoesNotContain(Get("api/Navigation/User", full), o => (int)o["Id"] == 4);
            Assert.All(Get("api/Navigation/AllUser", full), o => Assert.Equal(1, (int)o["IsEnable"]));
            // A user granted only navigation 7 is expected to have 2 enabled as well as 7; the ids
            // are sorted because the order of AllUser is not part of the check.
            var enabled = Get("api/Navigation/AllUser", reader).Where(o => (int)o["IsEnable"] == 1).Select(o => (int)o["Id"]);
            Assert.Equal(new[] { 2, 7 }, enabled.OrderBy(o => o));

            // The tiles arrive as an array of arrays, so SelectMany flattens them before the ids
            // are compared.
            var tiles = Get("api/Dashboard/GetDashBoardTiles", full).SelectMany(o => o).Select(o => (int)o["Id"]).ToList();
            Assert.Contains(4, tiles);
            Assert.Contains(7048, tiles);
            Assert.Equal(new[] { 7 }, Get("api/Dashboard/GetDashBoardTiles", reader).SelectMany(o => o).Select(o => (int)o["Id"]));
            var counts = Get("api/Dashboard/GetCountDashboard", reader);
            // The narrow user's fresh company holds only that user and its one group, hence both
            // counts are 1.
            Assert.Equal(1, (int)counts["User"]);
            Assert.Equal(1, (int)counts["Group"]);
            Assert.Equal("1.0 - Simple", (string)Get("api/Dashboard/GetVersionInfo", reader));
        }

        [Fact]
        public void ModuleActionsNeedAnActiveGroupHoldingThePrivilege()
        {
            var holder = UserWith(6032);
            var outsider = UserWith(7);

            // Holding navigation 6032 through an active group is what the clear-log action is
            // expected to need; a user without it gets 403 and a JSON string message.
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Get, "api/UserActivityLog/ClearActivityLog?typeLog=1", Token(holder, Password, "LOCAL")).StatusCode);
            var refused = Send(HttpMethod.Get, "api/UserActivityLog/ClearActivityLog?typeLog=1", Token(outsider, Password, "LOCAL"));
            Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
            Assert.Equal("You don't have permission for the access", (string)Json(refused));

            // Turning the group off removes the privilege even for a token signed in after the
            // change.
            Execute("UPDATE `Group` SET IsActive = 0 WHERE Name = @p0", holder);
            Assert.Equal(HttpStatusCode.Forbidden, Send(HttpMethod.Get, "api/UserActivityLog/ClearActivityLog?typeLog=1", Token(holder, Password, "LOCAL")).StatusCode);
        }

        [Fact]
        public void ConcurrentRequestsOfTwoCompaniesAreCheckedAndLoggedEachAsItsOwn()
        {
            var names = new[] { NewCompanyUser(Licence), NewCompanyUser(Licence) };
            var tokens = names.Select(o => Token(o, Password, "LOCAL")).ToArray();
            var urls = new[] { "api/Segmen/DownloadTemplateMappingTable", "api/Validation/GetOperationValidation" };
            var statuses = new HttpStatusCode[40];

            // Forty requests, ten at a time; index parity picks both the route and the token, so
            // even indexes always send the first user to the segment route and odd ones the second
            // user to the validation route.
            Parallel.For(0, statuses.Length, new ParallelOptions { MaxDegreeOfParallelism = 10 },
                i => statuses[i] = Send(HttpMethod.Get, urls[i % 2], tokens[i % 2]).StatusCode);

            Assert.All(statuses, o => Assert.Equal(HttpStatusCode.OK, o));
            // GROUP_CONCAT(DISTINCT ...) folds each user's log rows into one string, so any row
            // logged under the other company, route or method would make a second value and fail
            // the match; with company ids 12 and 13 the first user expects "CustomSegmen
            // DownloadTemplateMappingTable GET 12".
            Assert.Equal(new[] { "CustomSegmen DownloadTemplateMappingTable GET", "CustomValidation GetOperationValidation GET" }.Select((o, i) => $"{o} {Scalar("SELECT CompanyId FROM `User` WHERE UserName = @p0", names[i])}"),
                names.Select(o => Scalar("SELECT GROUP_CONCAT(DISTINCT CONCAT_WS(' ', Logger, Action, Method, CompanyId)) FROM UserActivityLog WHERE User = @p0"
                    + " AND Action IN ('DownloadTemplateMappingTable', 'GetOperationValidation')", o)));
        }

        [Fact]
        public void PrivilegeEditorListsPagesByRole()
        {
            var token = Token(NewCompanyUser(Licence), Password, "LOCAL");

            // The privilege editor is expected to list page 7 but not the administration page 4.
            var pages = Get("api/Navigation/GetNavigation", token).Select(o => (int)o["NavigationId"]).ToList();
            Assert.Contains(7, pages);
            Assert.DoesNotContain(4, pages);
            // Role 1 is expected to map to pages 4, 5 and 6032 in that order, and role 3 to none.
            Assert.Equal(new[] { 4, 5, 6032 }, Get("api/Navigation/GetNavigationPermission?roleId=1", token).Select(o => (int)o["NavigationId"]));
            Assert.Empty(Get("api/Navigation/GetNavigationPermission?roleId=3", token));
        }

        [Fact]
        public void LogsAreReadWithQueryOptionsAndClearedForTheCompany()
        {
            var name = NewCompanyUser(Licence);
            var token = Token(name, Password, "LOCAL");
            var companyId = (int)Get("api/Account/Profile", token)["User"]["CompanyId"];
            // These two calls are made only for the activity entries they leave behind; their
            // responses are not checked.
            Send(HttpMethod.Get, "api/Configuration/GetSystemConfiguration", token);
            Send(HttpMethod.Post, "api/Configuration/RemoveProductKey", token);
            // Two validation log rows belong to this company and one to company 1, so the reads
            // and the clear below can be checked for staying inside the company.
            Execute("INSERT INTO ValidationLog (Date, Level, Message, CompanyId) VALUES (NOW(), 'ERROR', 'too long', @p0), (NOW(), 'INFO', 'started', @p0), (NOW(), 'ERROR', 'other', 1)", companyId);
            // Both transaction rows carry the user's name as Module so the filter finds only them;
            // one is processed by this user and the other by user 1.
            Execute("INSERT INTO TransactionLog (Module, ErrorMessage, ProcessBy, ProcessDate) VALUES (@p0, 'no source', @p1, NOW()), (@p0, 'other', 1, NOW())", name, UserId(name));

            // The second action awaits: its entry is still the user's and the company's.
            var activity = Get("api/UserActivityLog/GetUserActivityLog?$filter=Action eq 'GetSystemConfiguration' or Action eq 'RemoveProductKey'&$top=2", token)["Items"];
            // The activity log stores the user name upper-cased, and both entries are expected
            // with this company's id.
            Assert.Equal(new[] { "GetSystemConfiguration", "RemoveProductKey" }.Select(o => $"{o} {name.ToUpper()} {companyId}"), activity.Select(o => $"{o["Action"]} {o["User"]} {o["CompanyId"]}"));
            // Of the two ERROR rows only this company's "too long" may come back; company 1's
            // "other" must stay hidden.
            Assert.Equal("too long", (string)Get("api/UserActivityLog/GetValidationActivityLog?$filter=Level eq 'ERROR'", token)["Items"].Single()["Message"]);
            // Both transaction rows are listed, whichever user processed them.
            Assert.Equal(2, Get($"api/UserActivityLog/GetTransactionActivityLog?$filter=Module eq '{name}'&$top=5", token)["Items"].Count());

            // Type 1, 2 and 3 each clear one of the three logs checked below.
            foreach (var typeLog in new[] { 1, 2, 3 })
                Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Get, "api/UserActivityLog/ClearActivityLog?typeLog=" + typeLog, token).StatusCode);
            Assert.Empty(Get("api/UserActivityLog/GetUserActivityLog", token)["Items"]);
            Assert.Empty(Get("api/UserActivityLog/GetValidationActivityLog", token)["Items"]);
            // Only the row processed by user 1 survives, so clearing the transaction log removes
            // just the rows this user processed.
            Assert.Equal(new[] { "other" }, Get($"api/UserActivityLog/GetTransactionActivityLog?$filter=Module eq '{name}'", token)["Items"].Select(o => (string)o["ErrorMessage"]));
            // Company 1's validation row must outlive this company's clear.
            using (var context = new SelridexEntities())
                Assert.True(context.ValidationLog.Any(o => o.CompanyId == 1));
        }

        [Fact]
        public void ProcessesOfASegmentAreViewedAndTimed()
        {
            var name = NewCompanyUser(Licence);
            var token = Token(name, Password, "LOCAL");
            // Eight characters of the generated user name serve as a segment code, so the name
            // needs at least nine characters.
            var code = name.Substring(1, 8);
            Execute("INSERT INTO Segmen (Code, Name, ReportablePeriodId, IsPublished, Version, CompanyId, CreatedBy) SELECT @p0, 'Debtor', (SELECT MIN(ReportablePeriodId) FROM ReportablePeriod), 1, 2, CompanyId, UserId FROM `User` WHERE UserName = @p1", code, name);
            int segmenId;
            using (var context = new SelridexEntities())
                segmenId = context.Segmen.Single(o => o.Code == code).SegmenId;
            // Two columns carry version 1 and one draft carries version 0; only two are expected
            // in TotalColums below.
            Execute("INSERT INTO SegmenDetail (SegmenId, ColumnName, Version, CreatedBy) VALUES (@p0, 'CIF', 1, 1), (@p0, 'Name', 1, 1), (@p0, 'Draft', 0, 1)", segmenId);
            // One history row feeds both the Inbound process (FeedingStatus) and the Outbound
            // process (FileTextStatus), and its TotalRowDestination of 7 becomes TotalRows.
            Execute("INSERT INTO SegmenFeedingHistory (SegmenId, Period, FeedingStatus, FileTextStatus, TotalRowDestination, VersionUsed, ModifiedDate) VALUES (@p0, 202401, 'Success', 'Exported', 7, 1, NOW())", segmenId);
            // The reconciliation row is matched through the segment code rather than its id and
            // shows as the Rekon process.
            Execute("INSERT INTO ReportingPeriodFile (Period, SegmenCode, ImportStatus, CreatedDate) VALUES (202401, @p0, 'Imported', NOW())", code);
            Execute("INSERT INTO SegmenValidationResult (SegmenId, Period, Type, Result, Start, End) VALUES (@p0, 202401, 'N', 'Done', '2024-02-01 10:00:00', '2024-02-01 10:01:15')", segmenId);

            var views = Get("api/UserActivityLog/GetViewTransactionLog?$filter=SegmenId eq " + segmenId, token)["Items"];
            Assert.Equal(new[] { "Inbound:Success", "Outbound:Exported", "Rekon:Imported" }, views.Select(o => o["Process"] + ":" + o["Status"]));
            var time = Get($"api/UserActivityLog/GetListProcessTime?segmenId={segmenId}&period=202401&type=N", token).Single();
            // The run started 10:00:00 and ended 10:01:15, so the duration is 75 seconds,
            // formatted as "00:01:15".
            Assert.Equal("00:01:15", (string)time["Duration"]);
            Assert.Equal(7, (int)time["TotalRows"]);
            Assert.Equal(2, (int)time["TotalColums"]);
            // Only a run of type N was inserted, so asking for type P gives an empty list.
            Assert.Empty(Get($"api/UserActivityLog/GetListProcessTime?segmenId={segmenId}&period=202401&type=P", token));
        }

        [Fact]
        public void CompanyIsCreatedWithItsInitialDataAndDeletedWithAllItHeld()
        {
            var token = Token(NewCompanyUser(Licence), Password, "LOCAL");

            // The new company is posted with two reporting types; the checks below expect it to
            // come with a default segment D01, its columns, rules, references, file name parts, a
            // "|" delimiter and one job notification row.
            var created = Send(HttpMethod.Post, "odata/Company", token,
                "{\"AppTitle\":\"Acme\",\"CompanyReportingType\":[{\"Type\":\"SLIK\",\"IsActive\":true},{\"Type\":\"LBU\",\"IsActive\":true}]}");
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            var id = (int)Json(created)["CompanyId"];
            using (var context = new SelridexEntities())
            {
                Assert.Null(context.Company.Find(id).Version);
                Assert.Equal(2, context.CompanyReportingType.Count(o => o.CompanyId == id));
                Assert.Equal(new[] { "D01 Debtor" }, context.Segmen.Where(o => o.CompanyId == id).Select(o => o.Code + " " + o.Name));
                Assert.Equal(new[] { "1 OperasiData Character 1 True", "2 CIF Character 20 ", "3 Name Character 100 ", "4 Currency Character 3 " }, context.SegmenDetail
                    .Where(o => o.Segmen.CompanyId == id).OrderBy(o => o.Sequence).ToList().Select(o => $"{o.Sequence} {o.ColumnName} {o.ColumnType} {o.Length} {o.IsDefault}"));
                // Scalar returns text, hence the rule count is compared as "11".
                Assert.Equal("11", Scalar("SELECT COUNT(*) FROM SegmenRuleValidation r JOIN Segmen s USING (SegmenId) WHERE s.CompanyId = @p0", id));
                Assert.Equal(1, context.ConditionalDetail.Count(o => o.Conditional.SegmenDetail.Segmen.CompanyId == id));
                Assert.Equal(2, context.Reference.Count(o => o.CompanyId == id));
                Assert.Equal(2, context.FileNameHeaderDetail.Count(o => o.FileNameHeader.CompanyId == id));
                Assert.Equal(new[] { "|" }, context.Delimiter.Where(o => o.CompanyId == id).Select(o => o.Code));
                Assert.Equal(1, context.JobNotification.Count(o => o.CompanyId == id));
            }
            var table = "r" + id + "_D01";
            Execute("UPDATE Segmen SET TableName = @p0 WHERE CompanyId = @p1", table, id);
            // The segment table and its _Archive copy are expected to be dropped with the company,
            // while the extra _x table, not named by the segment, must be left in place.
            Execute($"CREATE TABLE `{table}` (Id INT); CREATE TABLE `{table}_Archive` (Id INT); CREATE TABLE `{table}_x` (Id INT)");

            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Delete, $"odata/Company({id})", token).StatusCode);
            using (var context = new SelridexEntities())
            {
                Assert.False(context.Segmen.Any(o => o.CompanyId == id) || context.Reference.Any(o => o.CompanyId == id)
                    || context.JobNotification.Any(o => o.CompanyId == id) || context.Company.Any(o => o.CompanyId == id));
                // In LIKE the underscore matches any single character, so the pattern also catches
                // the _Archive and _x tables; only _x may remain.
                Assert.Equal(new[] { table + "_x" }, context.Database.SqlQuery<string>(
                    "SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME LIKE @p0", table + "%"));
            }
            // A second delete of the same company is answered 404.
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Delete, $"odata/Company({id})", token).StatusCode);
        }

        [Fact]
        public void GroupsAreManagedWithMembersAndPrivileges()
        {
            var name = NewCompanyUser(Licence);
            var token = Token(name, Password, "LOCAL");
            var userId = UserId(name);
            var companyId = (int)Get("api/Account/Profile", token)["User"]["CompanyId"];
            var group = "{\"Name\":\"Makers\",\"IsActive\":true,\"CompanyId\":" + companyId;

            var groupId = (int)Json(Send(HttpMethod.Post, "odata/Group", token, group + "}"))["GroupId"];
            // Posting the same group again is expected to return {"value": true} instead of
            // creating a second group.
            Assert.True((bool)Json(Send(HttpMethod.Post, "odata/Group", token, group + "}"))["value"]);
            // The member list goes in User2; the group's own fields are resent with it.
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/Group/UpdateGroupMember", token, group + $",\"GroupId\":{groupId},\"User2\":[{{\"UserId\":{userId}}}]}}").StatusCode);
            var permissionId = (int)Json(Send(HttpMethod.Post, "odata/Permission", token, "{\"Name\":\"Approve\"}"))["PermissionId"];
            Send(HttpMethod.Post, "api/Group/UpdateGroupPrivilage", token,
                group + $",\"GroupId\":{groupId},\"Permission\":[{{\"PermissionId\":{permissionId}}}],\"NavigationDetail\":[{{\"NavigationDetailId\":1}}]}}");
            // TotalMember counts the one user added above.
            Assert.Equal(1, (int)Get("api/Group/GetGroup?$filter=Name eq 'Makers'", token)["Items"].Single()["TotalMember"]);
            Assert.Equal(1, (int)Get($"odata/Group({groupId})/NavigationDetail", token)["value"].Single()["NavigationDetailId"]);

            // The seeded default administrator group (GroupId 0 of company 1), lent to this company:
            // a role change puts two new users there; one is taken out, and a non-member stays out.
            Execute("UPDATE `Group` SET CompanyId = @p0 WHERE GroupId = 0", companyId);
            var members = new[] { "a", "b" }.Select(o =>
            {
                // Each member is created as a plain LOCAL user of this company before a role is
                // given.
                var member = new JObject { ["UserName"] = name + o, ["PasswordHash"] = "Pass#1", ["ProviderKey"] = "LOCAL", ["Email"] = name + o + "@test.local", ["IsActive"] = true, ["IsDeleted"] = false, ["CompanyId"] = companyId };
                member["UserId"] = Json(Send(HttpMethod.Post, "odata/User", token, member.ToString()))["UserId"];
                // Giving role 3 through a PUT is what puts the member into group 0, as the final
                // membership check expects.
                member["Role"] = JArray.Parse("[{\"RoleId\":3}]");
                Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Put, $"odata/User({member["UserId"]})", token, member.ToString()).StatusCode);
                return (int)member["UserId"];
            }).ToList();
            // The main user is moved to role 2 and is expected to keep only that role.
            Send(HttpMethod.Post, "api/Group/UpdateGroupUserRole", token, $"{{\"UserId\":{userId},\"Role\":[{{\"RoleId\":2}}]}}");
            Send(HttpMethod.Post, "api/Group/RemoveUserInGroupAdministrator", token, $"{{\"UserId\":{members[0]},\"CompanyId\":{companyId}}}");
            // Removing the main user, never a member of group 0, must leave the group's other
            // members untouched.
            Send(HttpMethod.Post, "api/Group/RemoveUserInGroupAdministrator", token, $"{{\"UserId\":{userId},\"CompanyId\":{companyId}}}");
            using (var context = new SelridexEntities())
            {
                Assert.Equal(new[] { 2 }, context.User.Include("Role").Single(o => o.UserId == userId).Role.Select(o => o.RoleId));
                // Of the two members added through role 3, only the one not removed remains.
                Assert.Equal(new[] { members[1] }, context.Group.Include("User2").Single(o => o.GroupId == 0).User2.Select(o => o.UserId));
            }
            // Removes every member of group 0, not only this test's, and gives the group back to
            // company 1.
            Execute("DELETE FROM UserGroup WHERE GroupId = 0; UPDATE `Group` SET CompanyId = 1 WHERE GroupId = 0");

            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "api/Group/DeleteGroup?groupId=" + groupId, token).StatusCode);
            using (var context = new SelridexEntities())
                Assert.False(context.Group.Any(o => o.GroupId == groupId) || context.Permission.Any(o => o.Group.Any(g => g.GroupId == groupId)));
        }

        [Fact]
        public void UsersAndRolesAreChangedAndDeletedWithTheirLinks()
        {
            var token = Token(NewCompanyUser(Licence), Password, "LOCAL");
            var name = "u" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var user = new JObject { ["UserName"] = name, ["PasswordHash"] = "Pass#1", ["ProviderKey"] = "LOCAL", ["Email"] = name + "@test.local", ["IsActive"] = true, ["IsDeleted"] = false };

            var id = (int)Json(Send(HttpMethod.Post, "odata/User", token, user.ToString()))["UserId"];
            // A second POST of the same user name returns a message in "value" instead of a new
            // user.
            Assert.Equal("This user already exists", (string)Json(Send(HttpMethod.Post, "odata/User", token, user.ToString()))["value"]);
            var roleId = (int)Json(Send(HttpMethod.Post, "odata/Role", token, "{\"Name\":\"Auditor\"}"))["RoleId"];
            user["UserId"] = id;
            user["PasswordHash"] = "Pass#2";
            // The PUT changes the password and sets two roles, the new Auditor role and role 3,
            // which the checks below read back.
            user["Role"] = JArray.Parse($"[{{\"RoleId\":{roleId}}},{{\"RoleId\":3}}]");
            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Put, $"odata/User({id})", token, user.ToString()).StatusCode);
            Assert.NotNull(Token(name, "Pass#2", "LOCAL"));
            Assert.Equal(2, Get($"odata/User({id})/Role", token)["value"].Count());

            // A role still held by a user can be deleted; the user is deleted after it and then
            // reads as 404.
            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Delete, $"odata/Role({roleId})", token).StatusCode);
            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Delete, $"odata/User({id})", token).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Get, $"odata/User({id})", token).StatusCode);
        }

        [Fact]
        public void UsersOfTheUserRoleNeitherAddNorChangeUsers()
        {
            var admin = NewCompanyUser(Licence);
            var token = Token(NewCompanyUser(Licence, roleId: 3), Password, "LOCAL");
            // The body reuses an existing user name, yet a role 3 caller must get 401, not the
            // duplicate message, so the role check comes first.
            var user = new JObject { ["UserName"] = admin, ["PasswordHash"] = "Pass#1", ["ProviderKey"] = "LOCAL", ["Email"] = admin + "@test.local", ["IsActive"] = true, ["IsDeleted"] = false };
            var id = UserId(admin);

            Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Post, "odata/User", token, user.ToString()).StatusCode);
            user["UserId"] = id;
            Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Put, $"odata/User({id})", token, user.ToString()).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Send(new HttpMethod("PATCH"), $"odata/User({id})", token, "{\"DisplayName\":\"Changed\"}").StatusCode);
            // The refused PATCH must not have changed the stored display name.
            Assert.NotEqual("Changed", Scalar("SELECT DisplayName FROM `User` WHERE UserId = @p0", id));
            // The admin still signs in with the original password, so the refused PUT changed
            // nothing either.
            Assert.NotNull(Token(admin, Password, "LOCAL"));
        }

        [Fact]
        public void TitlesAreStampedWithTheCompanyAndUser()
        {
            var name = NewCompanyUser(Licence);
            var token = Token(name, Password, "LOCAL");

            // Only a code is posted; the company and creator come from the signed-in user.
            var title = Json(Send(HttpMethod.Post, "odata/Title", token, "{\"Code\":\"Mr\"}"));
            Assert.Equal((int)Get("api/Account/Profile", token)["User"]["CompanyId"], (int)title["CompanyId"]);
            Assert.Equal(UserId(name), (int)title["CreatedBy"]);
            var id = (int)title["TitleId"];
            // The PATCH tries to move the title to company 1, but the check below expects the
            // original company to stay.
            Assert.Equal(HttpStatusCode.NoContent, Send(new HttpMethod("PATCH"), $"odata/Title({id})", token, "{\"Code\":\"Dr\",\"CompanyId\":1}").StatusCode);
            Assert.Equal("Dr " + title["CompanyId"], Scalar("SELECT CONCAT_WS(' ', Code, CompanyId) FROM Title WHERE TitleId = @p0", id));
            // A title the administrator made in 2024, changed by this user.
            Execute("UPDATE Title SET CreatedBy = 1, CreatedDate = '2024-01-31' WHERE TitleId = @p0", id);
            var changed = (JObject)Get($"odata/Title({id})", token);
            // The OData context annotation is removed so the object read back can be sent as a PUT
            // body.
            changed.Remove("@odata.context");
            changed["Code"] = "Prof";
            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Put, $"odata/Title({id})", token, changed.ToString()).StatusCode);
            // After the PUT, the code changes while the creator and creation date set above stay,
            // and ModifiedBy becomes this user.
            Assert.Equal($"Prof 1 2024-01-31 {UserId(name)}", Scalar("SELECT CONCAT_WS(' ', Code, CreatedBy, DATE(CreatedDate), ModifiedBy) FROM Title WHERE TitleId = @p0", id));
            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Delete, $"odata/Title({id})", token).StatusCode);
        }
    }
}
