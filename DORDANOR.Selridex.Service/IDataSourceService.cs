/*
 * Declares the data-source service contract, joining the generic DataSource service with
 * IDataSource; PopulateData takes a DataSourceCustomModel and returns a DataSource, and
 * UpdateDataSource takes the same model and returns nothing.
 */
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using Service.Pattern;

namespace DORDANOR.Selridex.Service
{
    /// <summary>
    /// Class DataSource Service Interface
    /// </summary>
    public interface IDataSourceService : IService<DataSource>, IDataSource
    {

        DataSource PopulateData(DataSourceCustomModel entity);
        void UpdateDataSource(DataSourceCustomModel entity);

    }
}
