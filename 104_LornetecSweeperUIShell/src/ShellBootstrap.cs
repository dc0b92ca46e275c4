extern alias activation;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using Autofac;
using Avalonia;
using Avalonia.Logging;
using Avalonia.Threading;
using WebViewControl;
using activation::Lornetec.Licensing.Activation.Activator;
using Lornetec.Licensing.Validation;
using Lornetec.ExceptionHandling;
using Lornetec.Platform.Sync;
using Lornetec.Sweeper.Types;
using Lornetec.Sweeper.UI.Shell.Telemetry;
using log4net;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Ioc;
using System;
using System.Threading.Tasks;
using Lornetec.Sweeper.UI.Shell.Platform;
using Lornetec.Utilities.NetStandard.Text;

namespace Lornetec.Sweeper.UI.Shell;

/// <summary>
/// Composition-based shell boot: logging, dependency injection container construction,
/// single-instance gating, license activation, CEF wiring, the Avalonia application builder
/// and the IPC pipe server.
/// </summary>
public static class ShellBootstrap
{
	private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

  /// <summary>Message forwarded to the primary instance when a launch carries no files.</summary>
  private const string ShowMessage = "zalderex://show";

  public static bool StartSilently { get; private set; }

  public static ShellAppMode AppMode { get; private set; } = ShellAppMode.Normal;

  /// <summary>
  /// How long a restart-handoff launch waits on the single-instance gate for the exiting
  /// primary to release it.
  /// </summary>
  private static readonly TimeSpan RestartGateTimeout = TimeSpan.FromSeconds(5);

  /// <summary>
  /// How long shutdown waits for each background service to be disposed, so a wedged
  /// service can't hold the exit hostage.
  /// </summary>
  private static readonly TimeSpan BackgroundServiceStopTimeout = TimeSpan.FromSeconds(5);

