using Lornetec.Bind.Pdf;
using Lornetec.Bind.Text;
using Lornetec.CDiff;
using Lornetec.CompareRunner.Supervision;
using Lornetec.Bind.Worker.Contracts;
using Lornetec.Utilities.NetCore;
using log4net;
using System.IO.Pipes;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace Lornetec.Bind.Worker;

// The `Lornetec.Bind.Worker` worker process, spawned by the Windows service on demand.
//
// Arguments:
//   --watchdog-pipe <token> --task-pipe <name> [--heartbeat-ms n] [--warmup-fixture pdf]
//   [--scratch-root dir] [--memory-limit bytes]
//
// The watchdog pipe delivers the initial payload; when it closes, the process exits. The task pipe
// carries the work; when it closes, the worker's loop ends.
internal static partial class Program
{
    /// <summary>
    /// Returned for bad arguments and when either pipe fails to connect.
    /// </summary>
    internal const int StartupFailed = 20;
    internal const string LogDirVariable = "LORNETEC_BIND_WORKER_LOG_DIR";
    /// <summary>
    /// Applied separately to the watchdog handshake and to the task-pipe connect.
    /// </summary>
    private static readonly TimeSpan StartupTimeout = TimeSpan.FromSeconds(30);
    private static readonly ILog Log = LogManager.GetLogger(typeof(Program));

    // A worker loading a PDF must never show a modal error dialog: only the critical-error and
    // open-file-error bits are set.
    [LibraryImport("kernel32.dll")]
    private static partial uint SetErrorMode(uint uMode);

    // Sets log4net's GlobalContext PID property and the LogDir global context property from
    // LORNETEC_BIND_WORKER_LOG_DIR (falling back to %LOCALAPPDATA%\Lornetec\Bind), then loads the
    // XML configuration. Unhandled exceptions are routed to the logger.
    private static void ConfigureLogging()
    {
        // Both properties are set before Configure so the XML configuration can use them. An empty
        // LORNETEC_BIND_WORKER_LOG_DIR counts as unset.
        log4net.GlobalContext.Properties["PID"] = Environment.ProcessId;
        string? overriddenLogDir = Environment.GetEnvironmentVariable(LogDirVariable);
        log4net.GlobalContext.Properties["LogDir"] = overriddenLogDir is { Length: > 0 }
            ? overriddenLogDir
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lornetec", "Bind");
        log4net.Config.XmlConfigurator.Configure(log4net.LogManager.GetRepository(typeof(Program).Assembly));
        // This handler only logs, and the runtime still terminates the process. A thrown
        // non-Exception object is logged by its type name.
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            Log.Error("Unhandled exception\n" + (e.ExceptionObject is Exception ex
                ? FailureCause.Of(ex)
                : e.ExceptionObject.GetType().FullName));
        TaskScheduler.UnobservedTaskException += (_, e) => Log.Error("Unhandled exception\n" + FailureCause.Of(e.Exception));
        Log.Info("Bind worker starting");
    }

    // The GC heap hard limit is three quarters of the memory cap given by the supervisor.
    internal static ulong HeapLimit(ulong memoryCap)
    {
        // Dividing first keeps the product from overflowing ulong but drops the remainder: 1000
        // gives 750, and 1003 also gives 750.
        return memoryCap / 4UL * 3UL;
    }

    private static string? OptionValue(string[] args, string name)
    {
        // Takes the first occurrence and the argument after it as is. A flag given last yields
        // null.
        int index = Array.IndexOf(args, name);
        if (index < 0 || index + 1 >= args.Length)
        {
            return null;
        }
        return args[index + 1];
    }

    public static async Task<int> Main(string[] args)
    {
        ConfigureLogging();
        if (OperatingSystem.IsWindows())
        {
            _ = SetErrorMode(0x0001 | 0x0002);
        }
        string? memoryLimit = Program.OptionValue(args, "--memory-limit");
        if (memoryLimit is not null)
        {
            // Set before the native libraries load and before any task runs. RefreshMemoryLimit
            // applies the new limit to the running GC.
            AppContext.SetData("GCHeapHardLimit", HeapLimit(ulong.Parse(memoryLimit, CultureInfo.InvariantCulture)));
            GC.RefreshMemoryLimit();
        }
        var loader = new NativeLibraryLoader();
        loader.Initialize(typeof(Program).Assembly);
        loader.Initialize(typeof(Verifier).Assembly);
        loader.Initialize(typeof(SuffixAutomaton).Assembly);
        string? watchdogToken = Program.OptionValue(args, "--watchdog-pipe");
        string? taskPipe = Program.OptionValue(args, "--task-pipe");
        string warmupFixture = Program.OptionValue(args, "--warmup-fixture") ?? TaskExecutor.DefaultWarmUpFixture;
        string? scratchRoot = Program.OptionValue(args, "--scratch-root");
        // Defaults to 2000 ms.
        TimeSpan heartbeat = TimeSpan.FromMilliseconds(int.Parse(
            Program.OptionValue(args, "--heartbeat-ms") ?? "2000", CultureInfo.InvariantCulture));
        if (watchdogToken is null || taskPipe is null)
        {
            Log.Error("usage: Lornetec.Bind.Worker --watchdog-pipe <token> --task-pipe <name> [--heartbeat-ms n] [--warmup-fixture pdf] [--scratch-root dir] [--memory-limit bytes]");
            // A distinct exit code lets the supervisor tell a failed startup apart from a normal exit.
            return StartupFailed;
        }
        NamedPipeClientStream watchdog;
        byte[] payload;
        try
        {
            (watchdog, payload) = await WatchdogPipe.ReceiveInitialPayloadAsync(watchdogToken, StartupTimeout, 1024).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is IOException or TimeoutException or UnauthorizedAccessException or InvalidDataException)
        {
            Log.Error("Startup failed\n" + FailureCause.Of(ex));
            return StartupFailed;
        }
        // The host receives the payload as Base64 text.
        string cipher = Convert.ToBase64String(payload);
        // The watchdog is liveness, orphan reaping and the forced exit. It is not work cancellation.
        _ = Task.Run(async () =>
        {
            // Exit code 0 ends the process even in the middle of a task.
            await WatchdogPipe.WaitForCloseAsync(watchdog).ConfigureAwait(false);
            Environment.Exit(0);
        });
        WorkerPipe wire;
        try
        {
            // The task pipe is connected only after the watchdog is being monitored, so a
            // supervisor vanishing during this 30-second wait still ends the process.
            wire = await WorkerPipe.ConnectAsync(taskPipe, StartupTimeout, CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is IOException or TimeoutException or UnauthorizedAccessException or InvalidDataException)
        {
            Log.Error("Startup failed\n" + FailureCause.Of(ex));
            return StartupFailed;
        }
        try
        {
            using var host = new WorkerHost(wire, heartbeat, warmupFixture, scratchRoot);
            await host.RunAsync(cipher).ConfigureAwait(false);
            return 0;
        }
        catch (Exception ex) when (ex is IOException or ObjectDisposedException or InvalidDataException)
        {
            Log.Info("Task pipe closed\n" + FailureCause.Of(ex));
            return 0;
        }
        finally
        {
            // This runs after the host has been disposed.
            wire.Dispose();
        }
    }
}
