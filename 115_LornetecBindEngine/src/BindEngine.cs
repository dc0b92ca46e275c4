/*
 * Builds and wires together an engine that loads matter, routes bridge calls, runs background jobs
 * and reports when outstanding work has settled. The private constructor creates the store,
 * open-matter sessions, router, scheduler, event coalescer, job tracking and settings. It then
 * subscribes them to session open, closing and closed events and to in-flight changes, so closing
 * a session cancels running jobs and clears per-session state. Create is the only public way in,
 * and it registers bridge handlers on the finished engine. When options supply a generator, its
 * template lookup falls back to the firm library and then to cover files.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Bind.Engine.Bridge;
using Lornetec.Bind.Engine.Diagnostics;
using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Engine.Redaction;
using Lornetec.Bind.Engine.Settings;
using Lornetec.Bind.Engine.Time;

namespace Lornetec.Bind.Engine;

public sealed class BindEngine : IAsyncDisposable
{
    /// <summary>
    /// Only NextJobId advances this counter, so the first id handed out is job-1.
    /// </summary>
    private long jobCounter;
    internal EngineWork Work { get; } = new();
    internal PreparationStates Prepared { get; }
    internal PeopleIndex People { get; }
    internal JobRetries Retries { get; } = new();
    public EngineSettledSignal Settled { get; }
    private BindEngine(BindEngineOptions options)
    {
        // The argument is 64 MiB written out in bytes (67,108,864).
        ViewUrls = new ViewUrlStore(64L * 1024 * 1024);
        // Cover files live under StoreRoot/Covers, and the template checker is resolved lazily
        // through ResolveTemplateCheckerAsync each time the callback runs.
        var covers = new CoverFiles(Path.Combine(options.StoreRoot, "Covers"),
            ct => ResolveTemplateCheckerAsync(options, ct));
        var scoped = options.Generate;
        var effective = options;
        if (scoped != null)
        {
            // Options keeps a copy whose Generate task is wrapped, while the constructor below
            // still reads the other fields from the unwrapped options, which are identical.
            effective = options with { Generate = WrapGenerateAsync(scoped, options.Library, covers) };
        }
        Options = effective;
        Store = new MatterStore(options.StoreRoot, options.Clock, options.MatterRoots,
            options.TransientRoots, options.AppVersion);
        Sessions = new OpenMatter(Store, ViewUrls);
        Router = new BindBridgeRouter(Sessions, new PayloadGuard(ViewUrls, options.ViewUrls));
        // Settled must exist before the scheduler, because the scheduler is handed Settled.Check
        // as its callback.
        Settled = new EngineSettledSignal(this);
        Scheduler = new ObservedScheduler(options.Scheduler, Settled.Check);
        Changes = new EventCoalescer(Router, Sessions, Scheduler);
        Prepared = new PreparationStates(Sessions);
        Active = new ActiveJobs(Router, Sessions, Prepared, Retries, Scheduler);
        // Assigned after construction because Changes is built before Active.
        Changes.Jobs = Active;
        RunningJobs = new BackgroundJobs(Active, Changes);
        Settings = new BindSettingsStore(options.Settings, options.Library,
            options.Region, covers);
        People = new PeopleIndex(this);
        RunningJobs.InFlightChanged += Settled.Check;
        RunningJobs.Listing = Settled.Atomically;
        Prepared.InFlightChanged += Settled.Check;
        Sessions.Opened += Active.Opened;
        Sessions.Closed += Active.Clear;
        Sessions.Closed += Changes.Clear;
        Sessions.Closed += Prepared.Clear;
        Sessions.Closed += Retries.Clear;
        Sessions.Closed += Settled.Check;
        // Closing cancels every running job and returns the idle task, so a close can wait until
        // background work has drained.
        Sessions.Closing += () =>
        {
            RunningJobs.CancelAll();
            return RunningJobs.IdleAsync();
        };
    }
    public BackgroundJobs RunningJobs { get; }
    internal ActiveJobs Active { get; }
    public BindEngineOptions Options { get; }
    /// <summary>
    /// This is true only when the generate task has already completed successfully with Verify set.
    /// A null, pending or faulted task yields false.
    /// </summary>
    internal bool VerifiesOutput
        => Options.Generate is { IsCompletedSuccessfully: true, Result: { Verify: true } };
    public BindSettingsStore Settings { get; }
    public BindBridgeRouter Router { get; }
    public MatterStore Store { get; }
    public OpenMatter Sessions { get; }
    public ViewUrlStore ViewUrls { get; }
    public EventCoalescer Changes { get; }
    public IClock Clock => Options.Clock;
    public IScheduler Scheduler { get; }
    public string NextJobId()
    {
        // Interlocked keeps ids unique when jobs are queued from several threads at once.
        var id = $"job-{Interlocked.Increment(ref jobCounter)}";
        EngineDiagnostics.Observer?.JobQueued(id);
        return id;
    }

    private static async Task<GenerateOptions> WrapGenerateAsync(Task<GenerateOptions> generate, FirmLibrary library, CoverFiles covers)
    {
        var generated = await generate.ConfigureAwait(false);
        var generatorTemplates = generated.Templates;
        return generated with
        {
            Templates = async (sha, paper, ct) =>
            {
                // The generator's own template wins whenever it returns one.
                var fromGenerator = generatorTemplates == null
                    ? null
                    : await generatorTemplates(sha, paper, ct).ConfigureAwait(false);
                if (fromGenerator != null)
                {
                    return fromGenerator;
                }
                byte[] accepted = null;
                if (library != null)
                {
                    // Letter paper maps to the Letter policy, and every other size is treated as
                    // A4.
                    var template = await library.TemplateAsync(sha,
                        paper == Lornetec.Bind.Pdf.Assemble.PaperSize.Letter
                            ? Lornetec.Bind.Types.PaperPolicySize.Letter
                            : Lornetec.Bind.Types.PaperPolicySize.A4,
                        ct).ConfigureAwait(false);
                    // A library template counts only if its check was accepted and stored bytes
                    // exist.
                    if (template?.Check is { Accepted: true } && template.Stored != null)
                    {
                        accepted = template.Stored;
                    }
                }
                // Cover files are the last fallback when neither the generator nor the library
                // supplied bytes.
                return accepted ?? await covers.TemplateAsync(sha, paper, ct).ConfigureAwait(false);
            },
        };
    }

    private static async Task<TemplateChecker> ResolveTemplateCheckerAsync(BindEngineOptions options, CancellationToken ct)
    {
        // An explicit checker takes precedence. Otherwise one is built from the started generator,
        // and the result is null when neither is configured.
        var check = options.TemplateCheck;
        if (check != null)
        {
            return check;
        }
        var pending = options.Generate;
        if (pending == null)
        {
            return null;
        }
        var generate = await GenerateHandlers.Started(pending, ct).ConfigureAwait(false);
        return WorkerTemplateChecker.Through(generate.Root, generate.Run);
    }
    public static BindEngine Create(BindEngineOptions options)
    {
        BindEngine bindEngine = new(options);
        BindBridgeHandlers.Register(bindEngine);
        return bindEngine;
    }
    /// <summary>
    /// Loads are serialized and run as a session switch, so only one load proceeds at a time. When
    /// a location is given, the booted session is stood for that location before it is returned.
    /// </summary>
    public Task<MatterSession> LoadAsync(string json, string location = null)
        => Sessions.SerialAsync<MatterSession>(() => Sessions.SwitchToAsync(async () =>
        {
            var session = await FakeJsonImporter.BootAsync(Store, json).ConfigureAwait(false);
            if (location != null)
            {
                await Store.StandForAsync(session, location).ConfigureAwait(false);
            }
            return session;
        }));
    internal MatterHandlers Matters { get; set; }
    internal Func<IMatterSession, OperationEngine> Operations { get; set; }
    public Task PublishSessionAsync() => Matters.PublishOpenAsync();
    /// <summary>
    /// Sessions close first, which triggers the job cancellation above. Work and the people index
    /// are stopped and idled next, and the store is disposed last.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await Sessions.DisposeAsync().ConfigureAwait(false);
        await Work.StopAsync().ConfigureAwait(false);
        await People.IdleAsync().ConfigureAwait(false);
        People.Dispose();
        Work.Dispose();
        Store.Dispose();
    }
}
