/*
 * Ties the ASP.NET application lifetime to database query notifications. Application_Start builds
 * an entity context only to read its connection string, starts SqlDependency on that string, then
 * starts the job agent. Application_End stops SqlDependency on the same connection string.
 */
using System.Web;
using System.Web.Routing;
using Autofac;
using Autofac.Integration.WebApi;
using DORDANOR.Selridex.Model.Context;
using DORDANOR.Selridex.Model.Entities;
using Newtonsoft.Json;
using SqlDependency = QueryNotifications.SqlDependency;
using System.Data.Entity;
namespace DORDANOR.Selridex.API
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        //QueueType
        protected void Application_Start()
        {
            using (var context = new SelridexEntities())
                SqlDependency.Start(context.Database.Connection.ConnectionString);
            // The SQL Server Agent stand-in that runs the database jobs.
            SelridexEntities.StartJobAgent();
        }

        protected void Application_End()
        {
            using (var context = new SelridexEntities())
                SqlDependency.Stop(context.Database.Connection.ConnectionString);
        }

    }
}