  /// <summary>
  /// Exit code: the Avalonia lifetime's result in a normal run, 1 when process-local options are
  /// rejected by a running instance, 0 for the other second-instance outcomes, and -1 on a fatal
  /// error.
  /// </summary>
  public static int Run(string[] args, ShellRunOptions options, Action<IocContainer> registerPlatformServices)
  {
    LogBootstrap();

    // Hooked right after the version is logged, so failures during container build are reported
    // too.
    ShellErrorReporting.Hook();

    StartSilently = options.StartSilently;
    AppMode = options.AppMode;
    // The profile editor runs under its own gate and skips the pipe server, background services
    // and licensing.
    var adminMode = options.AppMode == ShellAppMode.AdminProfileEditor;

    var filePathArgs = options.FilePaths;

    IocContainer? iocContainer = null;
    ILifetimeScope container;
    ISingleInstanceGate? readyGate = null;
    // Populated once ShellStartupSequence has started them; empty until then. The finally
    // stops them (tolerant of the empty/early-exit cases) before releasing the gate.
    IReadOnlyList<IShellBackgroundService> backgroundServices = Array.Empty<IShellBackgroundService>();
    try
    {
      iocContainer = ContainerBootstrap.Build(options.AppMode, registerPlatformServices);
      container = iocContainer.Scope;
      ShellServices.Container = container;

      readyGate = container.Resolve<ISingleInstanceGate>();
      // A restart after an update waits up to RestartGateTimeout for the exiting primary; every
      // other launch checks once without waiting.
      var acquired = adminMode ? readyGate.TryAcquireAdminEditor()
        : readyGate.TryAcquire(options.RestartWait ? RestartGateTimeout : TimeSpan.Zero);
      if (!acquired)
      {
        var action = ResolveSecondInstanceAction(adminMode, options);
        switch (action)
        {
          case SecondInstanceAction.RejectProcessLocalOptions:
            Log.Fatal("Process-local options rejected: another Lornetec Clean instance is already running.");
            // Every early return disposes the container itself; the finally disposes it again, so
            // Dispose must tolerate a second call.
            iocContainer.Dispose();
            return 1;

          case SecondInstanceAction.AdminEditorAlreadyRunning:
            Log.Info("Another Lornetec Clean profile editor is already running.");
            iocContainer.Dispose();
            return 0;

          case SecondInstanceAction.NothingToForward:
            Log.Info("Another ZaldeRex shell instance is running; nothing to forward.");
            iocContainer.Dispose();
            return 0;

          case SecondInstanceAction.Forward:
          default:
            // Precedence: a pending IPC URI, then the show message when there are no files, then
            // the joined file paths.
            var message = BuildForwardMessage(options);
            Log.Info($"Another ZaldeRex shell instance is running; forwarding '{LinkRedaction.ForLog(message)}'.");
            var pipe = container.Resolve<IShellPipeClient>();
            // The send result is ignored; a failed forward still exits 0.
            pipe.TrySendMessage(message);
            iocContainer.Dispose();
            return 0;
        }
      }

      if (!adminMode)
      {
        // Platform startup work runs off the critical path so the main thread isn't blocked here.
        RunPlatformStartupTasks(container);
      }

      // The admin editor gets an empty sequence, so its SignalReady, ResolveLicense and
      // AfterWindow stay null.
      ShellServices.Startup = adminMode
        ? new ShellStartupSequence()
        : new ShellStartupSequence
        {
          SignalReady = () =>
          {
            // The pipe server and services start before MarkAppAsReady, so a launch that sees the
            // app as ready finds the pipe already listening.
            StartPipeServer(container);
            // Assigned from inside the lambda, so the finally below stops whatever set was
            // actually started.
            backgroundServices = StartBackgroundServices(container);
            readyGate!.MarkAppAsReady();
          },

          ResolveLicense = () => BootstrapLicensing(container),

          AfterWindow = () =>
          {
            // Replay anything that arrived before the UI could accept it.
            EnqueueFiles(filePathArgs);
            // Runs after EnqueueFiles, so a cold-launch URI reaches the pipe server after the
            // files are posted.
            DeliverPendingIpcUri(container, options.PendingIpcUri);
          },
        };

      // Must be set before Cef.Initialize (which runs on OnFrameworkInitializationCompleted).
      WebView.Settings.BackgroundColor = System.Drawing.Color.White;

      // Claim the CEF profile before Cef.Initialize so the browser's on-disk state persists.
      // When the returned path is empty, the default cache settings are left as they are.
      var persistedCefProfile = options.ClaimCefProfile?.Invoke();
      // Null (no callback) and empty both leave CachePath and PersistCache at their defaults.
      if (!string.IsNullOrEmpty(persistedCefProfile))
      {
        WebView.Settings.CachePath = persistedCefProfile;
        WebView.Settings.PersistCache = true;
        Log.Info($"CEF profile persisted at {persistedCefProfile}");
      }

      // CDP remote debugging (disabled by default). Injected as Cef.Initialize command-line
      // switches.
      if (options.RemoteDebuggingPort > 0)
      {
        // Any positive port turns on the debugger; zero or a negative value leaves it off.
        EnableRemoteDebugging(options.RemoteDebuggingPort);
      }

      // The "use-mock-keychain" switch must be registered before Cef.Initialize. Without it,
      // CEF's SafeStorage uses the real macOS Keychain, the keychain query can block on a
      // system modal, and the main thread hangs while creating the browser. We don't depend
      // on system-stored browser passwords, so the mock-keychain backend is functionally a
      // no-op for our workload but prevents the hang.
      if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
      {
        WebView.Settings.AddCommandLineSwitch("use-mock-keychain", string.Empty);
      }

      var builder = BuildAvaloniaApp();
      // Blocks until the desktop lifetime ends; the finally runs only after the UI has shut down.
      return builder.StartWithClassicDesktopLifetime(args);
    }
    catch (Exception ex)
    {
      Log.Fatal("Fatal error during shell run", ex);
      try { Console.Error.WriteLine($"FATAL: {ex}"); } catch { /* ignore */ }
      // Runs after catch, but before finally, so the services, pipe server, gate and container are
      // still torn down.
      return -1;
    }
    finally
    {
      // Stop background services BEFORE releasing the gate so a relaunched
      // instance's services can become ready after this instance has fully exited.
      StopBackgroundServices(backgroundServices, BackgroundServiceStopTimeout);

      // The pipe server is disposed before the gate is released, so a new primary can open its own
      // pipe.
      try { ShellServices.PipeServer?.Dispose(); } catch { /* ignore */ }
      ShellServices.PipeServer = null;

      try { readyGate?.Release(); } catch { /* ignore */ }

      // Disposed last, because the services and pipe server above were resolved from it.
      try { iocContainer?.Dispose(); } catch { /* ignore */ }
    }
  }

