/*
 * Hosts an ASP.NET Core app on localhost at the provider's port, serving this assembly's
 * controllers plus a ping route and a plain-text fallback. Run builds and starts it synchronously,
 * and Dispose stops it. If the pipe name provider is a PerRequestSweeperSessionProvider, session
 * keys and reachability follow each request and a session middleware is added. Otherwise one fixed
 * provider is registered, and the probe always reports the app as reachable. _isRunning stops a
 * second Run from building another app.
 */
using System;
using System.Net;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Dms.Imanage.Config;
using Lornetec.HttpListener.Common;
using Lornetec.Sweeper.Types;
using Lornetec.Sweeper.Types.Storage;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Lornetec.HttpListener.Sweeper;

public sealed class SweeperListener : IDisposable
{
  private static readonly log4net.ILog s_log = log4net.LogManager.GetLogger(typeof(SweeperListener));
  /// <summary>
  /// Kestrel's request body size limit, applied in Run; Kestrel rejects larger bodies.
  /// </summary>
  internal const long MaxRequestBodyBytes = 70953644L;
  private readonly IPortProvider _portProvider;
  private readonly IPipeNameProvider _pipeNameProvider;
  /// <summary>
  /// Optional; when null, Run uses a RegistryImanageEndpointProvider.
  /// </summary>
  private readonly IImanageEndpointProvider? _imanageEndpointProvider;
  private readonly IDmsUploadTargetsProvider _dmsUploadTargetsProvider;
  private readonly HostAppInfo _hostAppInfo;
  private WebApplication? _app;
  /// <summary>
  /// Set only after StartAsync returns, and cleared by StopListener whether or not stopping
  /// succeeds.
  /// </summary>
  private bool _isRunning;

  public SweeperListener(IPortProvider portProvider, IPipeNameProvider pipeNameProvider,
                         IImanageEndpointProvider? imanageEndpointProvider = null,
                         HostAppInfo? hostAppInfo = null,
                         IDmsUploadTargetsProvider? dmsUploadTargetsProvider = null)
  {
    _portProvider = portProvider;
    _pipeNameProvider = pipeNameProvider;
    _imanageEndpointProvider = imanageEndpointProvider;
    _dmsUploadTargetsProvider = dmsUploadTargetsProvider ?? new EmptyDmsUploadTargetsProvider();
    _hostAppInfo = hostAppInfo ?? new HostAppInfo(null, null);
  }

