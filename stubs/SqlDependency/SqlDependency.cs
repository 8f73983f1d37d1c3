// Stand-in for SQL Server's query notifications (System.Data.SqlClient.SqlDependency), which
// MariaDB does not offer: a dependency re-runs its command's query on its own connection every
// QueryNotificationPollMilliseconds (appSettings, default 1000) while a listener is started, and
// raises OnChange once, with SqlNotificationType.Change, when the query's result differs from the
// result it had when the dependency was made.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using System.Threading;
using MySqlConnector;

namespace QueryNotifications
{
    /// <summary>
    /// Only Change exists here; the real enum also has Subscribe and Unknown.
    /// </summary>
    public enum SqlNotificationType
    {
        Change
    }

    public class SqlNotificationEventArgs : EventArgs
    {
        public SqlNotificationEventArgs(SqlNotificationType type)
        {
            Type = type;
        }

        public SqlNotificationType Type { get; private set; }
    }

    public delegate void OnChangeEventHandler(object sender, SqlNotificationEventArgs e);

    public class SqlDependency
    {
        private static readonly HashSet<string> Listeners = new HashSet<string>();
        private static readonly List<SqlDependency> Pending = new List<SqlDependency>();
        private static Timer _timer;

        private readonly MySqlConnection _connection;
        private readonly string _query;
        private readonly List<KeyValuePair<string, object>> _parameters = new List<KeyValuePair<string, object>>();
        private readonly string _snapshot;

        public event OnChangeEventHandler OnChange;

        /// <summary>
        /// The real dependency is registered when its command later runs and needs a started
        /// listener; this one runs the query itself at once, started listener or not.
        /// </summary>
        public SqlDependency(MySqlCommand command)
        {
            _connection = command.Connection.Clone();
            _query = command.CommandText;
            foreach (MySqlParameter parameter in command.Parameters)
                _parameters.Add(new KeyValuePair<string, object>(parameter.ParameterName, parameter.Value));
            _snapshot = ReadResult();
            lock (Pending)
                Pending.Add(this);
        }

        public static bool Start(string connectionString)
        {
            lock (Pending)
            {
                var started = Listeners.Add(connectionString);
                if (_timer == null)
                {
                    var period = int.Parse(ConfigurationManager.AppSettings["QueryNotificationPollMilliseconds"] ?? "1000");
                    _timer = new Timer(_ => Poll(), null, period, period);
                }
                return started;
            }
        }

        public static bool Stop(string connectionString)
        {
            lock (Pending)
            {
                var stopped = Listeners.Remove(connectionString);
                if (Listeners.Count == 0 && _timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
                return stopped;
            }
        }

        private static void Poll()
        {
            List<SqlDependency> dependencies;
            lock (Pending)
                dependencies = new List<SqlDependency>(Pending);
            foreach (var dependency in dependencies)
            {
                try
                {
                    // Fires only when the rows read back as text differ, so a write that leaves
                    // them equal stays silent, where SQL Server notifies on changes to the rows.
                    if (dependency.ReadResult() == dependency._snapshot)
                        continue;
                }
                catch (MySqlException)
                {
                    continue;
                }
                lock (Pending)
                    Pending.Remove(dependency);
                var handler = dependency.OnChange;
                if (handler != null)
                    handler(dependency, new SqlNotificationEventArgs(SqlNotificationType.Change));
            }
        }

        private string ReadResult()
        {
            var text = new StringBuilder();
            using (var connection = _connection.Clone())
            using (var command = new MySqlCommand(_query, connection))
            {
                foreach (var parameter in _parameters)
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                            text.Append(Convert.ToString(reader.GetValue(i))).Append('\u001f');
                        text.Append('\u001e');
                    }
                }
            }
            return text.ToString();
        }
    }
}