  private static void EnableRemoteDebugging(int port)
  {
    var settings = WebView.Settings;
    settings.AddCommandLineSwitch("remote-debugging-port",
      port.ToString(CultureInfo.InvariantCulture));
    // Allows CDP clients from any origin to connect to the debugging port.
    settings.AddCommandLineSwitch("remote-allow-origins", "*");
    Log.Info($"CDP remote debugging enabled on port {port}");
  }

  public enum SecondInstanceAction
  {
    RejectProcessLocalOptions,
    AdminEditorAlreadyRunning,
    NothingToForward,
    Forward
  }

  internal static SecondInstanceAction ResolveSecondInstanceAction(bool adminMode, ShellRunOptions options)
  {
    // Checked first, so process-local options are rejected even in admin mode and even when
    // forwarding is off.
    if (options.RequiresPrimaryInstance)
    {
      // Process-local options only take effect in the primary; forwarding would silently drop them.
      return SecondInstanceAction.RejectProcessLocalOptions;
    }

    if (adminMode)
    {
      return SecondInstanceAction.AdminEditorAlreadyRunning;
    }

    return options.ForwardToPrimary ? SecondInstanceAction.Forward : SecondInstanceAction.NothingToForward;
  }

  private static string BuildForwardMessage(ShellRunOptions options)
  {
    if (!string.IsNullOrWhiteSpace(options.PendingIpcUri))
    {
      return options.PendingIpcUri;
    }

    // With no files and no URI, the primary gets the show message so it can bring itself forward.
    if (options.FilePaths.Length == 0)
    {
      return ShowMessage;
    }

    // Semicolon-delimited: avoids `%` which .NET's Uri URL-encodes on parse.
    return string.Join(";", options.FilePaths);
  }

  /// <summary>
  /// Kicks off platform-specific startup tasks on a background thread if the platform startup
  /// tasks interface is registered in the container.
  /// </summary>
  private static void RunPlatformStartupTasks(ILifetimeScope container)
  {
    if (!container.TryResolve<IPlatformStartupTasks>(out var platformStartupTasks))
    {
      return;
    }

    // Fire-and-forget: failures are only logged, and startup never waits for these tasks.
    Task.Run(() =>
    {
      try
      {
        platformStartupTasks.Run();
      }
      catch (Exception ex)
      {
        Log.Error("Platform startup tasks failed", ex);
      }
    });
  }

  private static void StartPipeServer(ILifetimeScope container)
  {
    try
    {
      var pipeServer = container.Resolve<IShellPipeServer>();
      pipeServer.Start();
      // Published only after Start succeeds, so PipeServer stays null when the start fails.
      ShellServices.PipeServer = pipeServer;
    }
    catch (Exception ex)
    {
      Log.Error("[IPC] Failed to start MetaClean pipe server", ex);
    }
  }

