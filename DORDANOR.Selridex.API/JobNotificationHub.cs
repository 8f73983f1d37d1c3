/*
 * Pushes job counters from the JobNotification table to every connected SignalR client. Each hub
 * method opens a connection from the DefaultConnection string, attaches a change dependency to its
 * SELECT, reads the first row into Int16 fields and broadcasts a subset through the global hub
 * context. When a dependency reports a Change, its handler calls the same hub method again, which
 * re-reads, registers a fresh dependency and broadcasts again, so updates keep flowing after the
 * first client call. The five methods differ only in the columns they read and the client callback
 * they invoke.
 */
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using System.Configuration;
using SqlConnection = MySqlConnector.MySqlConnection;
using SqlCommand = MySqlConnector.MySqlCommand;
using SqlDataReader = MySqlConnector.MySqlDataReader;
using SqlDependency = QueryNotifications.SqlDependency;
using OnChangeEventHandler = QueryNotifications.OnChangeEventHandler;
using SqlNotificationEventArgs = QueryNotifications.SqlNotificationEventArgs;
using SqlNotificationType = QueryNotifications.SqlNotificationType;
using System.Linq;
using System.Web;
using System;
using System.Data;
using Repository.Pattern.UnitOfWork;

namespace DORDANOR.Selridex.API {
    /// <summary>
    /// Clients address the hub by this name, not by the class name.
    /// </summary>
    [HubName("jobNotificationHub")]
    public class JobNotificationHub : Hub {
        private readonly string _dbConnectionString;

        /// <summary>
        /// These fields mirror columns of the JobNotification table. ASP.NET SignalR creates a new
        /// hub instance per invocation, so they hold values only within one call, between parsing
        /// and broadcasting.
        /// </summary>
        private Int16 _jobFeedingCount;
        private Int16 _jobFileExcelCount;
        private Int16 _jobFileTextCount;
        private Int16 _jobFileExcelErrorCount;
        private Int16 _jobValidationCount;
        private Int16 _jobGenerateCount;
        private Int16 _jobUploadExcelCount;
        private Int16 _jobArchiveCount;

        public JobNotificationHub() {
            _jobFeedingCount = 0;
            _jobFileExcelCount = 0;
            _jobFileTextCount = 0;
            _jobFileExcelErrorCount = 0;
            _jobValidationCount = 0;
            _jobGenerateCount = 0;
            _jobUploadExcelCount = 0;
            _jobArchiveCount = 0;
        }

        /// <summary>
        /// Reads the six routine counters and pushes them to all clients. It is also the target of
        /// Dependency_Routine_OnChange, so each reported table change re-runs it.
        /// </summary>
        [HubMethodName("getRoutineJobNotifications")]
        public void getRoutineJobNotifications() {
            string conString = _dbConnectionString;

            // The connection string is looked up on every call. If DefaultConnection is missing
            // from configuration, the indexer returns null and reading ConnectionString throws.
            using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString)) {

                string query = @"SELECT JobFileExcelCount,JobFileTextCount,JobFileExcelErrorCount,JobValidationCount,JobUploadExcelCount,JobArchiveCount FROM [APP].[JobNotification]";
                using (SqlCommand cmd = new SqlCommand(query, con)) {
                    // A newly constructed connection is closed, so this opens it. The using blocks
                    // dispose it once the row is read.
                    if (con.State == ConnectionState.Closed)
                        con.Open();

                    // The dependency is attached before ExecuteReader, so it is bound to the same
                    // command that then runs.
                    AddRoutineSQLDependency(cmd);

                    SqlDataReader reader = cmd.ExecuteReader();
                    DataTable dataTable = new DataTable();
                    // Load consumes the whole reader into memory, even though only one row is used
                    // below.
                    dataTable.Load(reader);
                    // Only the first row is used. With no rows, item is null and the indexers
                    // below throw NullReferenceException before anything is broadcast.
                    DataRow item = dataTable.AsEnumerable().ToList().Select(x => x).FirstOrDefault();

                    // Each value goes through ToString and then Int16.Parse. A count outside
                    // -32768..32767, such as 40000, throws OverflowException, and a NULL column
                    // cannot be parsed.
                    _jobFileExcelCount = Int16.Parse(item["JobFileExcelCount"].ToString());
                    _jobFileTextCount = Int16.Parse(item["JobFileTextCount"].ToString());
                    _jobFileExcelErrorCount = Int16.Parse(item["JobFileExcelErrorCount"].ToString());
                    _jobValidationCount = Int16.Parse(item["JobValidationCount"].ToString());
                    _jobUploadExcelCount = Int16.Parse(item["JobUploadExcelCount"].ToString());
                    _jobArchiveCount = Int16.Parse(item["JobArchiveCount"].ToString());
                }
            }

