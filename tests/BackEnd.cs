using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using DORDANOR.Selridex.Model.Context;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Service;
using MySqlConnector;
using Newtonsoft.Json.Linq;
using Repository.Pattern.Ef6;
using Xunit;

// The tests share one back end and its every-company rows (templates, job counters): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Selridex.Tests
{
    /// <summary>
    /// The test back end that scripts/test.sh starts (nginx + fastcgi-mono-server4 + MariaDB),
    /// and the test's own data in its database.
    /// </summary>
    public static class BackEnd
    {
        public const string Password = "Test#Pass1";
        public static readonly HttpClient Client = new HttpClient
        {
            BaseAddress = new Uri(Environment.GetEnvironmentVariable("SELRIDEX_URL") ?? "http://127.0.0.1:8081/"),
            Timeout = TimeSpan.FromSeconds(60)
        };

        public static HttpResponseMessage Send(HttpMethod method, string url, string token = null, string json = null)
        {
            var request = new HttpRequestMessage(method, url);
            if (token != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            if (json != null)
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            return Client.SendAsync(request).Result;
        }

        /// <summary>
        /// The same request with each of these bodies, all sent at once as several users would;
        /// the answers in the order of the bodies.
        /// </summary>
        public static HttpResponseMessage[] SendAtOnce(HttpMethod method, string url, string token, params string[] jsons)
        {
            ServicePointManager.FindServicePoint(Client.BaseAddress).ConnectionLimit = jsons.Length;
            return System.Threading.Tasks.Task.WhenAll(jsons.Select(json =>
            {
                var request = new HttpRequestMessage(method, url) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                return Client.SendAsync(request);
            })).Result;
        }

        public static JToken Json(HttpResponseMessage response)
        {
            return JToken.Parse(response.Content.ReadAsStringAsync().Result);
        }

        public static string Token(string userName, string password, string providerKey)
        {
            var response = Send(HttpMethod.Post, "api/Account/Token", json:
                new JObject { ["UserName"] = userName, ["Password"] = password, ["ProviderKey"] = providerKey }.ToString());
            return response.StatusCode == HttpStatusCode.OK ? (string)Json(response)["AccessToken"] : null;
        }

        /// <summary>
        /// A company of the test's own, with the given licence text in Company.Version (null: no
        /// licence), and a LOCAL user of it with the given role ("Sys Admin" unless another is
        /// given), added through UserService as the program adds users, in an active group of its
        /// company holding every access name unless privileges is false. Returns the user name;
        /// the password is Password.
        /// </summary>
        public static string NewCompanyUser(string licence, bool privileges = true, int roleId = 1)
        {
            var name = "t" + Guid.NewGuid().ToString("N").Substring(0, 12);
            using (var context = new SelridexEntities())
            {
                var unitOfWork = new UnitOfWork(context);
                var company = new Company { AppTitle = name, Version = licence == null ? null : Encoding.UTF8.GetBytes(licence) };
                new Repository<Company>(context, unitOfWork).Insert(company);
                unitOfWork.SaveChanges();
                var user = new User
                {
                    UserName = name, PasswordHash = Password, ProviderKey = "LOCAL", Email = name + "@test.local",
                    IsActive = true, IsDeleted = false, CompanyId = company.CompanyId
                };
                user.Role.Add(context.Role.Find(roleId));
                new UserService(new Repository<User>(context, unitOfWork)).Insert(user);
                unitOfWork.SaveChanges();
                if (privileges)
                {
                    Execute("INSERT INTO `Group` (Name, IsActive, CompanyId) VALUES (@p0, 1, @p1)", name, company.CompanyId);
                    Execute("INSERT INTO UserGroup (UserId, GroupId) SELECT @p0, GroupId FROM `Group` WHERE Name = @p1", user.UserId, name);
                    Execute("INSERT INTO GroupNavigationDetail (GroupId, NavigationDetailId) SELECT g.GroupId, d.NavigationDetailId FROM `Group` g, NavigationDetail d WHERE g.Name = @p0", name);
                }
            }
            return name;
        }

        /// <summary>Uploads the form (its field "file") as the seeded admin: POST api/UploadFile/FileUpload.</summary>
        public static HttpResponseMessage PostFile(string name, HttpContent form)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "api/UploadFile/FileUpload?filepath=" + name) { Content = form };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token("admin", "Selridex#1", "LOCAL"));
            return Client.SendAsync(request).Result;
        }

        public static string Scalar(string sql, params object[] values)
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

        public static int Execute(string sql, params object[] values)
        {
            using (var connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString))
            using (var command = new MySqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }
    }
}
