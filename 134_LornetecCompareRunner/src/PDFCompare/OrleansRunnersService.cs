/*
 * Runs comparison requests on a group of Orleans silo processes. StartPools reserves loopback
 * ports, creates a shared secret, spawns the primary and worker processes through a supervisor,
 * and then connects the client host in the background. Workers get the secret only through
 * primarySecretReady, which completes once the client connects. The manifest monitor then maps
 * joined silos back to worker instances by port and sets clusterReady, which RunAsync waits on
 * before calling a comparison grain. Each teardown bumps clusterEpoch, and callbacks compare the
 * epoch they captured so they drop work meant for a replaced cluster. Locks are taken as syncRoot
 * first, then childEpochSyncRoot; exit handlers take only the second.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareRunner.Grains.Contracts;
using Lornetec.CompareRunner.Lifecycle;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.Power;
using Lornetec.CompareRunner.Supervision;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Hosting;
using Orleans.Metadata;
using Orleans.Runtime;
using RequestBase = Lornetec.DesktopCommunicationUtils.Messages.RequestBase;

namespace Lornetec.CompareRunner.PDFCompare
{
    /// <summary>
    /// Hosts a PDF comparison cluster: one primary silo plus up to four child worker
    /// silos, each started as a supervised child process. Comparison requests enter
    /// through a client host connected to the primary silo's gateway and are
    /// dispatched to comparison grains.
    ///
    /// When the primary silo process dies, or the host resumes from sleep, the whole
    /// cluster is rebuilt on fresh ports with a new shared secret. A child silo that
    /// exits is respawned on its own.
    /// </summary>
    public partial class OrleansRunnersService : DisposableBase, IRunnersService
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(OrleansRunnersService));

        /// <summary>
        /// WaitForClusterReadyAsync polls once per interval and gives up after the timeout. That
        /// makes up to 300 checks of startup failure, crash loop and cancellation per waiting
        /// request.
        /// </summary>
        private static readonly TimeSpan ClusterReadyTimeout = TimeSpan.FromMinutes(5);
        private static readonly TimeSpan ClusterReadyPollInterval = TimeSpan.FromSeconds(1);

        /// <summary>How often the client retries connecting to the primary gateway
        /// while the cluster of the current epoch is still coming up.</summary>
        private static readonly TimeSpan ClusterConnectRetryInterval = TimeSpan.FromMilliseconds(250);

        private static readonly TimeSpan StaleHostStopTimeout = TimeSpan.FromMilliseconds(500);

        /// <summary>Delay before rebuilding the cluster in response to a host resume,
        /// so the clock and network have had a moment to settle.</summary>
        private static readonly TimeSpan ResumeRebuildDelay = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Receives the memory limit in bytes from RunnerLimits.ResolveMemoryLimit (logged divided
        /// down to MB). Called once per StartPools, so every rebuild gets a fresh supervisor.
        /// </summary>
        private readonly Func<ulong, IChildSupervisor> supervisorFactory;
        /// <summary>
        /// Invoked once per StartPools; PerformDispose unsubscribes and disposes the previous
        /// monitor, so each cluster has exactly one live resume subscription.
        /// </summary>
        private readonly Func<IResumeMonitor> resumeMonitorFactory;
        /// <summary>
        /// Guards StartPools, Reload, client adoption and teardown. Monitor locks are reentrant, so
        /// Reload calling PerformDispose and StartPools while already holding it does not deadlock.
        /// </summary>
        private readonly object syncRoot = new object();

        private IResumeMonitor resumeMonitor;
        /// <summary>
        /// Epoch for which a cluster reload is already scheduled, or -1 for none. Epochs start at 0
        /// and only grow, so -1 never matches a real epoch.
        /// </summary>
        private long pendingResumeReloadEpoch = -1;

        /// <summary>
        /// The client host and grain factory stay null until ConnectClientAsync adopts a connected
        /// host for the current epoch; TearDownCluster nulls them again.
        /// </summary>
        private IHost clientHost;
        private Orleans.IGrainFactory grainFactory;
        private IChildSupervisor supervisor;
        private RunnerConfig activeConfig;

        /// <summary>
        /// Both ports are reserved together by StartPools and reset to 0 on teardown; worker silos
        /// are told the primary port to join through.
        /// </summary>
        private int gatewayPort;
        private int primarySiloPort;
        private byte[] sharedSecret;

        /// <summary>Completed with the current epoch's secret once the client has
        /// connected to the primary silo's gateway. Child silos are started against
        /// this task; it is cancelled when the cluster is torn down.</summary>
        private TaskCompletionSource<ReadOnlyMemory<byte>> primarySecretReady;

        /// <summary>
        /// Coalesced reload generation. Increases on every cluster rebuild so that stale
        /// callbacks (silo-down handlers, pending delayed respawns, the client connect)
        /// can detect that they belong to a previous cluster and bail out.
        /// </summary>
        private long clusterEpoch;

        /// <summary>Set while the cluster is torn down, so that late callbacks
        /// do not spawn silos or adopt clients.</summary>
        private volatile bool stopped;

        /// <summary>Failure of the last start or client connect, reported to comparisons
        /// until the runner is reloaded.</summary>
        private volatile Exception startupFailure;

        /// <summary>Signalled once the first worker silo has joined the cluster.</summary>
        private readonly ManualResetEvent clusterReady = new ManualResetEvent(false);

        private CancellationTokenSource manifestMonitorCancellation;
        private Task manifestMonitorTask;

        /// <summary>
        /// Keyed by request id, so a second request reusing an id replaces the first entry, and
        /// whichever finishes first removes it. Teardown cancels every source still present.
        /// </summary>
        private readonly ConcurrentDictionary<string, CancellationTokenSource> activeRequests =
            new ConcurrentDictionary<string, CancellationTokenSource>();

        /// <summary>
        /// Protects stopped transitions, primarySiloProcess, workerProcessesBySiloInstance and
        /// siloRestarts. Process exit handlers take only this lock and never syncRoot.
        /// </summary>
        private readonly object childEpochSyncRoot = new object();
        /// <summary>
        /// Non-null while the primary of the current cluster is believed alive; CrashLoopReason and
        /// ClusterTornDown pass that fact to the restart policy.
        /// </summary>
        private Process primarySiloProcess;
        /// <summary>
        /// Plain dictionary, read and written only under childEpochSyncRoot; keys are instance
        /// numbers 1..worker count, reused on every respawn.
        /// </summary>
        private readonly Dictionary<int, Process> workerProcessesBySiloInstance =
            new Dictionary<int, Process>();
        /// <summary>
        /// Set by the manifest monitor and never set back to false when a worker exits; only
        /// teardown clears it. A respawned instance therefore reports everJoined if any earlier
        /// process of that instance joined in this cluster.
        /// </summary>
        private readonly ConcurrentDictionary<int, bool> workerJoinedBySiloInstance =
            new ConcurrentDictionary<int, bool>();
        /// <summary>
        /// Forward and reverse port maps for worker instances. They are concurrent because the
        /// manifest monitor reads siloInstanceByPort without taking a lock.
        /// </summary>
        private readonly ConcurrentDictionary<int, int> workerPortBySiloInstance =
            new ConcurrentDictionary<int, int>();
        /// <summary>
        /// StartChildSilo keeps both maps in step: one entry per instance, replaced with the new
        /// port on each spawn.
        /// </summary>
        private readonly ConcurrentDictionary<int, int> siloInstanceByPort =
            new ConcurrentDictionary<int, int>();

        /// <summary>
        /// Respawn pacing, shared by the primary silo and all child silos. Failure
        /// history persists across cluster rebuilds.
        /// </summary>
        private readonly SiloRestartPolicy siloRestarts = new SiloRestartPolicy();

        public OrleansRunnersService()
            : this(ChildSupervisor.Create, ResumeMonitor.Create)
        {
        }

        /// <summary>
        /// Only stores the factories; no process or port is touched until StartPools.
        /// </summary>
        internal OrleansRunnersService(
            Func<ulong, IChildSupervisor> supervisorFactory,
            Func<IResumeMonitor> resumeMonitorFactory)
        {
            this.supervisorFactory = supervisorFactory;
            this.resumeMonitorFactory = resumeMonitorFactory;
        }

        /// <summary>
        /// Starts the Orleans cluster for the given runner config.
        /// </summary>
        public void StartPools(RunnerConfig runnerConfig)
        {
            // The assert relies on TearDownCluster nulling supervisor, so the only way to start
            // again is Reload (teardown then StartPools). A failed start leaves supervisor set and
            // blocks a second StartPools in the same way.
            lock (this.syncRoot)
            {
                Assert.That(this.supervisor == null, "StartPools called with cluster already started; use Reload instead");

                // Worker count is the concurrency limit capped at four. For example, a limit of 2
                // gives instances 1 and 2, and a limit of 10 gives instances 1 to 4.
                ulong memoryLimit = RunnerLimits.ResolveMemoryLimit();
                int concurrencyLimit = RunnerLimits.ResolveConcurrencyLimit(runnerConfig.RunnerProcessMax);
                int workerSilos = Math.Min(4, concurrencyLimit);
                Logger.Info($"Orleans primary silo + {workerSilos} child workers, memoryLimit={memoryLimit / 1024 / 1024}MB");

                this.activeConfig = runnerConfig;
                // Must be cleared before StartPrimarySilo and StartChildSilo, because both return
                // without spawning while stopped is true, and teardown leaves it true.
                this.stopped = false;
                this.startupFailure = null;

                // Both ports are reserved in one call so the silo port and gateway port are
                // distinct.
                int[] ports = FreePortAllocator.ReserveMany(System.Net.IPAddress.Loopback, 2);
                this.primarySiloPort = ports[0];
                this.gatewayPort = ports[1];
                this.sharedSecret = OrleansSiloDefaults.GenerateSharedSecret();
                // Continuations run asynchronously, so TrySetResult in ConnectClientAsync, called
                // while syncRoot is held, does not run secret consumers inline under that lock.
                this.primarySecretReady = new TaskCompletionSource<ReadOnlyMemory<byte>>(
                    TaskCreationOptions.RunContinuationsAsynchronously);

                // Created before any silo because StartSiloProcess reserves watchdogs and starts
                // processes through it.
                this.supervisor = this.supervisorFactory(memoryLimit);

                // On failure the partly built cluster is left in place for the next Reload or
                // Dispose to tear down. startupFailure makes RunAsync report the error instead of
                // waiting for readiness.
                try
                {
                    this.StartPrimarySilo(runnerConfig);
                    this.StartChildSilos(workerSilos, runnerConfig);
                }
                catch (Exception e)
                {
                    this.startupFailure = e;
                    Logger.Error("Orleans cluster failed to start; comparisons will report this until the runner is reloaded", e);
                    throw;
                }

                // Copies the epoch, ports, secret and completion source into locals while syncRoot
                // is held. The background connect then keeps this cluster's values even after
                // teardown clears the fields.
                long epoch = Interlocked.Read(ref this.clusterEpoch);
                int gatewayPort = this.gatewayPort;
                byte[] sharedSecret = this.sharedSecret;
                TaskCompletionSource<ReadOnlyMemory<byte>> primaryReady = this.primarySecretReady;
                // Fire-and-forget so StartPools does not wait for the gateway. Failures surface
                // through startupFailure rather than through this task.
                _ = Task.Run(() => this.ConnectClientAsync(
                    epoch,
                    runnerConfig.ComparisonTimeout,
                    gatewayPort,
                    sharedSecret,
                    primaryReady));

                // Subscribed last, after the silos are spawned, so a resume before this point
                // cannot schedule a reload of a half-started cluster.
                this.resumeMonitor = this.resumeMonitorFactory();
                this.resumeMonitor.Resumed += this.OnHostResumed;
                this.resumeMonitor.Start();
            }
        }

        /// <summary>
        /// Both tests are needed. StartPools resets stopped to false, so a callback from an earlier
        /// cluster is rejected only by the epoch mismatch. After a plain Dispose, stopped stays
        /// true and rejects everything.
        /// </summary>
        private bool IsCurrentEpoch(long epoch) =>
            !this.stopped && Interlocked.Read(ref this.clusterEpoch) == epoch;

        /// <summary>
        /// Builds and starts a client host, retrying the gateway while the epoch is current. It
        /// adopts the host under syncRoot only if the epoch still matches, and finally stops any
        /// host it did not adopt.
        /// </summary>
        private async Task ConnectClientAsync(
            long epoch,
            TimeSpan comparisonTimeout,
            int gatewayPort,
            byte[] sharedSecret,
            TaskCompletionSource<ReadOnlyMemory<byte>> primaryReady)
        {
            // Measures time until the connection is adopted; used only in the success log.
            var stopwatch = Stopwatch.StartNew();
            IHost host = null;
            try
            {
                try
                {
                    var builder = Host.CreateApplicationBuilder();
                    builder.Logging.ClearProviders();
                    builder.Logging.AddProvider(new Log4NetLoggerProvider());
                    builder.Logging.SetMinimumLevel(LogLevel.Warning);
                    builder.UseOrleansClient(client =>
                    {
                        OrleansSiloDefaults.ApplyLornetecClientDefaults(client, gatewayPort, comparisonTimeout, sharedSecret);
                        client.UseConnectionRetryFilter(async (ex, ct) =>
                        {
                            // Returning false ends the retries, StartAsync then throws, and the
                            // catch below sees the stale epoch and returns without recording a
                            // failure.
                            if (!this.IsCurrentEpoch(epoch))
                            {
                                return false;
                            }

                            await Task
                                .Delay(ClusterConnectRetryInterval, ct)
                                .ConfigureAwait(continueOnCapturedContext: false);
                            // Checked again after the 250 ms pause because a teardown may have
                            // happened during the wait. While the epoch stays current, retries
                            // continue without a limit, about four per second.
                            return this.IsCurrentEpoch(epoch);
                        });
                    });

                    host = builder.Build();
                    await host.StartAsync().ConfigureAwait(continueOnCapturedContext: false);

                    // Adoption and TearDownCluster both hold syncRoot, so a host is either adopted
                    // before teardown (and stopped by it) or rejected here after the epoch
                    // changed.
                    lock (this.syncRoot)
                    {
                        if (!this.IsCurrentEpoch(epoch))
                        {
                            // Cluster was replaced while connecting; the stale client is stopped below.
                            return;
                        }

                        this.clientHost = host;
                        this.grainFactory = host.Services.GetRequiredService<Orleans.IClusterClient>();
                        // Clearing the local hands ownership to the field, so the finally block
                        // does not stop the adopted host.
                        host = null;
                        this.StartManifestMonitor(
                            this.clientHost.Services.GetRequiredService<IClusterManifestProvider>());
                        // Completes the task each child silo's watchdog was reserved with in
                        // StartChildSilo, so workers receive the secret only after the client is
                        // connected. A cancelled task is left unchanged by TrySetResult.
                        primaryReady.TrySetResult(sharedSecret);
                    }

                    Logger.Info($"Orleans client connected to the primary gateway after {stopwatch.Elapsed.TotalSeconds:F1}s");
                }
                catch (Exception e)
                {
                    // Failures of a replaced or stopped cluster are expected and not reported.
                    if (!this.IsCurrentEpoch(epoch))
                    {
                        return;
                    }

                    // From here every RunAsync throws at once with this error until teardown
                    // clears it.
                    this.startupFailure = e;
                    Logger.Error("Orleans client failed to connect to the primary gateway; comparisons will report this until the runner is reloaded", e);
                }
            }
            finally
            {
                // Reached with a non-null host after a stale-epoch return or a failed start. A
                // failed start still leaves a built host to stop and dispose.
                if (host != null)
                {
                    await StopHostAsync(host).ConfigureAwait(continueOnCapturedContext: false);
                }
            }
        }

        /// <summary>
        /// Gives the host 5 seconds to stop, logs a stop error rather than throwing, and disposes
        /// the host in either case.
        /// </summary>
        private static async Task StopHostAsync(IHost host)
        {
            try
            {
                await host.StopAsync(TimeSpan.FromSeconds(5)).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception e)
            {
                Logger.Warn("Error stopping stale Orleans client", e);
            }

            host.Dispose();
        }

        /// <summary>
        /// The primary receives the secret as an already completed task, unlike workers, which wait
        /// for the client connection. Nothing is spawned once stopped is set.
        /// </summary>
        private void StartPrimarySilo(RunnerConfig config)
        {
            Process process;
            lock (this.childEpochSyncRoot)
            {
                if (this.stopped)
                {
                    return;
                }

                // Passes the gateway port and comparison timeout on the command line; the watchdog
                // token is inserted by StartSiloProcess after it reserves it.
                process = this.StartSiloProcess(
                    Task.FromResult<ReadOnlyMemory<byte>>(this.sharedSecret),
                    watchdogToken => new[]
                    {
                        "--orleans-primary",
                        "--silo-port", Port(this.primarySiloPort),
                        "--gateway-port", Port(this.gatewayPort),
                        "--comparison-timeout-ms", Port((long)config.ComparisonTimeout.TotalMilliseconds),
                        "--watchdog-pipe", watchdogToken
                    });

                // Assigned before WatchForExit subscribes, so OnPrimarySiloExited's identity check
                // always finds this process if it is still current.
                this.primarySiloProcess = process;
                this.siloRestarts.PrimaryStarted();
            }

            Logger.Info($"Orleans primary silo spawned (PID {process.Id}, silo={this.primarySiloPort}, gateway={this.gatewayPort})");

            // The closure captures this exact process, which lets the exit handler tell a current
            // primary from one a rebuild has already replaced.
            WatchForExit(process, () => this.OnPrimarySiloExited(process));
        }

        /// <summary>
        /// Spawns a silo child process wired to the supervision layer.
        /// </summary>
        private Process StartSiloProcess(
            Task<ReadOnlyMemory<byte>> sharedSecret,
            Func<string, string[]> args)
        {
            // The watchdog token is reserved first because the argument builder needs it, and the
            // same token is passed to Start. The working directory is the executable's folder.
            FilePath executable = CompareRunnerExecutable.Path;
            string watchdogToken = this.supervisor.ReserveWatchdog(sharedSecret);
            return this.supervisor.Start(
                executable,
                executable.Parent.AssertNotNull(),
                args(watchdogToken),
                watchdogToken);
        }

        /// <summary>
        /// Can call onExited twice if the event fires and HasExited is also true. Both exit
        /// handlers tolerate that: the first call clears the process from its slot, and the second
        /// fails the identity check and returns.
        /// </summary>
        private static void WatchForExit(Process process, Action onExited)
        {
            process.Exited += (_, __) => onExited();
            // Enabled after subscribing so no Exited event can be raised before a handler is
            // attached.
            process.EnableRaisingEvents = true;
            if (process.HasExited)
            {
                // Exited fired before we subscribed.
                onExited();
            }
        }

        /// <summary>
        /// Formats with the invariant culture so numeric arguments are plain digits in any locale.
        /// Also used for the instance number and timeout in milliseconds.
        /// </summary>
        private static string Port(long value) =>
            value.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Reads and classifies the exit code. Under the lock it ignores exits of primaries that
        /// are no longer current, clears the slot and asks the restart policy for a delay, then
        /// schedules a full rebuild.
        /// </summary>
        private void OnPrimarySiloExited(Process exitedProcess)
        {
            int exitCode;
            try
            {
                // ExitCode can throw once the process can no longer be queried, hence the fallback
                // to -1 below.
                exitCode = exitedProcess.ExitCode;
            }
            catch
            {
                exitCode = -1; // already reaped - still a death, classify as-is
            }

            string kind = OrleansChildExit.Classify(exitCode);

            SiloRestartPolicy.Exit exit;
            lock (this.childEpochSyncRoot)
            {
                // After a rebuild primarySiloProcess refers to the new process, so an exit event
                // of an older primary lands here and is ignored.
                if (this.stopped || this.primarySiloProcess != exitedProcess)
                {
                    return; // superseded by a cluster rebuild, or we are shutting down
                }

                // Clearing the slot first makes a duplicate call from WatchForExit return at the
                // check above, and tells CrashLoopReason the primary is down.
                this.primarySiloProcess = null;

                if (this.activeConfig == null)
                {
                    return; // never started / stopped
                }

                // The restart policy returns the delay, uptime and consecutive-failure count used
                // for the log and the reload timing.
                exit = this.siloRestarts.PrimaryExited($"{kind} (code {exitCode})");
            }

            // The cluster is not ready again until a worker silo registers with the rebuilt one.
            this.clusterReady.Reset();

            Logger.Warn(
                $"Orleans primary silo (PID {exitedProcess.Id}) exited code={exitCode} reason={kind} " +
                $"uptime={exit.Uptime}; rebuilding the cluster in {exit.Delay.TotalMilliseconds}ms " +
                $"(consecutive failures: {exit.ConsecutiveFailures})");

            // Goes through ScheduleClusterReload, so a primary exit and a resume in the same epoch
            // lead to a single rebuild.
            this.ScheduleClusterReload(exit.Delay, "Orleans primary silo exited");
        }

        /// <summary>
        /// Instances are numbered from 1: a count of 4 spawns instances 1, 2, 3 and 4. These
        /// numbers are reused by every respawn.
        /// </summary>
        private void StartChildSilos(int count, RunnerConfig config)
        {
            for (int i = 1; i <= count; i++)
            {
                this.StartChildSilo(i, config);
            }
        }

        /// <summary>
        /// Each spawn gets a new port, registered in both maps before the process starts, so the
        /// manifest monitor can recognize the silo as soon as it joins. The process receives
        /// primarySecretReady.Task, which stays incomplete until the client has connected.
        /// </summary>
        private void StartChildSilo(int siloInstance, RunnerConfig config)
        {
            Process process;
            int childSiloPort;
            lock (this.childEpochSyncRoot)
            {
                if (this.stopped)
                {
                    return;
                }

                // Drop the previous instance's reverse-lookup entry so repeated respawns
                // cannot grow the map without bound.
                if (this.workerPortBySiloInstance.TryRemove(siloInstance, out int stalePort))
                {
                    // Only the reverse entry needs explicit removal; the forward entry is
                    // overwritten just below.
                    this.siloInstanceByPort.TryRemove(stalePort, out _);
                }

                // Reserved while the lock is held, and a fresh port on every respawn, so a
                // membership entry left by the exited process never shares a port with its
                // replacement.
                childSiloPort = FreePortAllocator.Reserve(System.Net.IPAddress.Loopback);
                this.workerPortBySiloInstance[siloInstance] = childSiloPort;
                this.siloInstanceByPort[childSiloPort] = siloInstance;

                // The arguments carry the primary's silo port to join through and the config's
                // Word and DOCX conversion settings, formatted with ToString.
                process = this.StartSiloProcess(
                    this.primarySecretReady.Task,
                    watchdogToken => new[]
                    {
                        "--orleans",
                        "--silo-instance", Port(siloInstance),
                        "--silo-port", Port(childSiloPort),
                        "--primary-silo-port", Port(this.primarySiloPort),
                        "--comparison-timeout-ms", Port((long)config.ComparisonTimeout.TotalMilliseconds),
                        "--word-policy", config.WordInteropInstancePolicy.ToString(),
                        "--docx2pdf", config.DocxToPdfConversionEngine.ToString(),
                        "--watchdog-pipe", watchdogToken
                    });
                // Recorded for the process-identity check in OnChildSiloExited; a respawn replaces
                // the entry for the same instance.
                this.workerProcessesBySiloInstance[siloInstance] = process;
                this.siloRestarts.WorkerStarted(siloInstance);
            }

            Logger.Info($"Orleans child silo {siloInstance} spawned (PID {process.Id}, siloPort={childSiloPort})");

            WatchForExit(
                process,
                () => this.OnChildSiloExited(siloInstance, process));
        }

        /// <summary>
        /// Compares process ids to ignore exits of replaced instances. It captures the epoch,
        /// config, grain factory and port under the lock, then evicts the dead silo from membership
        /// and respawns it after the policy's delay.
        /// </summary>
        private void OnChildSiloExited(int siloInstance, Process exitedProcess)
        {
            int exitCode;
            try
            {
                exitCode = exitedProcess.ExitCode;
            }
            catch
            {
                exitCode = -1; // already reaped - still a death, classify as-is
            }

            string kind = OrleansChildExit.Classify(exitCode);

            long epoch;
            RunnerConfig config;
            IGrainFactory grainFactory;
            int exitedSiloPort;
            SiloRestartPolicy.Exit exit;
            lock (this.childEpochSyncRoot)
            {
                if (this.stopped)
                {
                    return;
                }

                // Captured under the same lock as the process check, so a later respawn is dropped
                // if any teardown happens in between.
                epoch = Interlocked.Read(ref this.clusterEpoch);

                if (!this.workerProcessesBySiloInstance.TryGetValue(siloInstance, out Process current) ||
                    current.Id != exitedProcess.Id)
                {
                    return;
                }

                // Removing the entry makes a duplicate exit notification fail the id check above.
                this.workerProcessesBySiloInstance.Remove(siloInstance);

                if (this.activeConfig == null)
                {
                    return; // never started / stopped
                }

                config = this.activeConfig;
                grainFactory = this.grainFactory; // captured for the ClusterAdmin eviction below
                // The port entry is left in place until StartChildSilo replaces it. If none is
                // found, exitedSiloPort stays 0 and eviction is skipped.
                this.workerPortBySiloInstance.TryGetValue(siloInstance, out exitedSiloPort);
                exit = this.siloRestarts.WorkerExited(siloInstance, $"{kind} (code {exitCode})");
            }

            // Only for the log; a missing entry counts as never joined.
            bool everJoined =
                this.workerJoinedBySiloInstance.TryGetValue(siloInstance, out bool joined) && joined;

            Logger.Warn(
                $"Orleans child silo {siloInstance} (PID {exitedProcess.Id}) exited code={exitCode} reason={kind} " +
                $"uptime={exit.Uptime} everJoined={everJoined}; " +
                $"respawning in {exit.Delay.TotalMilliseconds}ms (consecutive failures: {exit.ConsecutiveFailures})");

            // A killed member leaves a stale membership entry. Ask the primary to
            // remove the silo at the exited instance's port, since the process
            // watchdog already saw that this child is gone.
            if (grainFactory != null && exitedSiloPort != 0)
            {
                // Runs in the background so the exit handler never waits on a grain call. It is
                // skipped before the client has connected, because grainFactory is still null
                // then.
                _ = Task.Run(() => this.TryDeclareChildSiloDeadAsync(
                    grainFactory, siloInstance, exitedSiloPort));
            }

            // A zero delay respawns synchronously on the thread that raised the exit event.
            if (exit.Delay > TimeSpan.Zero)
            {
                _ = Task.Run(async () =>
                {
                    await Task.Delay(exit.Delay).ConfigureAwait(continueOnCapturedContext: false);
                    this.RespawnChildSiloIfCurrent(siloInstance, config, epoch);
                });
            }
            else
            {
                // No delay: the respawn happens right away on this thread.
                this.RespawnChildSiloIfCurrent(siloInstance, config, epoch);
            }
        }

        /// <summary>
        /// Respawns only if the cluster that lost the silo is still current. StartChildSilo checks
        /// stopped again under the lock, so a teardown racing with this call also ends without a
        /// spawn.
        /// </summary>
        private void RespawnChildSiloIfCurrent(int siloInstance, RunnerConfig config, long epoch)
        {
            // A delayed respawn that outlives a rebuild lands here; the rebuilt cluster has
            // already started its own instance with this number.
            if (!this.IsCurrentEpoch(epoch))
            {
                return;
            }

            try
            {
                // Runs on an event thread or a fire-and-forget task, so errors are logged rather
                // than thrown to a caller.
                this.StartChildSilo(siloInstance, config);
            }
            catch (Exception e)
            {
                Logger.Error($"Failed to respawn child silo {siloInstance}", e);
            }
        }

        /// <summary>
        /// Asks the admin grain to remove the membership entry for the exited silo's port. Any
        /// error is logged only while the service is running and never affects the respawn.
        /// </summary>
        private async Task TryDeclareChildSiloDeadAsync(
            IGrainFactory grainFactory,
            int siloInstance,
            int siloPort)
        {
            try
            {
                if (this.stopped)
                {
                    return;
                }

                // Key 0 means every eviction goes to the same admin grain instance.
                var admin = grainFactory.GetGrain<IClusterAdminGrain>(primaryKey: 0);
                string declared = await admin.TryKillSiloAtPort(siloPort).ConfigureAwait(continueOnCapturedContext: false);
                // A null result means nothing was declared dead, so nothing is logged.
                if (declared != null)
                {
                    Logger.Info($"Orleans child silo {siloInstance} ({declared}) declared dead in membership after exit");
                }
            }
            catch (Exception e)
            {
                // Best-effort eviction: log for visibility instead of failing the respawn path.
                if (!this.stopped)
                {
                    Logger.Warn($"Failed to evict exited child silo {siloInstance} (siloPort={siloPort}) from membership", e);
                }
            }
        }

        /// <summary>
        /// Handles the current manifest first, so silos that joined before the monitor started are
        /// counted, then each update until TearDownCluster cancels the token.
        /// </summary>
        private void StartManifestMonitor(IClusterManifestProvider manifestProvider)
        {
            this.manifestMonitorCancellation = new CancellationTokenSource();
            CancellationToken ct = this.manifestMonitorCancellation.Token;
            this.manifestMonitorTask = Task.Run(
                async () =>
                {
                    try
                    {
                        // Without this initial call, workers already in the manifest would go
                        // unseen until the next change.
                        this.OnClusterManifest(manifestProvider.Current);
                        await foreach (ClusterManifest manifest in manifestProvider.Updates
                            .WithCancellation(ct)
                            .ConfigureAwait(continueOnCapturedContext: false))
                        {
                            this.OnClusterManifest(manifest);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // monitor stopped
                    }
                    catch (Exception e)
                    {
                        Logger.Error("Orleans manifest monitor faulted", e);
                    }
                },
                ct);
        }

        /// <summary>
        /// Marks each worker instance whose port appears in the manifest as joined, and the cluster
        /// ready if at least one does. For example, with the primary on port 50001 and instance 2
        /// on 50007, a manifest listing both ports marks instance 2 joined and sets clusterReady.
        /// </summary>
        private void OnClusterManifest(ClusterManifest manifest)
        {
            bool workerRegistered = false;
            foreach (SiloAddress silo in manifest.Silos.Keys)
            {
                int port = silo.Endpoint.Port;
                // Only ports from siloInstanceByPort count, and a respawn removes the old port
                // from it, so a stale entry left by an exited worker is not taken for a live one.
                if (port != this.primarySiloPort && this.siloInstanceByPort.TryGetValue(port, out int siloInstance))
                {
                    workerRegistered = true;
                    this.workerJoinedBySiloInstance[siloInstance] = true;
                }
            }

            // Readiness is only ever raised here; it drops only on a primary exit or teardown, not
            // when a worker leaves.
            if (workerRegistered)
            {
                this.MarkClusterReady();
            }
        }

        /// <summary>
        /// The zero-timeout check keeps the readiness message to one per cluster in the normal
        /// case.
        /// </summary>
        private void MarkClusterReady()
        {
            // A zero timeout tests the event without blocking.
            if (this.clusterReady.WaitOne(0))
            {
                return;
            }

            Logger.Info("Orleans cluster ready: first active worker silo registered");
            this.clusterReady.Set();
        }

        /// <summary>
        /// Passes whether the current primary is alive. A null result means the restart policy sees
        /// no crash loop, and callers keep waiting.
        /// </summary>
        private string CrashLoopReason()
        {
            lock (this.childEpochSyncRoot)
            {
                return this.siloRestarts.CrashLoopReason(this.primarySiloProcess != null);
            }
        }

        /// <summary>
        /// Retry unless the caller cancelled. Either the error is a silo-unavailable or rejection
        /// error, or the cluster was rebuilt since dispatch: a request sent in epoch 3 may retry on
        /// any error once the epoch is 4.
        /// </summary>
        internal bool ShouldRetry(Exception ex, long dispatchedEpoch, CancellationToken cancellationToken) =>
            !cancellationToken.IsCancellationRequested
            && (MayRetryAfter(ex) || this.ClusterReplacedSince(dispatchedEpoch));

        /// <summary>
        /// Matches either Orleans exception, looked up with HasException rather than compared to
        /// the top-level type.
        /// </summary>
        internal static bool MayRetryAfter(Exception ex) =>
            ex.HasException<SiloUnavailableException>()
            || ex.HasException<OrleansMessageRejectionException>();

        /// <summary>
        /// Any teardown since the dispatch changes the epoch, so this is true even if the rebuild
        /// has not finished.
        /// </summary>
        internal bool ClusterReplacedSince(long dispatchedEpoch) =>
            Interlocked.Read(ref this.clusterEpoch) != dispatchedEpoch;

        /// <summary>
        /// Waits one second at a time for clusterReady. After each miss it checks, in order, caller
        /// cancellation, a recorded startup failure, a crash loop and the 5-minute limit, so a dead
        /// cluster fails quickly instead of after the full timeout.
        /// </summary>
        private async Task WaitForClusterReadyAsync(RequestBase request, CancellationToken cancellationToken)
        {
            Logger.Debug($"({request.ContextId}) Awaiting Orleans cluster readiness before dispatching {request.GetType().Name}");
            var stopwatch = Stopwatch.StartNew();

            // WaitOneAsync returns true once the event is set, which ends the loop; false means
            // the interval passed.
            while (!await this.clusterReady
                .WaitOneAsync(ClusterReadyPollInterval)
                .ConfigureAwait(continueOnCapturedContext: false))
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Read once into a local because teardown or a connect failure can change the
                // field concurrently.
                Exception startFailure = this.startupFailure;
                if (startFailure != null)
                {
                    throw new WorkerCommunicationException("Orleans runner failed to start: " + startFailure.Message, startFailure);
                }

                string crashLoopReason = this.CrashLoopReason();
                if (crashLoopReason != null)
                {
                    throw new WorkerCommunicationException("Orleans cluster cannot start: " + crashLoopReason);
                }

                // The limit is measured from the start of this call, not from cluster start.
                if (stopwatch.Elapsed >= ClusterReadyTimeout)
                {
                    // A null grain factory means the client never connected; otherwise the client
                    // is up but no worker port has appeared in the manifest.
                    string reason = this.grainFactory == null
                        ? "client not connected to the primary gateway"
                        : "no worker silo registered";
                    throw new WorkerCommunicationException(
                        $"Orleans cluster did not become ready within {ClusterReadyTimeout.TotalSeconds}s ({reason})");
                }
            }
        }

        /// <summary>
        /// Dispatches a comparison request. The client host follows the primary silo's
        /// gateway, so this needs no redirect handling and no per-request silo port.
        /// </summary>
        public async Task<TResponse> RunAsync<TResponse>(
            RequestBase request,
            CancellationToken cancellationToken = default) where TResponse : ResponseBase
        {
            // Fails at once on a recorded start or connect failure; waits for readiness only when
            // the event is not already set. Each call uses a linked token that also fires at the
            // comparison timeout and is registered so teardown can cancel it.
            Exception startFailure = this.startupFailure;
            if (startFailure != null)
            {
                throw new WorkerCommunicationException("Orleans runner failed to start: " + startFailure.Message, startFailure);
            }

            cancellationToken.ThrowIfCancellationRequested();

            // Fast path: a ready cluster skips the polling loop entirely.
            if (!this.clusterReady.WaitOne(0))
            {
                await this.WaitForClusterReadyAsync(request, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }

            // Readiness implies a connected client in the normal flow, since readiness comes from
            // the manifest monitor, which starts only after adoption.
            Assert.That(this.grainFactory != null, "RunAsync called before StartPools");
            Assert.That(this.activeConfig != null, "RunAsync called before StartPools (no active config)");

            string requestTypeName = request.GetType().Name;
            Logger.Info($"({request.ContextId}) Orleans dispatch {requestTypeName} id={request.Id}");

            // The linked source fires on caller cancellation, on the comparison timeout or on
            // teardown. For example, with a 2-minute timeout, a grain call still running after 2
            // minutes is cancelled here.
            var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            linkedCts.CancelAfter(this.activeConfig.ComparisonTimeout);

            // Registered after the source is configured, so teardown cancels an in-flight
            // comparison through this entry.
            this.activeRequests[request.Id] = linkedCts;

            var stopwatch = Stopwatch.StartNew();
            string status = "unknown";
            try
            {
                // The grain key is the request id, so each distinct id addresses its own
                // comparison grain.
                IComparisonGrain grain = this.grainFactory.GetGrain<IComparisonGrain>(request.Id);

                try
                {
                    // The grain's response is checked and converted by AssertResponseType, which
                    // turns cancel and exception responses into thrown exceptions.
                    var response = await grain.ProcessAsync(request, linkedCts.Token).ConfigureAwait(continueOnCapturedContext: false);
                    var typedResponse = AssertResponseType<TResponse>(response);
                    status = "success";
                    return typedResponse;
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                    // Upstream caller cancelled - propagate verbatim, not a worker fault.
                    status = "canceled-upstream";
                    // Exception filters are tried in order, so caller cancellation wins over the
                    // timeout even when both tokens are cancelled.
                    throw;
                }
                catch (OperationCanceledException ex) when (linkedCts.IsCancellationRequested)
                {
                    // Our linked CTS fired without the upstream token: the comparison
                    // timeout tripped, or a reload cancelled the request.
                    status = "canceled-timeout";
                    // Reached only when the caller's token is not cancelled, so the linked source
                    // fired from CancelAfter or a teardown.
                    throw new TimeoutException(
                        $"Comparison was aborted before completing (comparison timeout {this.activeConfig.ComparisonTimeout}, or a worker reload)",
                        ex);
                }
                catch (OperationCanceledException)
                {
                    status = "canceled";
                    throw;
                }
                catch (TimeoutException) when (cancellationToken.IsCancellationRequested)
                {
                    status = "timeout-after-cancel";
                    // A timeout after the caller cancelled is reported as cancellation, so the
                    // caller sees the outcome it asked for.
                    throw new OperationCanceledException(linkedCts.Token);
                }
                catch (TimeoutException)
                {
                    status = "timeout";
                    throw;
                }
                catch (Exception)
                {
                    status = "fault";
                    throw;
                }
            }
            finally
            {
                // Removed before disposal. Teardown may still hit a source that is already
                // disposed, and it catches ObjectDisposedException for that case.
                this.activeRequests.TryRemove(request.Id, out _);
                // The status tag set in the try block is logged below with the elapsed time.
                linkedCts.Dispose();

                Logger.Info($"({request.ContextId}) Orleans complete {requestTypeName} id={request.Id} status={status} elapsed={stopwatch.Elapsed}");
            }
        }

        /// <summary>
        /// Blocking wrapper around RunAsync with the same exceptions.
        /// </summary>
        public TResponse Run<TResponse>(
            RequestBase request,
            CancellationToken cancellationToken = default) where TResponse : ResponseBase
        {
            // Runs RunAsync on the thread pool, so the blocking wait does not need the calling
            // thread's synchronization context to complete.
            return Task.Run(() => this.RunAsync<TResponse>(request, cancellationToken)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Returns the expected response type. A cancel response becomes
        /// OperationCanceledException, an exception response becomes WorkerCommunicationException
        /// with the friendly message or the inner message, and any other type is an error.
        /// </summary>
        private static TResponse AssertResponseType<TResponse>(ResponseBase response) where TResponse : ResponseBase
        {
            if (response is TResponse typed)
            {
                return typed;
            }

            // Checked after the typed match, so a TResponse that is also a cancel response is
            // returned as is.
            if (response is OperationCancelledResponse)
            {
                throw new OperationCanceledException();
            }

            // The friendly message is used when present; otherwise the carried exception's own
            // message.
            if (response is ExceptionResponse exceptionResponse)
            {
                throw new WorkerCommunicationException(
                    exceptionResponse.FriendlyErrorMessage ?? exceptionResponse.Exception.Message,
                    exceptionResponse.Exception.ToException());
            }

            throw new WorkerCommunicationException("response had unexpected type: " + response.GetType().Name);
        }

        // IRunnersService members

        /// <summary>
        /// Stops and restarts the whole Orleans cluster under fresh ports and a fresh
        /// shared secret.
        /// </summary>
        public void Reload(RunnerConfig config)
        {
            // Runs the full teardown and then StartPools with the given config. An exception from
            // either is logged and swallowed; if StartPools failed, startupFailure stays set and
            // RunAsync reports it.
            lock (this.syncRoot)
            {
                try
                {
                    // Calls PerformDispose directly, which also drops the resume monitor;
                    // StartPools then creates a new one.
                    this.PerformDispose(true);
                    this.StartPools(config);
                }
                catch (Exception e)
                {
                    // Callers of Reload, including scheduled rebuilds, never see this exception.
                    Logger.Error("Unable to reload Orleans runner service", e);
                }
            }
        }

        /// <summary>
        /// Raised by the resume monitor; a short delay comes before the rebuild.
        /// </summary>
        private void OnHostResumed()
        {
            this.ScheduleClusterReload(ResumeRebuildDelay, "Host resumed from sleep");
        }

        /// <summary>
        /// Schedules at most one rebuild per epoch. Exchange stores the current epoch and returns
        /// the previous value; if it already equals this epoch, a reload is pending. For example, a
        /// primary exit in epoch 5 schedules one, and a resume also in epoch 5 finds 5 and returns.
        /// </summary>
        private void ScheduleClusterReload(TimeSpan delay, string trigger)
        {
            // Captured before the exchange so the pending marker and the scheduled reload refer to
            // the same epoch.
            long epoch = Interlocked.Read(ref this.clusterEpoch);
            if (Interlocked.Exchange(ref this.pendingResumeReloadEpoch, epoch) == epoch)
            {
                // A reload for this epoch is already pending.
                return;
            }

            _ = Task.Run(() => this.RunScheduledClusterReloadAsync(delay, trigger, epoch));
        }

        private async Task RunScheduledClusterReloadAsync(
            TimeSpan delay,
            string trigger,
            long epoch)
        {
            try
            {
                // The delay runs outside any lock, so start, teardown and exit handlers continue
                // meanwhile.
                await Task.Delay(delay).ConfigureAwait(continueOnCapturedContext: false);

                lock (this.syncRoot)
                {
                    // Clears the marker only if it still holds this epoch, so a marker set for a
                    // newer epoch is left alone.
                    Interlocked.CompareExchange(ref this.pendingResumeReloadEpoch, -1L, epoch);

                    // Skips the reload if the service was disposed, the cluster was already
                    // rebuilt, or it is torn down with no config.
                    if (this.Disposed || !this.IsCurrentEpoch(epoch) || this.activeConfig == null)
                    {
                        return;
                    }

                    Logger.Warn($"{trigger}; reloading Orleans runner to reconverge the cluster");
                    // Passes activeConfig while syncRoot is held; Reload re-enters the same lock
                    // and rebuilds with it.
                    this.Reload(this.activeConfig);
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Failed to reload Orleans runner ({trigger})", e);
            }
        }

        /// <summary>
        /// Does nothing on the finalizer path. Otherwise, under syncRoot, it unsubscribes and
        /// disposes the resume monitor and tears down the cluster. stopped then stays true, so all
        /// later callbacks become no-ops.
        /// </summary>
        protected override void PerformDispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            lock (this.syncRoot)
            {
                // Null before the first StartPools and after a previous dispose.
                IResumeMonitor monitor = this.resumeMonitor;
                if (monitor != null)
                {
                    // Unsubscribed before disposal so no resume event can schedule a reload during
                    // teardown.
                    monitor.Resumed -= this.OnHostResumed;
                    try
                    {
                        monitor.Dispose();
                    }
                    catch (Exception e)
                    {
                        Logger.Warn("Error disposing resume monitor", e);
                    }

                    this.resumeMonitor = null;
                }

                // Shared with Reload, which calls this method and then starts again.
                this.TearDownCluster();
            }
        }

        /// <summary>Stops the cluster, if one is running: manifest monitor, pending
        /// requests, client host, silos and shared secret. Callers hold
        /// <c>syncRoot</c>. Leaves construction-time configuration (the supervisor
        /// and resume monitor factories) in place.</summary>
        private void TearDownCluster()
        {
            // Steps in order: drop readiness, bump the epoch, stop the manifest monitor, set
            // stopped, cancel the secret task and requests, stop the client, dispose the
            // supervisor, clear the secret, then reset the process, port and config state.
            this.clusterReady.Reset();

            // Invalidate every outstanding epoch-bound callback.
            Interlocked.Increment(ref this.clusterEpoch);

            // The monitor is waited on for at most 2 seconds; its errors are logged, and its
            // source is disposed in any case.
            try
            {
                // Cancelling ends the await foreach in the monitor task, which catches the
                // resulting OperationCanceledException.
                this.manifestMonitorCancellation?.Cancel();
                this.manifestMonitorTask?.Wait(TimeSpan.FromSeconds(2));
            }
            catch (Exception e)
            {
                Logger.Warn("Error stopping Orleans membership monitor", e);
            }
            this.manifestMonitorCancellation?.Dispose();
            this.manifestMonitorCancellation = null;
            this.manifestMonitorTask = null;

            // Set under the child lock, so a StartChildSilo or exit handler holding that lock
            // either finishes first or sees stopped and returns.
            lock (this.childEpochSyncRoot)
            {
                this.stopped = true;
            }

            // Release anything still waiting on the just-invalidated epoch.
            this.primarySecretReady?.TrySetCanceled();
            this.primarySecretReady = null;

            // Cancelling makes each in-flight RunAsync end through its linked-token catch as a
            // TimeoutException, unless the caller also cancelled.
            foreach (var kvp in this.activeRequests)
            {
                try
                {
                    kvp.Value.Cancel();
                }
                catch (ObjectDisposedException)
                {
                    // already disposed by the finished request - ok
                }
            }
            // Cleared after cancelling; each RunAsync's own TryRemove then finds nothing.
            this.activeRequests.Clear();

            try
            {
                // Stops the client with a 10-second limit; a failure is logged and the host is
                // disposed anyway.
                this.clientHost?
                    .StopAsync(TimeSpan.FromSeconds(10))
                    .GetAwaiter()
                    .GetResult();
            }
            catch (Exception e)
            {
                Logger.Error("Error stopping Orleans client host", e);
            }

            this.clientHost?.Dispose();
            this.clientHost = null;

            this.grainFactory = null;

            // Disposed after the client is stopped and stopped is set, so no new silo can be
            // started through it.
            this.supervisor?.Dispose();
            this.supervisor = null;

            // Zeroes the secret bytes in place before dropping the reference; the next StartPools
            // generates a new secret.
            if (this.sharedSecret != null)
            {
                Array.Clear(this.sharedSecret, 0, this.sharedSecret.Length);
            }
            this.sharedSecret = null;

            lock (this.childEpochSyncRoot)
            {
                // Tells the restart policy whether a primary was still alive at teardown, then
                // forgets every process so their late exit events fail the identity checks.
                this.siloRestarts.ClusterTornDown(this.primarySiloProcess != null);
                this.primarySiloProcess = null;
                this.workerProcessesBySiloInstance.Clear();
            }

            // These maps are cleared without the lock; the next StartChildSilo refills them with
            // new ports.
            this.workerJoinedBySiloInstance.Clear();
            this.workerPortBySiloInstance.Clear();
            this.siloInstanceByPort.Clear();

            // Ports of 0 mean no cluster.
            this.gatewayPort = 0;
            this.primarySiloPort = 0;
            this.activeConfig = null;
            // Clearing the failure lets comparisons after a successful Reload dispatch again; an
            // error from the next start is recorded anew.
            this.startupFailure = null;
        }
    }
}
