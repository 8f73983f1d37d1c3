/*
 * Maintains data source definitions and forwards connection tests, metadata listings, CSV
 * sampling, Oracle linked-server setup and password encryption to the stored-procedure object. The
 * two mapping methods null the model's Password before casting, so passwords pass only through
 * EncryptPasswordDataSource and DecryptPasswordDataSource, keyed by data source id. Setting a
 * password therefore takes a separate EncryptPasswordDataSource call with the data source's id.
 */
using Repository.Pattern.Repositories;
using Service.Pattern;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.Repository.Repositories;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace DORDANOR.Selridex.Service
{
    public class DataSourceService : Service<DataSource>, IDataSourceService, IDataSource
    {
        private readonly IRepositoryAsync<DataSource> _repository;
        private readonly ICustomStoredProcedure _customStoredProcedures;
        public DataSourceService(IRepositoryAsync<DataSource> repository, ICustomStoredProcedure customStoredProcedures) : base(repository)
        {
            _repository = repository;
            _customStoredProcedures = customStoredProcedures;
        }

        #region Data Source

        public DataSource PopulateData(DataSourceCustomModel entity)
        {
            // Nulling Password first means the returned DataSource carries no password taken from
            // the model.
            entity.Password = null;
            return DataSourceRepository.CastModel(entity);
        }

        public void UpdateDataSource(DataSourceCustomModel entity)
        {
            entity.Password = null;
            // A model flagged IsDeleted is removed through the repository helper instead of being
            // updated. In both branches the change is only handed to the repository here.
            if (entity.IsDeleted)
                DataSourceRepository.DeleteDataSource(_repository, entity);
            else
                _repository.Update(DataSourceRepository.CastModel(entity));
        }

        #endregion

        #region Data Source

        /// <summary>
        /// Each listing method turns a null stored-procedure result into an empty list, so callers
        /// can enumerate the result without a null check.
        /// </summary>
        public IEnumerable<string> GetListColumn(int? dataSourceId, string tableName)
        {
            var result = _customStoredProcedures.GetListColumn(dataSourceId, tableName);
            return result ?? new List<string>();
        }

        public IEnumerable<string> GetListDatabase(string serverName, int? port, string userName, string password)
        {
            var result = _customStoredProcedures.GetListDatabase(serverName, port, userName, password);
            return result ?? new List<string>();
        }

        public IEnumerable<string> GetListSchema(string serverName, int? port, string userName, string password, string databaseName)
        {
            var result = _customStoredProcedures.GetListSchema(serverName, port, userName, password, databaseName);
            return result ?? new List<string>();
        }

        public IEnumerable<string> GetListTable(int? dataSourceId)
        {
            var result = _customStoredProcedures.GetListTable(dataSourceId);
            return result ?? new List<string>();
        }
        #endregion

        #region Data Source

        /// <summary>
        /// Unlike the listing methods, the connection-test methods return the stored-procedure
        /// result unchanged, including null.
        /// </summary>
        public IEnumerable<string> TestConnectionCsv(string filePath)
        {
            return _customStoredProcedures.TestConnectionCsv(filePath);
        }

        public int? TestConnectionOracle(string hostName, int? port, string userName, string password, string serviceName)
        {
            return _customStoredProcedures.TestConnectionOracle(hostName, port, userName, password, serviceName);
        }

        public int? TestConnectionSqlServer(string serverName, int? port, string userName, string password)
        {
            return _customStoredProcedures.TestConnectionSqlServer(serverName, port, userName, password);
        }
        #endregion

        #region DataSource
        public DynamicDto GetSampleDataCsv(string filePath, int? delimiterId, int? firstRow)
        {
            return _customStoredProcedures.GetSampleDataCsv(filePath, delimiterId, firstRow);
        }
        /// <summary>
        /// The linked-server setup for this data source id is done entirely by the stored
        /// procedure.
        /// </summary>
        public void AddOracleServerLink(int dataSourceId)
        {
            _customStoredProcedures.AddOracleServerLink(dataSourceId);
        }

        #endregion

        #region Datasource Password
        public void EncryptPasswordDataSource(int dataSourceId, string passwordText)
        {
            _customStoredProcedures.EncryptPasswordDataSource(dataSourceId, passwordText);
        }

        public string DecryptPasswordDataSource(int dataSourceId)
        {
            return _customStoredProcedures.DecryptPasswordDataSource(dataSourceId);
        }

        /// <summary>
        /// Returns the stored procedure's task without awaiting it, so any error surfaces when the
        /// caller awaits.
        /// </summary>
        public Task<int> DeleteDataSource(int dataSourceId, int processBy)
        {
            return _customStoredProcedures.DeleteDataSource(dataSourceId, processBy);
        }
        #endregion
    }
}
