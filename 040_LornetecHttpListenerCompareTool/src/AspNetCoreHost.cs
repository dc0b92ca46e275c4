/*
 * Hosts the local HTTP API on Kestrel, bound to localhost on the configured port, and exposes
 * starting and stopping as plain blocking calls. Run builds a WebApplication. It registers the
 * injected config and pipe name provider as singletons, along with the DMS, file, font, license
 * and add-in services. It then maps attribute-routed controllers, a /ping route and a fallback,
 * and blocks until the server has started. The _isRunning flag makes repeated Run calls report
 * success without building a second app. Stop, also reached through Dispose, shuts the app down
 * and clears it. Start failures are logged and returned as an error response instead of being
 * thrown.
 */
using System.Net;
using System.Text.Json;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Config;
using log4net;
using Lornetec.HttpListener.Common;
using Lornetec.HttpListener.CompareTool.Config;
using Lornetec.HttpListener.CompareTool.Controllers;
using Lornetec.HttpListener.CompareTool.Controllers.V2;
using Lornetec.HttpListener.CompareTool.Services;
using Microsoft.AspNetCore.Http;

namespace Lornetec.HttpListener.CompareTool;

public sealed class AspNetCoreHost : IDisposable
{
    private static readonly ILog _log = LogManager.GetLogger(typeof(AspNetCoreHost));

    private readonly HttpListenerConfig _httpListenerConfig;
    private readonly IPipeNameProvider _pipeNameProvider;
    private readonly RedlineInEmailLicenseRenewal? _redlineInEmailLicenseRenewal;

    private WebApplication? _app;
    /// <summary>
    /// Set only after StartAsync returns. Run checks it to avoid a second start, and Stop's finally
    /// block clears it whether or not shutdown succeeded.
    /// </summary>
    private bool _isRunning;

    private string Port => _httpListenerConfig.CommunicationPort;

    public AspNetCoreHost(
        HttpListenerConfig httpListenerConfig,
        IPipeNameProvider pipeNameProvider,
        RedlineInEmailLicenseRenewal? redlineInEmailLicenseRenewal = null)
    {
        _httpListenerConfig = httpListenerConfig;
        _pipeNameProvider = pipeNameProvider;
        _redlineInEmailLicenseRenewal = redlineInEmailLicenseRenewal;
    }

    public void Dispose()
    {
        Stop();
    }