  /// <summary>
  /// Starts every registered <see cref="IShellBackgroundService"/>, bracketing each start so
  /// one failure doesn't stop the rest. Returns the resolved list — exactly what was
  /// constructed and asked to start, even if one threw mid-<c>Start()</c> — so shutdown can
  /// stop the same set. Called once from <c>ShellStartupSequence.SignalReady</c>.
  /// </summary>
  internal static IReadOnlyList<IShellBackgroundService> StartBackgroundServices(ILifetimeScope container)
  {
    IShellBackgroundService[] services;
    try
    {
      // An unresolvable set is treated as no services, and so is a resolve that throws.
      if (!container.TryResolve<IEnumerable<IShellBackgroundService>>(out var resolved))
      {
        return Array.Empty<IShellBackgroundService>();
      }
      // Materialised once, so that starting and stopping see the same instances in the same order.
      services = resolved.ToArray();
    }
    catch (Exception ex)
    {
      Log.Error("Failed to resolve background services", ex);
      return Array.Empty<IShellBackgroundService>();
    }

    foreach (var service in services)
    {
      try
      {
        service.Start();
      }
      catch (Exception ex)
      {
        Log.Error("Failed to start " + service.GetType().Name, ex);
      }
    }

    return services;
  }

  /// <summary>
  /// Disposes the services in reverse order. Each dispose runs on a Task and is bounded to
  /// <paramref name="timeout"/>; a wedged one is abandoned so it can't hold the exit hostage.
  /// Per-service exceptions are logged, never propagated.
  /// </summary>
  internal static void StopBackgroundServices(IReadOnlyList<IShellBackgroundService> services, TimeSpan timeout)
  {
    // Reverse of start order, so a service is stopped before the services that started ahead of
    // it.
    for (var i = services.Count - 1; i >= 0; i--)
    {
      var service = services[i];
      var name = service.GetType().Name;
      try
      {
        var task = Task.Run(service.Dispose);
        // Wait rethrows a dispose failure as an AggregateException, but only when the task
        // finishes within the timeout.
        if (!task.Wait(timeout))
        {
          Log.Warn($"Abandoned {name} dispose after {timeout.TotalSeconds:0.##}s");
        }
      }
      catch (AggregateException ex)
      {
        // Task.Run(action).Wait(timeout) surfaces a dispose exception wrapped in an
        // AggregateException; log the actual cause rather than the wrapper.
        Log.Warn("Failed to dispose " + name, ex.InnerException ?? ex);
      }
      catch (Exception ex)
      {
        // Dispose runs on the teardown path; an unguarded exception here would abort the
        // finally block (skipping gate release and container dispose).
        Log.Warn("Failed to dispose " + name, ex);
      }
    }
  }

  /// <summary>
  /// Delivers a cold-launch IPC URI through the same receive-side path as a forwarded
  /// message. Dropped if the container has not been built yet.
  /// </summary>
  internal static void DeliverIpcUri(string uri)
  {
    if (string.IsNullOrWhiteSpace(uri))
    {
      return;
    }

    var container = ShellServices.Container;
    if (container is null)
    {
      Log.Error($"[IPC] Container not built yet; dropping '{LinkRedaction.ForLog(uri)}'");
      return;
    }

    DeliverPendingIpcUri(container, uri);
  }

  private static void DeliverPendingIpcUri(ILifetimeScope container, string uri)
  {
    if (string.IsNullOrWhiteSpace(uri))
    {
      return;
    }

    IShellPipeServer server;
    try
    {
      server = container.Resolve<IShellPipeServer>();
    }
    catch (Exception ex)
    {
      Log.Error($"[IPC] No message handler available; dropping '{LinkRedaction.ForLog(uri)}'", ex);
      return;
    }

    // Fire-and-forget: the caller never waits, and a delivery failure is only logged.
    _ = Task.Run(async () =>
    {
      try
      {
        await server.Deliver(uri).ConfigureAwait(false);
      }
      catch (Exception ex)
      {
        Log.Error($"[IPC] Failed to handle cold-launch message '{LinkRedaction.ForLog(uri)}'", ex);
      }
    });
  }