  public HttpListenerServiceResponse Run()
  {
    // A repeat call while running reports success without building a second app.
    if (_isRunning)
    {
      return HttpListenerServiceResponse.CreateRunning();
    }

    try
    {
      var portNumber = _portProvider.ResolvePort();
      // Binds only to localhost over plain HTTP.
      var baseUrl = $"http://localhost:{portNumber}/";

      s_log.Info("SweeperListener is starting...");

      var builder = WebApplication.CreateBuilder();
      builder.WebHost.UseUrls(baseUrl);
      builder.WebHost.ConfigureKestrel(serverOptions =>
        serverOptions.Limits.MaxRequestBodySize = MaxRequestBodyBytes);

      // Inserting at index 0 lets TextPlainInputFormatter be tried ahead of the default
      // formatters. AddApplicationPart makes the controllers in this assembly discoverable even
      // when another assembly is the entry point.
      builder.Services.AddControllers(options =>
          options.InputFormatters.Insert(0, new TextPlainInputFormatter()))
          .AddApplicationPart(typeof(SweeperListener).Assembly);

      builder.Services.AddPrivateNetworkAccessCors();
      if (_pipeNameProvider is PerRequestSweeperSessionProvider perRequestProvider)
      {
        // Per-request mode: the request middleware scopes the provider to the caller's session.
        builder.Services.AddSingleton(perRequestProvider);
        // One instance is registered under both its concrete type and IPipeNameProvider, so
        // consumers of either type share the same per-request state.
        builder.Services.AddSingleton<IPipeNameProvider>(perRequestProvider);
        builder.Services.AddSingleton<ISweeperSessionKey>(new PerRequestSweeperSessionKey(perRequestProvider));
        builder.Services.AddSingleton<ISessionAppReachabilityProbe, SessionAppReachabilityProbe>();
      }
      else
      {
        builder.Services.AddSingleton<IPipeNameProvider>(_pipeNameProvider);
        builder.Services.AddSingleton<ISweeperSessionKey, PerUserSweeperSessionKey>();
        // Without per-request sessions, no reachability gating happens: the health check only ever
        // reports healthy or busy.
        builder.Services.AddSingleton<ISessionAppReachabilityProbe, AlwaysReachableSessionAppProbe>();
      }
      var endpointProvider = _imanageEndpointProvider ?? new RegistryImanageEndpointProvider();
      // GetActiveServerUrl runs here at startup. If it throws, the general catch below handles it
      // and Run returns an error response.
      s_log.Info($"iManage endpoint provider: {endpointProvider.GetType().Name} (server URL: {endpointProvider.GetActiveServerUrl()})");
      builder.Services.AddSingleton(endpointProvider);
      builder.Services.AddSingleton(_dmsUploadTargetsProvider);
      builder.Services.AddSingleton(_hostAppInfo);

      // The query service is transient, so each resolution gets a new instance, while the stores
      // are shared singletons.
      builder.Services.AddTransient<SweeperQueryService>();
      builder.Services.AddSingleton<ProfileStore>();
      builder.Services.AddSingleton<DomainRulesStore>();
      builder.Services.AddSingleton<AddInSettingsStore>();
      builder.Services.AddSingleton<MailboxSizeLimitStore>();

      _app = builder.Build();

      // Middleware order matters: request logging sees every request, including CORS preflights,
      // before the session middleware and endpoints run.
      _app.UseRequestLogging();
      _app.UsePrivateNetworkAccess();

      // CORS middleware inserted before routing so preflights are answered without going
      // through route matching.
      _app.UseCors("PrivateNetworkAccess");

      // The session middleware comes after CORS, so it runs only for requests the CORS middleware
      // passes on.
      if (_pipeNameProvider is PerRequestSweeperSessionProvider)
      {
        _app.UseMiddleware<SweeperSessionMiddleware>();
      }
      _app.MapControllers();
      _app.MapGet("/ping", () => Results.Json(new { mode = "desktop" }));
      _app.MapFallback(() => Results.Text("The requested resource was not found.", statusCode: 404));

      // Blocks until the server is listening. A startup failure, such as a port binding error,
      // throws here and is caught below, leaving _isRunning false.
      _app.StartAsync().GetAwaiter().GetResult();
      _isRunning = true;

      s_log.Info("SweeperListener has started on " + baseUrl + ".");
      return HttpListenerServiceResponse.CreateRunning();
    }
    catch (HttpListenerException hle) when (hle.ErrorCode == 32)
    {
      // hle.ErrorCode == 32 means that the specified port is already in use
      var error = "Unable to start SweeperListener as the specified port is already in use.";
      s_log.Error(error, hle);
      // Both catch blocks return an error response, so Run reports failure without throwing.
      return HttpListenerServiceResponse.CreateError(error + " Please contact your system administrator.");
    }
    catch (Exception ex)
    {
      s_log.Error("Exception occurred while starting SweeperListener.", ex);
      return HttpListenerServiceResponse.CreateError("Exception occurred while starting SweeperListener.");
    }
  }

  public void Dispose()
  {
    StopListener();
  }

  private void StopListener()
  {
    // Nothing was built, or the app was already stopped, so a repeated Dispose is a no-op.
    if (_app is null)
    {
      return;
    }

    try
    {
      // Run on a thread pool thread so the blocking wait on async completion can't deadlock
      // against a caller's synchronization context.
      s_log.Info("Stopping SweeperListener...");
      // A local copy gives the lambda its own reference, separate from the field.
      var app = _app;
      System.Threading.Tasks.Task.Run(async () =>
      {
        // The app is stopped before it is disposed, so the server shuts down before its services
        // go away.
        await app.StopAsync().ConfigureAwait(false);
        await app.DisposeAsync().ConfigureAwait(false);
      }).GetAwaiter().GetResult();
      // Cleared only after a successful stop. If stopping throws, _app stays set and a later
      // Dispose tries again.
      _app = null;
    }
    catch (Exception ex)
    {
      s_log.Error("Exception while stopping the SweeperListener", ex);
    }
    finally
    {
      // Reset even on failure, so a later Run no longer treats the listener as running.
      _isRunning = false;
      s_log.Info("SweeperListener has stopped.");
    }
  }
}
