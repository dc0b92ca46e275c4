using System;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.Platform.Sync;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Logging;

namespace Lornetec.Bind.UI.Shell.Launch;

/// <summary>
/// The one running Bind's cross-instance presence. A launch that finds an instance
/// already running does not open a second; it hands the launch's arguments to the running one, which
/// takes them the same way a normal launch does and runs them in the presiding matter. The lock is
/// the lifetime; the channel only carries the arguments.
/// </summary>
internal static class BindInstance
{
    /// <summary>The lock every Bind instance contends for, any desktop session.</summary>
    public const string LockName = "Lornetec.Bind.SingleInstance";

    /// <summary>The lock an Admin Editor instance contends for.</summary>
    public const string AdminEditorLockName = "Lornetec.Bind.AdminEditor";

    /// <summary>
    /// The ceiling on the retry, sized to a launch that waits with the user in view, not to a lock's
    /// natural timeout. A running Bind that does not take the hand-off this long is treated as not
    /// there, and this launch gives up.
    /// </summary>
    private static readonly TimeSpan HandOffTimeout = TimeSpan.FromSeconds(15);

    /// <summary>
    /// How long each retry waits for the lock between tries of the channel.
    /// </summary>
    private static readonly TimeSpan RetryInterval = TimeSpan.FromMilliseconds(250);

    /// <summary>
    /// How long a launch already past the test-and-exit seam waits for the lock before an instance that
    /// was already there. Not <see cref="HandOffTimeout"/>, and shorter, because the two
    /// are not the same situation: HandOffTimeout is a fresh launch waiting behind a dead running
    /// instance, where this one is a second instance already committed to running and waiting to become
    /// the running one.
    /// </summary>
    private static readonly TimeSpan RestartWait = TimeSpan.FromSeconds(10);

    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(
        System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);

    /// <summary>
    /// Runs <paramref name="runPrimary"/> as the running instance, or hands its launch to the instance
    /// that is. Returns an exit code: 0 whenever this launch's part is over by a hand-off, since a
    /// declined second launch is accepted work, not a failure to report.
    /// </summary>
    /// <param name="files">This launch's arguments, classified.</param>
    /// <param name="channel">The launch hand-off, client or server.</param>
    /// <param name="inbox">
    /// The running instance's arrivals, posted into before <paramref name="runPrimary"/> so a launch
    /// the shell consumed during its own start is never missed, and listened on while it runs so one
    /// arriving any time after is taken the same way.
    /// </param>
    /// <param name="runPrimary">The shell itself, run once this instance holds the lock.</param>
    /// <param name="restartWait">
    /// True when this launch passes its updater's restart test and exit rather than
    /// being a fresh one. The lock's acquire is then given <see cref="RestartWait"/> instead of the
    /// instant it gets otherwise: a sibling instance of this product that was already running at the
    /// instant this second one was committed to run still holds the lock and is shutting itself down,
    /// and the outcome must not hang on which of the two asks first. False everywhere else, which keeps
    /// the instant acquire a fresh launch's hand-off needs.
    /// </param>
    public static int Run(
        string lockName,
        System.Collections.Generic.IReadOnlyList<string> files,
        IActivationChannel channel,
        LaunchInbox inbox,
        Func<int> runPrimary,
        bool restartWait = false)
    {
        // The log line names what the launch was. The contents are this launch's own files, never a
        // path that came off the wire.
        System.IDisposable? held = ProcessLock.TryAcquire(
            lockName, restartWait ? RestartWait : TimeSpan.Zero);
        // Null means another instance holds the lock. A fresh launch asked with zero wait, and a
        // restart launch waited up to RestartWait.
        if (held == null)
        {
            Log.Info($"Bind is already running; handing it {Describe(files)}");
            // Built once and resent unchanged on every retry.
            string message = LaunchPaths.Join(files);
            // One stopwatch bounds the whole retry loop, not each attempt.
            System.Diagnostics.Stopwatch wait = System.Diagnostics.Stopwatch.StartNew();
            // The loop ends one of three ways: an acknowledged send, the timeout, or this launch
            // winning the lock because the running instance closed.
            while (held == null)
            {
                // Only a completed acknowledgement counts as the hand-off having landed.
                if (channel.TrySend(message))
                {
                    return 0;
                }

                // Checked only after a failed send, so at least one send is always tried. Each
                // failed round also waits up to 250 ms for the lock, so fast-failing sends give
                // about 15 s / 250 ms = 60 tries.
                if (wait.Elapsed >= HandOffTimeout)
                {
                    Log.Warn("The running Bind did not take the launch");
                    // Still 0. A hand-off the running instance never took ends this launch without
                    // an error exit code.
                    return 0;
                }

                // Waiting on the lock doubles as the pause between sends. A non-null result leaves
                // the loop, and this launch becomes the running instance.
                held = ProcessLock.TryAcquire(lockName, RetryInterval);
            }

            // The running Bind closed during the wait, and this launch opens the shell instead of
            // dying on a lock that is about to be released.
            Log.Info("The running Bind closed first; this launch runs instead");
        }

        using System.IDisposable lockHeld = held;
        // Posted before listening and before the shell runs. The inbox parks these files until the
        // shell attaches its sinks, so none are lost while it starts. An empty list is dropped.
        inbox.Post(files);
        using System.IDisposable listener = channel.Listen(received =>
        {
            // Runs on the channel's consumer thread, not the UI thread.
            inbox.Receive(received);
            return Task.CompletedTask;
        });
        // The token is given to the inbox so the shell's Detach can stop listening before this
        // method's own using disposes it.
        inbox.Listening(listener);
        // The shell's return value is the exit code. After it returns, the listener is disposed
        // before the lock, in reverse order of the usings.
        return runPrimary();
    }

