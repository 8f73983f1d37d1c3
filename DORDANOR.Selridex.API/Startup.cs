/*
 * Sets up the OWIN pipeline for the API in one pass. Configuration first adds OAuth bearer tokens,
 * then builds an Autofac container that supplies controllers, services, entity contexts, unit of
 * work and repositories. Web API filters, CORS, routes and an OData model over the entity types
 * are then added to a single HttpConfiguration, which becomes the Web API middleware, and SignalR
 * is mapped last. The static OAuthOptions uses default settings and is what ConfigureAuth hands to
 * the bearer token middleware.
 */
using System;
using System.Data.Entity;
using System.Net.Http.Formatting;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Dependencies;
using Microsoft.AspNet.OData.Batch;
using Microsoft.AspNet.OData.Builder;
using Microsoft.AspNet.OData.Extensions;
using Autofac;
using Autofac.Integration.WebApi;
using DORDANOR.Selridex.API;
using DORDANOR.Selridex.API.Identity;
using DORDANOR.Selridex.Model.Context;
using DORDANOR.Selridex.Model.Entities;
using DORDANOR.Selridex.Model.StoredProcedures.Context;
using Microsoft.AspNet.SignalR;
using Microsoft.Owin;
using Microsoft.Owin.Security.OAuth;
using Newtonsoft.Json;
using Owin;
using Repository.Pattern.DataContext;
using Repository.Pattern.Ef6;
using Repository.Pattern.Repositories;
using Repository.Pattern.UnitOfWork;

[assembly: OwinStartup(typeof(Startup))]

namespace DORDANOR.Selridex.API
{
    public class Startup
    {
        /// <summary>
        /// Runs before any static member is used, so ConfigureAuth always sees a non-null
        /// OAuthOptions.
        /// </summary>
        static Startup()
        {
            OAuthOptions = new OAuthAuthorizationServerOptions();
        }

        public static OAuthAuthorizationServerOptions OAuthOptions { get; private set; }

        // Untuk konfigurasi autentikasi, silakan kunjungi http://go.microsoft.com/fwlink/?LinkId=301864
        public static void ConfigureAuth(IAppBuilder app)
        {
            // Mengonfigurasi pembuatan token akses yang ringkas.
            app.UseOAuthBearerTokens(OAuthOptions);
        }


        /// <summary>
        /// Registers by convention every API controller in this assembly, and every type in the
        /// service assembly whose name ends in Service under all of its interfaces, with one
        /// instance per HTTP request.
        /// </summary>
        private static IContainer RegisterServices()
        {
            var builder = new ContainerBuilder();
            // Register controllers
            builder.RegisterApiControllers(Assembly
                .GetExecutingAssembly());

            // Register Services
            // OR You can register types by convention
            builder.RegisterAssemblyTypes(Assembly.Load("DORDANOR.Selridex.Service")).Where(t => t.Name.EndsWith("Service")).AsImplementedInterfaces().InstancePerRequest();

            //Register DataContext 
            builder.RegisterType<SelridexEntities>().As<IDataContextAsync>().InstancePerRequest();

            //Register UnitOfWork
            builder.RegisterType<UnitOfWork>().As<IUnitOfWorkAsync>().InstancePerRequest();

            //Register StoredProcedure
            builder.RegisterType<SelridexEntities>().As<IStoredProcedure>().InstancePerRequest();
            // SelridexEntities is registered three times as separate components, so within one
            // request IDataContextAsync, IStoredProcedure and ICustomStoredProcedure each resolve
            // to a different context instance.
            builder.RegisterType<SelridexEntities>().As<ICustomStoredProcedure>().InstancePerRequest();



            //Register LoginProvider
            builder.RegisterType<DomainUserLoginProvider>().As<ILoginProvider>().InstancePerLifetimeScope();



            // Register Repositories
            builder.RegisterGeneric(typeof(Repository<>)).As(typeof(IRepositoryAsync<>)).InstancePerLifetimeScope();

            // Of the registrations above, the InstancePerRequest ones resolve only inside a Web
            // API request scope. The login provider and the generic repositories use
            // InstancePerLifetimeScope, which inside that scope also gives one instance per
            // request.
            return builder.Build();
        }
        /// <summary>
        /// Must run before the configuration is handed to UseWebApi so that controllers are
        /// activated through the Autofac container rather than by default construction.
        /// </summary>
        public static void ConfigureComposition(HttpConfiguration config)
        {
            var container = RegisterServices();
            config.DependencyResolver = new AutofacWebApiDependencyResolver(container);
        }

