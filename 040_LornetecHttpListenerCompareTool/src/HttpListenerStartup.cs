/*
 * Builds the OWIN request pipeline for the local HTTP listener. An optional per-request session
 * middleware runs first, then Web API with request logging, attribute and convention routes, a
 * container that creates the controllers and their shared services, snake_case JSON and a CORS
 * policy. The pipe name provider passed in is both handed to the middleware and registered in the
 * container, so both work with one object. With snake_case, a property named FileToken is written
 * and read as file_token.
 */
using System.Web.Http;
using Autofac;
using Lornetec.Dms.Imanage.Config;
using Lornetec.HttpListener.Common;
using Lornetec.HttpListener.CompareTool.Controllers;
using Lornetec.HttpListener.CompareTool.Controllers.V2;
using Lornetec.HttpListener.CompareTool.Services;
using Owin;
using System.Net.Http.Formatting;
using System.Web.Http.Cors;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Newtonsoft.Json.Serialization;
using ImanageController = Lornetec.HttpListener.CompareTool.Controllers.ImanageController;

namespace Lornetec.HttpListener.CompareTool
{
    public class HttpListenerStartup
    {
        /// <summary>
        /// Set up middleware, mostly to do with routing.
        /// </summary>
        public static void Configuration(
            IAppBuilder app,
            IPipeNameProvider pipeNameProvider)
        {
            // IMPORTANT: UserSessionMiddleware must run BEFORE Web API processes the request
            if (pipeNameProvider is PerRequestPipeNameProvider perRequestProvider)
            {
                // This receives the same object that is registered in the container below. For any
                // other provider type this middleware is not added at all.
                app.Use<UserSessionMiddleware>(perRequestProvider);
            }

            var config = new HttpConfiguration();
            // Message handlers wrap every request that reaches Web API, before routing picks a
            // controller, so requests that end at the fallback route are covered too.
            config.MessageHandlers.Add(new RequestLoggingHandler());
            config.MapHttpAttributeRoutes();

            var builder = new ContainerBuilder();

            // Autofac gives types registered without a lifetime a new instance per resolve.
            // Controllers are therefore fresh each time, while the SingleInstance services below
            // are shared for the life of the container.
            builder.RegisterType<ImanageController>();
            builder.RegisterType<HtmlCompareController>();
            builder.RegisterType<PingController>();
            builder.RegisterType<FallbackController>();
            builder.RegisterType<FileUploadController>();
            builder.RegisterType<TextUploadController>();
            builder.RegisterType<ComparisonController>();

            // V2
            builder.RegisterType<CapabilitiesController>();
            builder.RegisterType<FilesController>();
            builder.RegisterType<DmsController>();
            builder.RegisterType<ProfilesController>();
            builder.RegisterType<CompareController>();
            builder.RegisterType<HealthController>();
            builder.RegisterType<ExternalSelectController>();
            builder.RegisterType<TelemetryController>();
            builder.RegisterType<PreferencesController>();
            builder.RegisterType<TempFilesController>();

            // SingleInstance means one object for the whole listener, so any state these services
            // keep is seen by every request.
            builder.RegisterType<DefaultImanageConfig>()
                .AsSelf()
                .SingleInstance();
           builder.RegisterType<RegistryImanageEndpointStore>()
                .As<IImanageEndpointStore>()
                .SingleInstance();
           builder.RegisterType<DefaultImanageEndpointProvider>()
                .As<IImanageEndpointProvider>()
                .SingleInstance();
           builder.RegisterType<LiveImanageConfigurationRegistry>()
                .As<IImanageConfigurationRegistry>()
                .SingleInstance();
            builder.RegisterType<ImanageConfig>()
                .As<IImanageConfig>()
                .SingleInstance();
            builder.RegisterType<FileTokenService>()
                .As<IFileTokenService>()
                .SingleInstance();
            builder.RegisterType<LongRunningTaskRegistry>()
                .AsSelf()
                .SingleInstance();
            // This registers the caller's existing object rather than a type, so controllers
            // receive exactly the provider the session middleware was given above.
            builder.RegisterInstance(pipeNameProvider)
                   .As<IPipeNameProvider>()
                   .SingleInstance();

            // The container is built once all registrations are made. The resolver then lets Web
            // API create the registered controllers with their constructor dependencies filled in.
            var container = builder.Build();
            config.DependencyResolver = new AutofacDependencyResolver(container);

            // Should come before MapHttpRoute and UseWebApi
            config.Formatters.Add(new PlainTextFormatter());

            // Routes
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            // This route matches only the empty path and sends the site root to the Index action
            // of the controller named in its defaults.
            config.Routes.MapHttpRoute(
                name: "Root",
                routeTemplate: "",
                defaults: new { controller = "Imanage", action = "Index" }
            );

            // The catch-all template matches any path, so any route tried after it would never be
            // reached; it has to stay last.
            config.Routes.MapHttpRoute(
                name: "Fallback",
                routeTemplate: "{*path}",
                defaults: new { controller = "Fallback", action = "HandleUnmatchedRoute" }
            );

            // Holy hell. This changes the API to use snake case. Super important!
            config.Formatters.JsonFormatter.SerializerSettings.ContractResolver =
                new DefaultContractResolver
                {
                    NamingStrategy = new SnakeCaseNamingStrategy()
                };

            // Add CORS support for local frontend.
            var policy = new PrivateNetworkAccessCorsPolicyProvider();
            // Web API asks this provider for a CORS policy on each request. It is attached here,
            // before UseWebApi hands the finished config to OWIN.
            config.EnableCors(policy);

            // Add OWIN support.
            app.UseWebApi(config);
        }
    }
}