    public HttpListenerServiceResponse Run()
    {
        if (_isRunning)
        {
            return HttpListenerServiceResponse.CreateRunning();
        }

        try
        {
            var url = $"http://localhost:{Port}/";

            _log.Info("ASP.NET Core host is starting...");

            var builder = WebApplication.CreateBuilder();

            builder.WebHost.UseUrls(url);
            builder.WebHost.ConfigureKestrel(options =>
            {
                // 51 * 1024 * 1024 = 53,477,376 bytes. Kestrel rejects request bodies above this
                // size before a controller can read them.
                options.Limits.MaxRequestBodySize = 51 * 1024 * 1024; // ~51 MB to accommodate 50 MB files
            });

            builder.Services
                .AddControllers(options =>
                {
                    // Inserted at index 0 so it is consulted ahead of the built-in formatters when
                    // more than one can read a request's content type.
                    options.InputFormatters.Insert(0, new TextPlainInputFormatter());
                })
                .AddApplicationPart(typeof(HtmlCompareController).Assembly)
                .AddJsonOptions(options => HostJsonOptions.Configure(options.JsonSerializerOptions));

            builder.Services.AddPrivateNetworkAccessCors();
            // Registered under IPipeNameProvider as this same instance. When it is the per-request
            // kind, anything resolving it during a request reads the user the middleware below set
            // for that request.
            builder.Services.AddSingleton(_pipeNameProvider);
            builder.Services.AddSingleton(_httpListenerConfig);
            builder.Services.AddSingleton<DefaultImanageConfig>();
            builder.Services.AddSingleton<IImanageEndpointStore, RegistryImanageEndpointStore>();
            builder.Services.AddSingleton<IImanageEndpointProvider, DefaultImanageEndpointProvider>();
            builder.Services.AddSingleton<IImanageConfigurationRegistry, LiveImanageConfigurationRegistry>();
            builder.Services.AddSingleton<IImanageConfig, ImanageConfig>();
            builder.Services.AddSingleton<IFileTokenService, FileTokenService>();
            builder.Services.AddSingleton<LongRunningTaskRegistry>();

            // The renewal service is optional; when it is null, nothing is registered for that
            // type.
            if (_redlineInEmailLicenseRenewal != null)
            {
                builder.Services.AddSingleton(_redlineInEmailLicenseRenewal);
            }

            builder.Services.AddSingleton<IRedlineInEmailConfigReader, RegistryRedlineInEmailConfigReader>();
            // CloudFontLibrary takes its root folder, so it is built by a factory.
            builder.Services.AddSingleton<ICloudFontLibrary>(_ => new CloudFontLibrary(CloudFontsRoot()));

            // Office add-in installation surface.
            builder.Services.AddSingleton<IOfficeAddinConfigReader, RegistryOfficeAddinConfigReader>();

            builder.Services.AddScoped<ImanageController>();
            builder.Services.AddScoped<HtmlCompareController>();
            builder.Services.AddScoped<FileUploadController>();
            builder.Services.AddScoped<TextUploadController>();
            builder.Services.AddScoped<ComparisonController>();

            // Remote Compare API v2 controllers.
            builder.Services.AddScoped<Controllers.V2.CapabilitiesController>();
            builder.Services.AddScoped<Controllers.V2.FilesController>();
            builder.Services.AddScoped<Controllers.V2.DmsController>();
            builder.Services.AddScoped<Controllers.V2.ProfilesController>();
            builder.Services.AddScoped<CompareController>();
            builder.Services.AddScoped<HealthController>();
            builder.Services.AddScoped<ExternalSelectController>();
            builder.Services.AddScoped<TelemetryController>();
            builder.Services.AddScoped<PreferencesController>();
            builder.Services.AddScoped<TempFilesController>();
            builder.Services.AddScoped<RedlineInEmailLicenseController>();
            builder.Services.AddScoped<RedlineInEmailConfigController>();
            builder.Services.AddScoped<CloudFontsController>();

            // No services can be added after Build. The order of the Use calls below is the order
            // in which middleware sees each request.
            _app = builder.Build();

            // Global exception handler.
            _app.UseBadHttpRequestExceptionHandler();

            // Per-request log line with route + status.
            _app.UseRequestLogging();

            // Private Network Access preflight handling on every endpoint.
            _app.UsePrivateNetworkAccess();

            // CORS on the whole app.
            _app.UseCors("PrivateNetworkAccess");

            // Per-request pipe name override when the provider is a PerRequestPipeNameProvider.
            if (_pipeNameProvider is PerRequestPipeNameProvider perRequestProvider)
            {
                // The provider is passed as a constructor argument after the RequestDelegate. This
                // middleware runs before endpoint execution, so controllers and the /ping route
                // are reached only after it has identified the user. While it is installed, it
                // answers /ping itself, with host_type "service" instead of "desktop".
                _app.UseMiddleware<UserSessionMiddlewareAspNetCore>(perRequestProvider);
            }

            _app.MapControllers();

            // Health check
            _app.MapGet("/ping", () => Results.Json(new { host_type = "desktop" }));

            // Fallback for unhandled routes.
            // Returns empty JSON for API clients (Accept: application/json) and
            // 404 text for non-API requests.
            _app.MapFallback((HttpContext context) =>
            {
                // All Accept values are joined into one string. "text/html, application/json"
                // matches and gets 200 with [], while "text/html" alone gets the 404 text.
                var acceptsJson = context.Request.Headers.Accept.ToString();
                if (acceptsJson.Contains("application/json", StringComparison.OrdinalIgnoreCase))
                {
                    return Results.Json(Array.Empty<object>());
                }
                return Results.Text("The requested resource was not found.", statusCode: 404);
            });

            // Blocks until Kestrel is listening. Bind errors surface here as exceptions and are
            // handled by the catch blocks below.
            _app.StartAsync().GetAwaiter().GetResult();

            _isRunning = true;
            _log.Info($"ASP.NET Core host has started on {url}.");
            return HttpListenerServiceResponse.CreateRunning();
        }
        catch (HttpListenerException e) when (e.ErrorCode == 32)
        {
            // Only an HttpListenerException with error code 32 reaches this branch, which reports
            // it as a busy port. Any other exception goes to the generic handler.
            var message = $"Unable to start host as the specified port ({Port}) is already in use.";
            _log.Error(message, e);
            return HttpListenerServiceResponse.CreateError($"{message} Please contact your system administrator.");
        }
        catch (Exception e)
        {
            _log.Error("Exception occurred while starting the host.", e);
            return HttpListenerServiceResponse.CreateError("Exception occurred while starting the host.");
        }
    }

    /// <summary>
    /// Office's cloud font cache, %LOCALAPPDATA%\Microsoft\FontCache\&lt;session&gt;\CloudFonts: the first
    /// session folder that holds a CloudFonts folder, else the path under FontCache itself (absent,
    /// so the library lists no fonts).
    /// </summary>
    private static string CloudFontsRoot()
    {
        var cache = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "FontCache");
        if (Directory.Exists(cache))
        {
            // Folders are checked in the order GetDirectories returns them, with no sorting, and
            // the first one holding CloudFonts wins.
            foreach (var session in Directory.GetDirectories(cache))
            {
                var cloud = Path.Combine(session, "CloudFonts");
                if (Directory.Exists(cloud))
                {
                    return cloud;
                }
            }
        }
        return Path.Combine(cache, "CloudFonts");
    }

    public void Stop()
    {
        // A host that was never started or was already stopped has nothing to release, so calling
        // Dispose after Stop does nothing more.
        if (_app == null) return;

        try
        {
            _log.Info("Stopping ASP.NET Core host...");
            // Copied to a local so the lambda works on this app even though the field is cleared
            // afterwards.
            var app = _app;
            // Shutdown runs on the thread pool, so blocking on it does not depend on the caller's
            // synchronization context. Both StopAsync and DisposeAsync finish before the method
            // returns.
            Task.Run(async () =>
            {
                await app.StopAsync().ConfigureAwait(false);
                await app.DisposeAsync().ConfigureAwait(false);
            }).GetAwaiter().GetResult();
            _app = null;
        }
        catch (Exception e)
        {
            _log.Error("Exception while stopping the host.", e);
        }
        finally
        {
            _isRunning = false;
            _log.Info("ASP.NET Core host has stopped.");
        }
    }
}