        /// <summary>
        /// Configures the web API.
        /// </summary>
        /// <param name="config">The configuration.</param>
        public static void ConfigureWebApi(HttpConfiguration config)
        {

            // Filters in config.Filters are global and apply to every action on this
            // configuration, the OData endpoints included.
            config.Filters.Add(new SelridexWebApiLicenseAttribute());
            config.Filters.Add(new LoggerRequestAttribute.LogException());

            // Allows any origin, header and method; the fourth argument sets the exposed headers.
            // Adding Content-Disposition there lets browser scripts read it, for example a
            // download's file name.
            var cors = new EnableCorsAttribute("*", "*", "*", "*");
            cors.ExposedHeaders.Add("Content-Disposition");
            config.EnableCors(cors);
            // Drops any identity the host already set, so HostAuthenticationFilter authenticates
            // requests only from the OAuth bearer token.
            config.SuppressDefaultHostAuthentication();
            config.Filters.Add(new HostAuthenticationFilter(OAuthDefaults.AuthenticationType));
            // Entities whose navigation properties point back at each other would otherwise make
            // serialization throw; looping references are simply left out of the JSON.
            config.Formatters.JsonFormatter.SerializerSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;

            // Web API rute
            config.MapHttpAttributeRoutes();

            // Convention route for controllers without attribute routes: api/Segmen/5 maps to
            // SegmenController with id 5, and the id may be omitted.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            // Every action now needs an authenticated user unless it is marked AllowAnonymous;
            // with bearer-only authentication, a request without a valid token gets 401.
            config.Filters.Add(new AuthorizeAttribute());

            // Each entity set is named after its CLR type name, so Company is served at
            // odata/Company.
            var builder = new ODataConventionModelBuilder();
            builder.EntitySet<Company>(typeof(Company).Name);
            builder.EntitySet<User>(typeof(User).Name);
            builder.EntitySet<Group>(typeof(Group).Name);
            builder.EntitySet<Theme>(typeof(Theme).Name);
            builder.EntitySet<Navigation>(typeof(Navigation).Name);
            builder.EntitySet<Role>(typeof(Role).Name);
            builder.EntitySet<DataSource>(typeof(DataSource).Name);
            builder.EntitySet<ReportablePeriod>(typeof(ReportablePeriod).Name);
            builder.EntitySet<Segmen>(typeof(Segmen).Name);
            builder.EntitySet<SegmenDetail>(typeof(SegmenDetail).Name);
            builder.EntitySet<SegmenFeedingHistory>(typeof(SegmenFeedingHistory).Name);
            builder.EntitySet<SegmenFileHistory>(typeof(SegmenFileHistory).Name);
            builder.EntitySet<Menu>(typeof(Menu).Name);
            builder.EntitySet<Delimiter>(typeof(Delimiter).Name);
            builder.EntitySet<CompanyReportingType>(typeof(CompanyReportingType).Name);
            builder.EntitySet<ReportingType>(typeof(ReportingType).Name);
            builder.EntitySet<Regulator>(typeof(Regulator).Name);
            builder.EntitySet<RegulatorReportingType>(typeof(RegulatorReportingType).Name);
            builder.EntitySet<Permission>(typeof(Permission).Name);
            builder.EntitySet<FileNameHeader>(typeof(FileNameHeader).Name);
            builder.EntitySet<OtherReference>(typeof(OtherReference).Name);
            builder.EntitySet<Reference>(typeof(Reference).Name);
            builder.EntitySet<ReferenceHistory>(typeof(ReferenceHistory).Name);
            builder.EntitySet<FileNameHeader>(typeof(FileNameHeader).Name);
            builder.EntitySet<FileNameHeaderDetail>(typeof(FileNameHeaderDetail).Name);
            builder.EntitySet<InitialDelimiter>(typeof(InitialDelimiter).Name);
            builder.EntitySet<InitialFileNameHeader>(typeof(InitialFileNameHeader).Name);
            builder.EntitySet<InitialFileNameHeaderDetail>(typeof(InitialFileNameHeaderDetail).Name);
            builder.EntitySet<InitialReference>(typeof(InitialReference).Name);
            builder.EntitySet<InitialSegmen>(typeof(InitialSegmen).Name);
            builder.EntitySet<InitialSegmenDetail>(typeof(InitialSegmenDetail).Name);
            builder.EntitySet<InitialConditional>(typeof(InitialConditional).Name);
            builder.EntitySet<InitialConditionalDetail>(typeof(InitialConditionalDetail).Name);
            builder.EntitySet<Job>(typeof(Job).Name);
            builder.EntitySet<JobStep>(typeof(JobStep).Name);
            builder.EntitySet<SegmenFileHistory>(typeof(SegmenFileHistory).Name);
            builder.EntitySet<SegmenVersionHistory>(typeof(SegmenVersionHistory).Name);
            builder.EntitySet<Operation>(typeof(Operation).Name);
            builder.EntitySet<Conditional>(typeof(Conditional).Name);
            builder.EntitySet<ConditionalDetail>(typeof(ConditionalDetail).Name);
            builder.EntitySet<SegmenValidationResult>(typeof(SegmenValidationResult).Name);
            builder.EntitySet<SegmenValidationResultDetail>(typeof(SegmenValidationResultDetail).Name);
            // RegularExpression, Operation1 and ReportingPeriodFile set their key with HasKey
            // because RegexId, OperationId and ReportingFileId do not match the Id or TypeName+Id
            // key convention.
            builder.EntitySet<RegularExpression>(typeof(RegularExpression).Name).EntityType.HasKey(o => o.RegexId);
            builder.EntitySet<Conditional>(typeof(Conditional).Name);
            builder.EntitySet<ConditionalDetail>(typeof(ConditionalDetail).Name);
            builder.EntitySet<Operation1>(typeof(Operation1).Name).EntityType.HasKey(o => o.OperationId);
            builder.EntitySet<SegmentRelation>(typeof(SegmentRelation).Name);
            builder.EntitySet<ValidationLog>(typeof(ValidationLog).Name);
            builder.EntitySet<DataPartial>(typeof(DataPartial).Name);
            builder.EntitySet<Title>(typeof(Title).Name);
            builder.EntitySet<DataPartialDetail>(typeof(DataPartialDetail).Name); builder.EntitySet<NavigationDetail>(typeof(NavigationDetail).Name);
            builder.EntitySet<ReportingPeriodFile>(typeof(ReportingPeriodFile).Name).EntityType.HasKey(o => o.ReportingFileId);
            builder.EntitySet<TransactionLogRepository>(typeof(TransactionLogRepository).Name);
            // MasterSegmen (the rows of api/Segmen/ListMasterSegmen) is no entity type: as one derived
            // from Segmen, $select on the Segmen sets would test for it in a query EF cannot translate.
            builder.Ignore<DORDANOR.Selridex.Model.StoredProcedures.Model.MasterSegmen>();

            // GetEdmModel turns the registrations made so far into the model the OData route
            // serves, so an entity set added after this line would not appear in it.
            var model = builder.GetEdmModel();

            // OData endpoints live under the "odata" prefix, next to the "api" routes; the query
            // options are switched on for them first.
            config.Select().Expand().Filter().OrderBy().MaxTop(null).Count();
            // OData routing picks the controller named after the entity set, so odata/User goes to
            // UserController.
            config.MapODataServiceRoute("odata", "odata", model);
            // ODataQueryOptions parameters of the api/... actions need the OData services there too.
            config.EnableDependencyInjection();
            // Adds the query filter that applies OData query options such as $filter and $orderby
            // to actions returning IQueryable, including those under api/.
            config.AddODataQueryFilter();



        }