  /// <summary>
  /// Schedules file paths to be staged once the main window is up. We bounce off the Avalonia UI
  /// thread so the handler in <see cref="ShellServices.PushFilesHandler"/> is invoked on the
  /// dispatcher rather than the caller's thread.
  /// </summary>
  internal static void EnqueueFiles(string[] filePathArgs)
  {
    if (filePathArgs.Length == 0)
    {
      return;
    }

    // The handler check runs on the UI thread, so it sees the value the window installed.
    Dispatcher.UIThread.Post(() =>
    {
      var handler = ShellServices.PushFilesHandler;
      if (handler is null)
      {
        // The main window hasn't installed its handler yet. Rather than drop the cold-launch
        // files on the floor, poll briefly for the handler to appear.
        _ = Task.Run(async () =>
        {
          // Polls for up to 150 × 100 ms, roughly 15 s; if no handler appears by then, the files
          // are dropped without logging.
          for (var attempt = 0; attempt < 150 && ShellServices.PushFilesHandler == null; attempt++)
          {
            await Task.Delay(100).ConfigureAwait(false);
          }

          var lateHandler = ShellServices.PushFilesHandler;
          if (lateHandler is not null)
          {
            Dispatcher.UIThread.Post(() => lateHandler(filePathArgs));
          }
        });
        return;
      }

      handler(filePathArgs);
    });
  }

  public static AppBuilder BuildAvaloniaApp()
  {
    return AppBuilder.Configure<App>()
      .UsePlatformDetect()
      .With(new MacOSPlatformOptions
      {
        // Start-silently launches keep the agent (no Dock icon) policy: the window is only
        // revealed later, so showing in the Dock here would leave a blank Dock tile.
        ShowInDock = !StartSilently,
      })
      .WithInterFont()
      .LogToTrace(LogEventLevel.Warning);
  }

  private static void BootstrapLicensing(ILifetimeScope container)
  {
    try
    {
      var activator = container.Resolve<LicenseActivator>();
      var validator = container.Resolve<IOfflineLicenseValidator>();
      CleanLicenseLocator.Activator = activator;
      CleanLicenseLocator.Validator = validator;
      // OnStartup runs before any Validate call in this method.
      activator.OnStartup();

      // An expired licence escalates the startup check to a startup renewal; otherwise
      // only the date-change check runs.
      var startupTrigger = validator.Validate().Status == LicenseStatus.Expired
        ? LicenseRenewalTrigger.Startup
        : LicenseRenewalTrigger.DailyTimer;

      try
      {
        // Blocks the calling thread until the renewal finishes.
        activator.RenewIfDue(startupTrigger).GetAwaiter().GetResult();
      }
      catch (Exception ex)
      {
        Log.Error("Startup license check failed", ex);
        ExceptionsPubSub.Instance.RequestHandling(ex, LogLevel.Error);
      }

      // Daily re-check that runs while the app is up, separate from the startup check above.
      try
      {
        // Started even when the startup renewal above failed.
        container.Resolve<DailyLicenseCheck>().Start();
      }
      catch (Exception ex)
      {
        Log.Error("Failed to start the daily license check", ex);
      }

      // Validated again so the log shows the status after renewal, not the one used to pick the
      // trigger.
      var snapshot = validator.Validate();
      Log.Info($"License bootstrap complete; status={snapshot.Status} product='{snapshot.Product}'");
    }
    catch (Exception ex)
    {
      Log.Error("License bootstrap failed; license features will be unavailable", ex);
    }
  }

  private static void LogBootstrap()
  {
    var assembly = Assembly.GetExecutingAssembly();
    var assemblyVersion = assembly.GetName().Version?.ToString() ?? "unknown";
    var informationalVersion = assembly
      .GetCustomAttribute<AssemblyInformationalVersionAttribute>()
      ?.InformationalVersion ?? "unknown";
    Log.Info($"Shell | version={assemblyVersion} info={informationalVersion}");
  }
}
