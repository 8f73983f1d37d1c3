using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Service.Utilities;
using MySqlConnector;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace DORDANOR.Selridex.Model.Context
{
    /// <summary>
    /// The sources of data sources. MariaDB stands in for SQL Server and Oracle source servers:
    /// both are reached with MySqlConnector at the row's ServerName (an Oracle host) and Port, in
    /// DatabaseName (an Oracle source: ServiceName_SID). A CSV source (Type "CSV") is the folder
    /// Path, whose files are its tables, read with the row's Delimiter (Code, the separating text)
    /// and FirstRow (the row holding the column names, 1-based). Stored passwords use the
    /// reversible encryption of user passwords with the DataSourcePasswordKey setting.
    /// </summary>
    public partial class SelridexEntities : IDataSource
    {
        private const int SampleRows = 10;

        public IEnumerable<string> GetListColumn(int? dataSourceId, string tableName)
        {
            var source = DataSource.FirstOrDefault(o => o.DataSourceId == dataSourceId);
            if (source == null) return null;
            if (source.Type == "CSV")
                return ReadCsv(Path.Combine(source.Path, tableName), source.DelimiterId, source.FirstRow)?.FirstOrDefault();
            return ReadNames(() => OpenSource(source), "SELECT COLUMN_NAME FROM information_schema.COLUMNS"
                + " WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @p0 ORDER BY ORDINAL_POSITION", tableName);
        }

        public IEnumerable<string> GetListDatabase(string serverName, int? port, string userName, string password)
        {
            return ReadNames(() => Open(SourceConnection(serverName, port, userName, password, null)), "SHOW DATABASES");
        }

        /// <summary>
        /// A MariaDB database has no schemas of its own: it is the one schema that it lists.
        /// </summary>
        public IEnumerable<string> GetListSchema(string serverName, int? port, string userName, string password, string databaseName)
        {
            return ReadNames(() => Open(SourceConnection(serverName, port, userName, password, null)),
                "SELECT SCHEMA_NAME FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = @p0", databaseName);
        }

        public IEnumerable<string> GetListTable(int? dataSourceId)
        {
            var source = DataSource.FirstOrDefault(o => o.DataSourceId == dataSourceId);
            if (source == null) return null;
            if (source.Type == "CSV") return TestConnectionCsv(source.Path);
            return ReadNames(() => OpenSource(source), "SELECT TABLE_NAME FROM information_schema.TABLES"
                + " WHERE TABLE_SCHEMA = DATABASE() ORDER BY TABLE_NAME");
        }

        /// <summary>
        /// The names of the files in the folder (or the file) at filePath; null when there is none.
        /// </summary>
        public IEnumerable<string> TestConnectionCsv(string filePath)
        {
            if (Directory.Exists(filePath))
                return Directory.GetFiles(filePath).Select(Path.GetFileName).OrderBy(o => o).ToList();
            return File.Exists(filePath) ? new List<string> { Path.GetFileName(filePath) } : null;
        }

        public int? TestConnectionOracle(string hostName, int? port, string userName, string password, string serviceName)
        {
            return TestConnection(SourceConnection(hostName, port, userName, password, serviceName), "SELECT 1 FROM DUAL");
        }

        public int? TestConnectionSqlServer(string serverName, int? port, string userName, string password)
        {
            return TestConnection(SourceConnection(serverName, port, userName, password, null), "SELECT 1");
        }

        /// <summary>
        /// The column names (the first row read) and the rows after them, at most SampleRows.
        /// </summary>
        public DynamicDto GetSampleDataCsv(string filePath, int? delimiterId, int? firstRow)
        {
            var rows = ReadCsv(filePath, delimiterId, firstRow) ?? new List<string[]>();
            return new DynamicDto { Column = rows.FirstOrDefault() ?? new string[0], Data = rows.Skip(1).Take(SampleRows).ToList() };
        }

        /// <summary>
        /// Records the link of an Oracle source, named after the data source; the procedures
        /// reach the source from the row itself.
        /// </summary>
        public void AddOracleServerLink(int dataSourceId)
        {
            Database.ExecuteSqlCommand("UPDATE DataSource SET LinkServer = @p0 WHERE DataSourceId = @p1", "ORACLE_" + dataSourceId, dataSourceId);
        }

        public void EncryptPasswordDataSource(int dataSourceId, string passwordText)
        {
            Database.ExecuteSqlCommand("UPDATE DataSource SET Password = @p0 WHERE DataSourceId = @p1",
                StringUtility.Encrypt(passwordText, PasswordKey), dataSourceId);
        }

        public string DecryptPasswordDataSource(int dataSourceId)
        {
            var password = DataSource.Where(o => o.DataSourceId == dataSourceId).Select(o => o.Password).FirstOrDefault();
            return password == null ? null : StringUtility.Decrypt(password, PasswordKey);
        }

        /// <summary>
        /// The soft delete of UpdateDataSource: the segments mapped to the source are unpublished,
        /// their columns unmapped, and the source marked deleted.
        /// </summary>
        public Task<int> DeleteDataSource(int dataSourceId, int processBy)
        {
            return Database.ExecuteSqlCommandAsync(
                "UPDATE Segmen SET IsPublished = 0, ModifiedBy = @p1, ModifiedDate = NOW(3)"
                + " WHERE SegmenId IN (SELECT SegmenId FROM SegmenDetail WHERE DataSourceId = @p0);"
                + " UPDATE SegmenDetail SET DataSourceId = NULL, SourceTableName = NULL, SourceColumnName = NULL,"
                + " IsReplaceActive = 0, Version = 0, ModifiedBy = @p1, ModifiedDate = NOW(3) WHERE DataSourceId = @p0;"
                + " UPDATE DataSource SET IsDeleted = 1, ModifiedBy = @p1, ModifiedDate = NOW(3) WHERE DataSourceId = @p0",
                dataSourceId, processBy);
        }

        private static string PasswordKey => ConfigurationManager.AppSettings["DataSourcePasswordKey"];

        /// <summary>
        /// Opens a connection to the source database of a SQL Server or Oracle data source row.
        /// </summary>
        internal static MySqlConnection OpenSource(DataSource source)
        {
            return Open(SourceConnection(source));
        }

        private static MySqlConnection Open(string connectionString)
        {
            var connection = new MySqlConnection(connectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// The rows of a delimited file from firstRow on (1-based; the first is the column names),
        /// split by the Code of the delimiter (a comma without one); null when there is no file.
        /// </summary>
        internal List<string[]> ReadCsv(string filePath, int? delimiterId, int? firstRow)
        {
            if (!File.Exists(filePath)) return null;
            var delimiter = Delimiter.Where(o => o.DelimiterId == delimiterId).Select(o => o.Code).FirstOrDefault() ?? ",";
            return File.ReadLines(filePath).Skip(Math.Max(firstRow ?? 1, 1) - 1)
                .Select(line => line.Split(new[] { delimiter }, StringSplitOptions.None)).ToList();
        }

        private static string SourceConnection(DataSource source)
        {
            return SourceConnection(source.ServerName, source.Port, source.UserName,
                source.Password == null ? null : StringUtility.Decrypt(source.Password, PasswordKey),
                source.Type == "ORACLE" ? source.ServiceName_SID : source.DatabaseName);
        }

        private static string SourceConnection(string server, int? port, string userName, string password, string database)
        {
            var builder = new MySqlConnectionStringBuilder { Server = server, UserID = userName, Password = password, Database = database };
            if (port.HasValue) builder.Port = (uint)port.Value;
            return builder.ConnectionString;
        }

        /// <summary>
        /// The first column of what the query gives; null when the source cannot be reached.
        /// </summary>
        private static List<string> ReadNames(Func<MySqlConnection> open, string sql, params object[] values)
        {
            try
            {
                using (var connection = open())
                using (var command = new MySqlCommand(sql, connection))
                {
                    for (int i = 0; i < values.Length; i++)
                        command.Parameters.AddWithValue("@p" + i, values[i]);
                    var names = new List<string>();
                    using (var reader = command.ExecuteReader())
                        while (reader.Read()) names.Add(reader.GetString(0));
                    return names;
                }
            }
            catch (DbException)
            {
                return null;
            }
        }

        /// <summary>
        /// 1 when the source answers the query, 0 when it cannot be reached.
        /// </summary>
        private static int? TestConnection(string connectionString, string sql)
        {
            try
            {
                using (var connection = Open(connectionString))
                using (var command = new MySqlCommand(sql, connection))
                {
                    return Convert.ToInt32(command.ExecuteScalar());
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