    /// <summary>
    /// The launch's arguments as one log line's value, each path sanitised for the log.
    /// </summary>
    public static string Describe(System.Collections.Generic.IReadOnlyList<string> files) =>
        files.Count == 0
            ? "no files"
            : $"{files.Count} file(s) {string.Join(" ", files.Select(
                LogSanitizer.SanitizeFilePath))}";
}

/// <summary>
/// What a running instance does with launches arriving after its own start: each one
/// is opened in the presiding matter, exactly as the running instance's own arguments are, and the
/// running instance is brought forward. The channel only carries the arguments this takes on the
/// channel's single consumer thread; the open itself runs on the Avalonia dispatcher,
/// the same hand-off a launch's own arguments use.
/// </summary>
/// <remarks>
/// Built once, by the shell, before the windows exist, then handed to the instance bootstrap: a
/// second document arriving that early must not be lost. It holds arrivals until the shell attaches
/// the sinks.
/// </remarks>
internal sealed class LaunchInbox
{
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(
        System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);

    /// <summary>
    /// Guards _pending, _activator, _addFiles and _listener. Sinks are always invoked outside it.
    /// </summary>
    private readonly object _gate = new();
    private readonly System.Collections.Generic.List<string> _pending = new();
    private IWindowActivator? _activator;
    private Action<System.Collections.Generic.IReadOnlyList<string>>? _addFiles;
    private System.IDisposable? _listener;

    /// <summary>
    /// Takes one wire message: parses it the way <c>Program.Main</c> does and posts the paths.
    /// </summary>
    public void Receive(string message)
    {
        // An unparseable message becomes an empty list. Post ignores that, but the window is still
        // activated below.
        System.Collections.Generic.IReadOnlyList<string> files =
            LaunchPaths.TryParse(message, out
                System.Collections.Generic.IReadOnlyList<string> parsed)
                ? parsed
                : System.Array.Empty<string>();
        Log.Info($"A later launch sent {BindInstance.Describe(files)}");
        Post(files);
        // Read under the gate and invoked outside it, so Activate never runs while the gate is
        // held.
        IWindowActivator? activator;
        lock (_gate)
        {
            activator = _activator;
        }

        // Null before Attach and after Detach. An arrival then is parked but brings nothing
        // forward.
        activator?.Activate();
    }

    /// <summary>
    /// Posts launch paths into the running instance: before the shell runs (its own arguments),
    /// while it runs (a later launch), and parked while no sink is attached.
    /// </summary>
    public void Post(System.Collections.Generic.IReadOnlyList<string> files)
    {
        // Empty lists are neither delivered nor parked.
        if (files.Count == 0)
        {
            return;
        }

        Action<System.Collections.Generic.IReadOnlyList<string>>? addFiles;
        lock (_gate)
        {
            addFiles = _addFiles;
            // Files are parked only while no sink is attached. Once attached, they go straight to
            // the sink.
            if (addFiles == null)
            {
                _pending.AddRange(files);
            }
        }

        // Invoked outside the gate so a slow sink does not block Attach, Detach or the channel
        // thread.
        addFiles?.Invoke(files);
    }

    /// <summary>
    /// Attaches the shell's sinks, once its window exists, draining anything parked before it.
    /// </summary>
    public void Attach(
        IWindowActivator activator,
        Action<System.Collections.Generic.IReadOnlyList<string>> addFiles)
    {
        // The sinks are set and the parked files taken under one lock. A later Post therefore sees
        // the sink and delivers directly, so no file is parked after the drain or delivered twice.
        string[] parked;
        lock (_gate)
        {
            _activator = activator;
            _addFiles = addFiles;
            parked = _pending.ToArray();
            _pending.Clear();
        }

        // A Post running at the same time may reach addFiles before the parked files do. The order
        // between the two is not fixed.
        if (parked.Length > 0)
        {
            addFiles(parked);
        }
    }

    /// <summary>
    /// The channel server's listen token, kept so the shell's teardown stops listening (the app is
    /// exiting; the lock is about to be released).
    /// </summary>
    public void Listening(System.IDisposable listener)
    {
        lock (_gate)
        {
            _listener = listener;
        }
    }

    /// <summary>Detaches the sinks and stops listening, on window close.</summary>
    public void Detach()
    {
        // Swapped out under the gate, so a repeated Detach disposes the listener at most once.
        System.IDisposable? listener;
        lock (_gate)
        {
            listener = _listener;
            _listener = null;
        }

        // Listening stops before the sinks are dropped. Anything posted after that is parked
        // rather than delivered to a closed window.
        listener?.Dispose();
        lock (_gate)
        {
            _activator = null;
            _addFiles = null;
        }
    }
}
