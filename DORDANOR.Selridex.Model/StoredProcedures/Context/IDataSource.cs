/*
 * Declares data source operations. These list databases, schemas, tables and columns, and test SQL
 * Server, Oracle and CSV connections. They also sample CSV rows, add an Oracle server link, handle
 * a data source's password and delete a data source.
 */
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DORDANOR.Selridex.Model.StoredProcedures.Context
{
    public interface IDataSource
    {
        IEnumerable<string> GetListColumn(int? dataSourceId, string tableName);
        /// <summary>
        /// The database and schema listings take explicit server credentials rather than a data
        /// source id.
        /// </summary>
        IEnumerable<string> GetListDatabase(string serverName, int? port, string userName, string password);
        IEnumerable<string> GetListSchema(string serverName, int? port, string userName, string password, string databaseName);
        IEnumerable<string> GetListTable(int? dataSourceId);
        IEnumerable<string> TestConnectionCsv(string filePath);
        /// <summary>
        /// The connection tests return int? rather than bool, so a null result is possible.
        /// </summary>
        int? TestConnectionOracle(string hostName, int? port, string userName, string password, string serviceName);
        int? TestConnectionSqlServer(string serverName, int? port, string userName, string password);
        DynamicDto GetSampleDataCsv(string filePath, int? delimiterId, int? firstRow);
        void AddOracleServerLink(int dataSourceId);
        /// <summary>
        /// The password is passed in as plain text for a given id, and DecryptPasswordDataSource
        /// reads it back by that same id.
        /// </summary>
        void EncryptPasswordDataSource(int dataSourceId, string passwordText);
        string DecryptPasswordDataSource(int dataSourceId);
        Task<int> DeleteDataSource(int dataSourceId, int processBy);

    }
}
