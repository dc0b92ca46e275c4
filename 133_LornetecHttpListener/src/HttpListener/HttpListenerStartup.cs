/*
 * Sets up the OWIN Web API pipeline: attribute routes first, then an Autofac container as the
 * dependency resolver, three convention routes, snake_case JSON and a CORS policy provider, before
 * attaching everything with UseWebApi. RegisterContainers builds the container that supplies
 * controllers and shared services. PipeNameProviderInstance is static state that the host must set
 * before Configuration runs. If it is still null, IPipeNameProvider is never registered, and any
 * controller that takes it in its constructor cannot be resolved.
 */
using System.Net.Http.Formatting;
using System.Web.Http;
using Autofac;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Dms.Imanage.Config;
using Lornetec.HttpListener.Common;
using Lornetec.HttpListener.HttpListener.V2;
using Lornetec.HttpListener.Services;
using Newtonsoft.Json.Serialization;
using Owin;

#nullable enable
namespace Lornetec.HttpListener.HttpListener
{
    public class HttpListenerStartup
    {
        /// <summary>
        /// Starts as null despite its non-nullable type; RegisterContainers only registers it when
        /// it has been assigned.
        /// </summary>
        public static IPipeNameProvider PipeNameProviderInstance { get; set; } = null!;


        public static void Configuration(IAppBuilder app)
        {
            var httpConfiguration = new HttpConfiguration();
            // Attribute routes such as "text/upload" and "v2/capabilities" are added before the
            // convention routes, so they are matched first.
            httpConfiguration.MapHttpAttributeRoutes();

#pragma warning disable CA2000 // Dispose of autofac container exactly once.
            var container = RegisterContainers();
#pragma warning restore CA2000

            // Web API asks this resolver for each controller, so any controller that is not
            // registered in the container cannot be built through it.
            httpConfiguration.DependencyResolver = new SimpleAutofacDependencyResolver(container);


            httpConfiguration.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            // The empty template matches only the bare root URL and sends it to the Index action
            // of the Imanage controller.
            httpConfiguration.Routes.MapHttpRoute(
                name: "Root",
                routeTemplate: "",
                defaults: new { controller = "Imanage", action = "Index" }
            );

            // Catch-all route for any URL that no other route matches.
            httpConfiguration.Routes.MapHttpRoute(
                name: @"Fallback",
                routeTemplate: @"{*path}",
                defaults: new { controller = @"Fallback", action = @"HandleUnmatchedRoute" });

            // Converts .NET property names to snake_case, so StructuredCapabilities becomes
            // structured_capabilities; names that are already lowercase with underscores stay the
            // same.
            httpConfiguration.Formatters.JsonFormatter.SerializerSettings.ContractResolver =
                new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() };

            var cors = new PrivateNetworkAccessCorsPolicyProvider();
            httpConfiguration.EnableCors(cors);

            app.UseWebApi(httpConfiguration);
        }


        private static IContainer RegisterContainers()
        {
            var builder = new ContainerBuilder();

            // Standard V1 services
            builder.RegisterType<ImanageController>();
            // Controllers registered without a lifetime use the Autofac default, which creates a
            // new instance on each resolve.
            builder.RegisterType<HtmlCompareController>();
            builder.RegisterType<FallbackController>();
            builder.RegisterType<FileUploadController>();
            builder.RegisterType<TextUploadController>();
            builder.RegisterType<ComparisonController>();

            // V2 controllers
            builder.RegisterType<CapabilitiesController>();
            builder.RegisterType<FilesController>();
            builder.RegisterType<DmsController>();
            builder.RegisterType<ProfilesController>();
            builder.RegisterType<CompareController>();
            builder.RegisterType<HealthController>();
            builder.RegisterType<ExternalSelectController>();
            builder.RegisterType<TelemetryController>();
            builder.RegisterType<PreferencesController>();
            // SingleInstance keeps one shared object per container for these configuration types.
            builder.RegisterType<DefaultImanageConfig>().AsSelf().SingleInstance();
            builder.RegisterType<ImanageConfig>().As<IImanageConfig>().SingleInstance();
            builder.RegisterType<DefaultImanageEndpointProvider>().As<IImanageEndpointProvider>().SingleInstance();

            // V2 Services
            builder.RegisterType<FileTokenService>().As<IFileTokenService>().SingleInstance();
            // Autofac register the LRT at the HttpListener level, so it's shared across all sub-services within this
            builder.RegisterType<LongRunningTaskRegistry>().AsSelf().SingleInstance();

            // Guards against registering a null instance when the host has not set the static
            // provider.
            if (PipeNameProviderInstance != null)
            {
                builder.RegisterInstance(PipeNameProviderInstance).As<IPipeNameProvider>().SingleInstance();
            }

            var container = builder.Build();
            return container;
        }
    }
}