        /// <summary>
        /// Startups the configuration.
        /// </summary>
        /// <param name="app">The application.</param>
        public void Configuration(IAppBuilder app)
        {
            // For more information on how to configure your application, visit http://go.microsoft.com/fwlink/?LinkID=316888

            ConfigureAuth(app);

            var config = new HttpConfiguration();
            ConfigureComposition(config);
            ConfigureWebApi(config);
            // ConfigureAuth ran first, so the bearer token middleware sits ahead of Web API and
            // has set the user before HostAuthenticationFilter reads it.
            app.UseWebApi(config);

            // Detailed errors send hub exception messages to clients, and JSONP allows
            // cross-domain connections; SignalR is mapped after Web API at its default /signalr
            // path.
            var hubConfiguration = new HubConfiguration
            {
                EnableDetailedErrors = true,
                EnableJSONP = true
            };

            app.MapSignalR(hubConfiguration);
        }
    }
    /// <summary>
    /// Authorize filter built from a role list; the roles are joined with commas into Roles, so the
    /// user must be in at least one of them.
    /// </summary>
    public class WebApiAuthorizeAttribute : AuthorizeAttribute
    {
        public WebApiAuthorizeAttribute(params string[] roles)
        {
            this.Roles = string.Join(",", roles);
        }


        /// <summary>
        /// Calls only the base handler, which answers with 401 Unauthorized.
        /// </summary>
        protected override void HandleUnauthorizedRequest(System.Web.Http.Controllers.HttpActionContext ctx)
        {
            base.HandleUnauthorizedRequest(ctx);
        }
    }
}