            // The broadcast uses the global hub context rather than this instance's Clients. The
            // same call then works whether the method was entered from a client or from a
            // dependency change handler.
            var context = GlobalHost.ConnectionManager.GetHubContext<JobNotificationHub>();
            // Clients.All is dynamic, so the callback name and argument order must match the
            // client-side handler exactly. Here the order is excel, text, excel error, validation,
            // upload excel, archive.
            context.Clients.All.recieveRoutineNotification(_jobFileExcelCount, _jobFileTextCount, _jobFileExcelErrorCount
                , _jobValidationCount, _jobUploadExcelCount, _jobArchiveCount);
        }

        /// <summary>
        /// Follows the same flow as the routine method, but reads the feeding and generate
        /// counters, the two columns the routine query leaves out.
        /// </summary>
        [HubMethodName("getFeedingJobNotifications")]
        public void getFeedingJobNotifications() {
            string conString = _dbConnectionString;

            using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString)) {

                string query = @"SELECT JobFeedingCount,JobGenerateCount FROM [APP].[JobNotification]";
                using (SqlCommand cmd = new SqlCommand(query, con)) {
                    if (con.State == ConnectionState.Closed)
                        con.Open();

                    AddFeedingSQLDependency(cmd);

                    SqlDataReader reader = cmd.ExecuteReader();
                    DataTable dataTable = new DataTable();
                    dataTable.Load(reader);
                    var item = dataTable.AsEnumerable().ToList().Select(x => x).FirstOrDefault();

                    _jobFeedingCount = Int16.Parse(item["JobFeedingCount"].ToString());
                    _jobGenerateCount = Int16.Parse(item["JobGenerateCount"].ToString());
                }
            }

            var context = GlobalHost.ConnectionManager.GetHubContext<JobNotificationHub>();
            context.Clients.All.recieveFeedingNotification(_jobFeedingCount, _jobGenerateCount);
        }

        /// <summary>
        /// Like the routine method without JobArchiveCount. Its five values go to
        /// recievePartialNotification in the same order as the SELECT.
        /// </summary>
        [HubMethodName("getPartialJobNotifications")]
        public void getPartialJobNotifications() {
            string conString = _dbConnectionString;

            using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString)) {

                string query = @"SELECT JobFileExcelCount,JobFileTextCount,JobFileExcelErrorCount,JobValidationCount,JobUploadExcelCount FROM [APP].[JobNotification]";
                using (SqlCommand cmd = new SqlCommand(query, con)) {
                    if (con.State == ConnectionState.Closed)
                        con.Open();

                    AddPartialSQLDependency(cmd);

                    SqlDataReader reader = cmd.ExecuteReader();
                    DataTable dataTable = new DataTable();
                    dataTable.Load(reader);
                    var item = dataTable.AsEnumerable().ToList().Select(x => x).FirstOrDefault();

                    _jobFileExcelCount = Int16.Parse(item["JobFileExcelCount"].ToString());
                    _jobFileTextCount = Int16.Parse(item["JobFileTextCount"].ToString());
                    _jobFileExcelErrorCount = Int16.Parse(item["JobFileExcelErrorCount"].ToString());
                    _jobValidationCount = Int16.Parse(item["JobValidationCount"].ToString());
                    _jobUploadExcelCount = Int16.Parse(item["JobUploadExcelCount"].ToString());
                }
            }

            var context = GlobalHost.ConnectionManager.GetHubContext<JobNotificationHub>();
            context.Clients.All.recievePartialNotification(_jobFileExcelCount, _jobFileTextCount, _jobFileExcelErrorCount
                , _jobValidationCount, _jobUploadExcelCount);
        }

        /// <summary>
        /// Single-column variant: only JobUploadExcelCount is read. The other fields stay zero in
        /// this instance and are not sent.
        /// </summary>
        [HubMethodName("getUploadExcelJobNotifications")]
        public void getUploadExcelJobNotifications() {
            string conString = _dbConnectionString;

            using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString)) {

                string query = @"SELECT JobUploadExcelCount FROM [APP].[JobNotification]";
                using (SqlCommand cmd = new SqlCommand(query, con)) {
                    if (con.State == ConnectionState.Closed)
                        con.Open();

                    AddUploadExcelSQLDependency(cmd);

                    SqlDataReader reader = cmd.ExecuteReader();
                    DataTable dataTable = new DataTable();
                    dataTable.Load(reader);
                    var item = dataTable.AsEnumerable().ToList().Select(x => x).FirstOrDefault();

                    _jobUploadExcelCount = Int16.Parse(item["JobUploadExcelCount"].ToString());
                }
            }

            var context = GlobalHost.ConnectionManager.GetHubContext<JobNotificationHub>();
            context.Clients.All.recieveUploadExcelNotification(_jobUploadExcelCount);
        }

        /// <summary>
        /// Single-column variant for JobArchiveCount, broadcast through recieveArchiveNotification.
        /// </summary>
        [HubMethodName("getArchiveJobNotifications")]
        public void getArchiveJobNotifications() {
            string conString = _dbConnectionString;

            using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString)) {

                string query = @"SELECT JobArchiveCount FROM [APP].[JobNotification]";
                using (SqlCommand cmd = new SqlCommand(query, con)) {
                    if (con.State == ConnectionState.Closed)
                        con.Open();

                    AddArchiveSQLDependency(cmd);

                    SqlDataReader reader = cmd.ExecuteReader();
                    DataTable dataTable = new DataTable();
                    dataTable.Load(reader);
                    var item = dataTable.AsEnumerable().ToList().Select(x => x).FirstOrDefault();

                    _jobArchiveCount = Int16.Parse(item["JobArchiveCount"].ToString());
                }
            }

            var context = GlobalHost.ConnectionManager.GetHubContext<JobNotificationHub>();
            context.Clients.All.recieveArchiveNotification(_jobArchiveCount);
        }

        /// <summary>
        /// Each Add*SQLDependency method pairs a command with one specific change handler. The
        /// dependency object lives only in a local variable, and nothing in this class keeps or
        /// unsubscribes it.
        /// </summary>
        private void AddRoutineSQLDependency(SqlCommand sqlCommand) {
            SqlDependency dependency = new SqlDependency(sqlCommand);
            dependency.OnChange += new OnChangeEventHandler(Dependency_Routine_OnChange);
        }

        private void AddFeedingSQLDependency(SqlCommand sqlCommand) {
            SqlDependency dependency = new SqlDependency(sqlCommand);
            dependency.OnChange += new OnChangeEventHandler(Dependency_Feeding_OnChange);
        }

        private void AddPartialSQLDependency(SqlCommand sqlCommand) {
            SqlDependency dependency = new SqlDependency(sqlCommand);
            dependency.OnChange += new OnChangeEventHandler(Dependency_Partial_OnChange);
        }

        private void AddUploadExcelSQLDependency(SqlCommand sqlCommand) {
            SqlDependency dependency = new SqlDependency(sqlCommand);
            dependency.OnChange += new OnChangeEventHandler(Dependency_UploadExcel_OnChange);
        }

        private void AddArchiveSQLDependency(SqlCommand sqlCommand) {
            SqlDependency dependency = new SqlDependency(sqlCommand);
            dependency.OnChange += new OnChangeEventHandler(Dependency_ArchiveSQL_OnChange);
        }

        /// <summary>
        /// Only SqlNotificationType.Change re-runs the query. Any other notification type returns
        /// at once, so this path registers no new dependency.
        /// </summary>
        private void Dependency_Routine_OnChange(object sender, SqlNotificationEventArgs e) {
            if (e.Type == SqlNotificationType.Change) {
                JobNotificationHub jobNotificationHub = new JobNotificationHub();
                // Runs on this same hub instance and reuses its fields. It ends in a broadcast to
                // all clients through the global context.
                getRoutineJobNotifications();
            }
        }

        /// <summary>
        /// Same rule as the routine handler: only a Change re-runs the feeding query and registers
        /// a new feeding dependency.
        /// </summary>
        private void Dependency_Feeding_OnChange(object sender, SqlNotificationEventArgs e) {
            if (e.Type == SqlNotificationType.Change) {
                JobNotificationHub jobNotificationHub = new JobNotificationHub();
                getFeedingJobNotifications();
            }
        }

        /// <summary>
        /// Same rule: only a Change re-reads the five partial counters and registers a new
        /// dependency.
        /// </summary>
        private void Dependency_Partial_OnChange(object sender, SqlNotificationEventArgs e) {
            if (e.Type == SqlNotificationType.Change) {
                JobNotificationHub jobNotificationHub = new JobNotificationHub();
                getPartialJobNotifications();
            }
        }

        /// <summary>
        /// Same rule: only a Change re-reads JobUploadExcelCount and registers a new dependency.
        /// </summary>
        private void Dependency_UploadExcel_OnChange(object sender, SqlNotificationEventArgs e) {
            if (e.Type == SqlNotificationType.Change) {
                JobNotificationHub jobNotificationHub = new JobNotificationHub();
                getUploadExcelJobNotifications();
            }
        }

        /// <summary>
        /// Same rule: only a Change re-reads JobArchiveCount and registers a new dependency.
        /// </summary>
        private void Dependency_ArchiveSQL_OnChange(object sender, SqlNotificationEventArgs e) {
            if (e.Type == SqlNotificationType.Change) {
                JobNotificationHub jobNotificationHub = new JobNotificationHub();
                getArchiveJobNotifications();
            }
        }

        /// <summary>
        /// The lifecycle overrides only defer to the base Hub. No per-connection state is tracked,
        /// and every broadcast goes to all clients.
        /// </summary>
        public override System.Threading.Tasks.Task OnConnected() {
            return base.OnConnected();
        }

        public override System.Threading.Tasks.Task OnDisconnected(bool stopCalled) {
            return base.OnDisconnected(stopCalled);
        }

        public override System.Threading.Tasks.Task OnReconnected() {
            return base.OnReconnected();
        }

    }
}
