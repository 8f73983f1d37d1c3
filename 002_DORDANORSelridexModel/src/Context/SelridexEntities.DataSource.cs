using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace DORDANOR.Selridex.Model.Context
{
    public partial class SelridexEntities : IDataSource
    {
        public IEnumerable<string> GetListColumn(int? dataSourceId, string tableName)
        {
            throw new NotImplementedException("GetListColumn");
        }

        public IEnumerable<string> GetListDatabase(string serverName, int? port, string userName, string password)
        {
            throw new NotImplementedException("GetListDatabase");
        }

        public IEnumerable<string> GetListSchema(string serverName, int? port, string userName, string password, string databaseName)
        {
            throw new NotImplementedException("GetListSchema");
        }

        public IEnumerable<string> GetListTable(int? dataSourceId)
        {
            throw new NotImplementedException("GetListTable");
        }

        public IEnumerable<string> TestConnectionCsv(string filePath)
        {
            throw new NotImplementedException("TestConnectionCsv");
        }

        public int? TestConnectionOracle(string hostName, int? port, string userName, string password, string serviceName)
        {
            throw new NotImplementedException("TestConnectionOracle");
        }

        public int? TestConnectionSqlServer(string serverName, int? port, string userName, string password)
        {
            throw new NotImplementedException("TestConnectionSqlServer");
        }

        public DynamicDto GetSampleDataCsv(string filePath, int? delimiterId, int? firstRow)
        {
            throw new NotImplementedException("GetSampleDataCsv");
        }

        public void AddOracleServerLink(int datasourceId)
        {
            throw new NotImplementedException("AddOracleServerLink");
        }

        public void EncryptPasswordDataSource(int dataSourceId, string passwordText)
        {
            throw new NotImplementedException("EncryptPasswordDataSource");
        }

        public string DecryptPasswordDataSource(int dataSourceId)
        {
            throw new NotImplementedException("DecryptPasswordDataSource");
        }

        public Task<int> DeleteDataSource(int datasourceId, int processBy)
        {
            throw new NotImplementedException("DeleteDataSource");
        }
    }
}
