/*
 * Maintains stored data-source definitions and probes CSV files, Oracle and SQL Server sources for
 * the client. Insert and update first save the row through the unit of work, then optionally store
 * an encrypted password and register an Oracle server link, both keyed by the saved DataSourceId.
 * Listing, test and sample endpoints pass request values straight to IDataSourceService and return
 * its result unchanged. Decrypting a stored password is the only endpoint here with a role
 * attribute.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System.Web.Http;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using DORDANOR.Selridex.API.ViewModels;
using DORDANOR.Selridex.Service;
using Repository.Pattern.UnitOfWork;
using Repository.Pattern.Infrastructure;

namespace DORDANOR.Selridex.API.Controllers.API
{
    [RoutePrefix("api/DataSource")]
    public class CustomDataSourceController : SelridexApiController
    {
        private readonly IDataSourceService _service;
        private readonly IUnitOfWorkAsync _unitOfWorkAsync;
        private readonly IAppConfigService _configService;
        public CustomDataSourceController(
            IUnitOfWorkAsync unitOfWorkAsync,
            IDataSourceService service,
            IAppConfigService configService)
        {
            _unitOfWorkAsync = unitOfWorkAsync;
            _service = service;
            _configService = configService;
        }

        /// <summary>
        /// Limited to the "Sys Admin" and "Admin" roles; the response is the stored password in
        /// decrypted form.
        /// </summary>
        [HttpGet]
        [Route("GetDecryptDataSource")]
        [LoggerAttribute("Get Decrypt Data Source")]
        [WebApiAuthorize("Sys Admin", "Admin")]
        public string GetDecryptDataSource(int dataSourceId)
        {
            return _service.DecryptPasswordDataSource(dataSourceId);
        }

        [HttpPost]
        [Route("InsertDataSource")]
        [LoggerAttribute("Insert Data Source")]
        public IHttpActionResult InsertDataSource(DataSourceCustomModel dataSource)
        {
            // PopulateData maps the posted model to an entity; ObjectState.Added makes the unit of
            // work insert it, and the created and modified fields get the same user.
            var result = _service.PopulateData(dataSource);
            result.ObjectState = ObjectState.Added;
            result.ModifiedBy = UserId;
            result.ModifiedDate = DateTime.Now;
            result.CreatedBy = UserId;
            result.CreatedDate = DateTime.Now;
            _service.Insert(result);
            // The save comes first so that result.DataSourceId refers to the stored row before the
            // password and link calls use it.
            _unitOfWorkAsync.SaveChanges();
            // A null or empty PasswordText skips encryption, so no password is written on this
            // request.
            if (!string.IsNullOrEmpty(dataSource.PasswordText)) _service.EncryptPasswordDataSource(result.DataSourceId, dataSource.PasswordText);
            // The type match is exact and case-sensitive: only "ORACLE" adds a server link, while
            // "Oracle" does not.
            if (result.Type.Equals("ORACLE")) _service.AddOracleServerLink(result.DataSourceId);
            return Ok();
        }
        [HttpPost]
        [Route("UpdateDataSource")]
        [LoggerAttribute("Update Data Source")]
        public async Task<IHttpActionResult> UpdateDataSource(DataSourceCustomModel dataSource)
        {
            // Only the modified stamps are set here; after the awaited save, the same password and
            // Oracle-link steps as in InsertDataSource run.
            dataSource.ModifiedBy = UserId;
            dataSource.ModifiedDate = DateTime.Now;
            _service.UpdateDataSource(dataSource);
            await _unitOfWorkAsync.SaveChangesAsync();
            if (!string.IsNullOrEmpty(dataSource.PasswordText)) _service.EncryptPasswordDataSource(dataSource.DataSourceId, dataSource.PasswordText);
            if (dataSource.Type.Equals("ORACLE")) _service.AddOracleServerLink(dataSource.DataSourceId);
            return Ok();
        }
        [HttpGet]
        [Route("ListColumn")]
        [LoggerAttribute("Get List Column From Source")]
        public IEnumerable<string> GetListColumn(int? dataSourceId, string tableName)
        {
            return _service.GetListColumn(dataSourceId, tableName);
        }

        [HttpGet]
        [Route("ListDatabase")]
        [LoggerAttribute("Get List Database From Source")]
        public IEnumerable<string> GetListDatabase(string serverName, int? port, string userName, string password)
        {
            // Takes connection details directly instead of a DataSourceId, so databases and
            // schemas can be listed before a source is saved.
            return _service.GetListDatabase(serverName, port, userName, password);
        }
       
        [HttpGet]
        [Route("ListSchema")]
        [LoggerAttribute("Get List Schema From Source")]
        public IEnumerable<string> GetListSchema(string serverName, int? port, string userName, string password, string databaseName)
        {
            return _service.GetListSchema(serverName,port,userName,password,databaseName);
        }

        [HttpGet]
        [Route("ListTable")]
        [LoggerAttribute("Get List Table From Source")]
        public IEnumerable<string> GetListTable(int? dataSourceId)
        {
            return _service.GetListTable(dataSourceId);
        }
        [HttpPost]
        [Route("TestConnectionCsv")]
        [LoggerAttribute("Test Connection To CSV File Source")]
        public IEnumerable<string> TestConnectionCsv(DataSourceParam param)
        {
            // Each test uses only its own fields of DataSourceParam: FilePath for CSV, then host,
            // port, credentials and service name for Oracle, and server name, port and credentials
            // for SQL Server.
            return _service.TestConnectionCsv(param.FilePath);
        }

        [HttpPost]
        [Route("TestConnectionOracle")]
        [LoggerAttribute("Test Connection To Oracle Source")]
        public int? TestConnectionOracle(DataSourceParam param)
        {
            return _service.TestConnectionOracle(param.HostName, param.Port, param.UserName, param.Password, param.ServiceName);
        }

        [HttpPost]
        [Route("TestConnectionSqlServer")]
        [LoggerAttribute("Test Connection To Sql Server Source")]
        public int? TestConnectionSqlServer(DataSourceParam param)
        {
            return _service.TestConnectionSqlServer(param.ServerName, param.Port, param.UserName, param.Password);
        }
        [HttpGet]
        [Route("ViewDataCsv")]
        [LoggerAttribute("Get List Data Sample From CSV File Source")]
        public DynamicDto ViewDataCsv(string filePath, int? delimiterId, int? firstRow)
        {
            // The nullable delimiterId and firstRow are passed on unchanged, null included.
            return _service.GetSampleDataCsv(filePath, delimiterId,firstRow);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes the injected unit of work on managed disposal.
                _unitOfWorkAsync.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
