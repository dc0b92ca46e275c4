using System.Reflection;
using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Engine.Redaction;
using Lornetec.Bind.Engine.Workers;
using Lornetec.Bind.Text;
using Lornetec.Bind.UI.Shell.Telemetry;
using Lornetec.Bind.Worker.Contracts;
using log4net;

namespace Lornetec.Bind.UI.Shell.Engine;

/// <summary>
/// The shell's worker pool, spawned once at startup: demo preparation, the pii scanner, carry alignment and template checks all run through it.
/// </summary>
public sealed class BindWorkers : IAsyncDisposable
{
    /// <summary>Two workers, fixed.</summary>
    private const int WorkerCount = 2;

    private readonly string _storeRoot;
    private readonly CancellationTokenSource _stop = new();
    private readonly Task<TaskRunner> _started;
    private ShellWorkerPool? _pool;

    /// <summary>The engine-worker path: the worker/ folder next to the shell binary.</summary>
    public static string WorkerPath => Path.Combine(AppContext.BaseDirectory, "worker",
        OperatingSystem.IsWindows() ? "Lornetec.Bind.Worker.exe" : "Lornetec.Bind.Worker");

    /// <summary>The shipped pii model, in the worker folder's models/.</summary>
    public static PiiModel ShippedModel { get; } = new(
        Path.Combine(Path.GetDirectoryName(WorkerPath)!, "models/bert-small-pii"),
        "40E94266F077C088D3DDA3E12FE7BE8FAA1CAE862C3E3FE84B799439C509095A",
        "07ECED375CEC144D27C900241F3E339478DEC958F92FDDBC551F295C992038A3");

    /// <param name="storeRoot">The root of the shell's job store.</param>
    public BindWorkers(string storeRoot, BindDemo demo) : this(storeRoot, demo, null) { }

    internal BindWorkers(string storeRoot, BindDemo demo, Func<Task<TaskRunner>>? start)
    {
        _storeRoot = storeRoot;
        // Must be assigned before Generate below, because PrepareAllAsync reads _started in its
        // first step, before it ever yields.
        _started = Task.Run(start ?? StartAsync);

        // Preparation starts here in the background. Text wraps the same task, so page text waits
        // on the same preparation.
        Generate = PrepareAllAsync(demo);
        Text = new PreparedPageText(Generate);
    }

    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>Report a worker incident to telemetry.</summary>
    internal static void ReportFault(WorkerFault fault) => BindTelemetry.Current?.WorkerError(fault);

    /// <summary>
    /// The demo documents prepared once, up front, each riding the same pool as every other task. A source that fails to prepare is logged and left unprepared.
    /// </summary>
    public Task<GenerateOptions> Generate { get; }

    /// <summary>Page text from the prepared sources.</summary>
    public IPageTextSource Text { get; }

    /// <summary>The redaction scanner over the same pool, with the given model.</summary>
    public IPiiScanner Pii(PiiModel model)
        => new PiiOnWorkers(Generate, model);

    /// <summary>The carry aligner over the same pool, reading the prepared sources once they're ready.</summary>
    public ICarryAligner Aligner()
        => new WorkerCarryAligner(new CarryAlignerOptions(_storeRoot, new TaskRunner(async (request, ct, progress) =>
            await (await _started.ConfigureAwait(false)).Invoke(request, ct, progress).ConfigureAwait(false)))
        {
            // The aligner sees null here when preparation failed. Only cancellation reaches it as
            // an exception.
            Prepared = PreparedAsync
        });

    /// <summary>TemplateChecker over this pool.</summary>
    public TemplateChecker TemplateCheck() => WorkerTemplateChecker.Through(_storeRoot, Run());

    /// <summary>This pool as a TaskRunner, waiting for the pool to start.</summary>
    public TaskRunner Run() => new(async (request, ct, progress) =>
        await (await _started.ConfigureAwait(false)).Invoke(request, ct, progress).ConfigureAwait(false));

    private async Task<SourcePreparation?> PreparedAsync(CancellationToken ct)
    {
        // WaitAsync lets this caller stop waiting without cancelling the shared preparation. Any
        // failure other than cancellation reads as no prepared sources.
        try { return (await Generate.WaitAsync(ct).ConfigureAwait(false)).Preparation; }
        catch (Exception ex) when (ex is not OperationCanceledException) { return null; }
    }

    private async Task<GenerateOptions> PrepareAllAsync(BindDemo demo)
    {
        var run = await _started.ConfigureAwait(false);
        // StartAsync sets _pool before its task completes, so after awaiting _started it is
        // non-null whenever StartAsync was the start function.
        var components = GenerateOptions.ComponentsOf(_pool!.Pool.Hello);
        var sources = new SourcePreparation(_storeRoot, run, components);
        // PrepareAsync logs and swallows every failure except cancellation. One bad source never
        // stops the others, and WhenAll faults only on cancellation.
        await Task.WhenAll(demo.Sources().Select(s => PrepareAsync(sources, s.VersionHash, s.Pdf, s.Pages))).ConfigureAwait(false);
        return new(_storeRoot, sources, run, components) { Preparation = sources };
    }

    private async Task PrepareAsync(SourcePreparation sources, string versionHash, byte[] pdf, int pages)
    {
        try
        {
            // Bound to _stop, so DisposeAsync cancels every preparation still in flight.
            await sources.PrepareAsync(versionHash, Sha256Hex.Of(pdf), pdf, pages, _stop.Token).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log.Warn($"Preparing {versionHash} failed\n" + FailureCause.Of(ex));
        }
    }

    /// <summary>
    /// Start the pool and hand back its run function. A failure is logged, reported and rethrown to each awaiter.
    /// </summary>
    private async Task<TaskRunner> StartAsync()
    {
        try
        {
            // Assigned before returning, so PrepareAllAsync and DisposeAsync can reach the pool
            // once _started completes.
            _pool = await ShellWorkerPool.StartAsync(WorkerPath, _storeRoot, WorkerCount, _stop.Token, ReportFault).ConfigureAwait(false);
            return _pool.Run;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log.Error("Bind workers failed to start: generate is unavailable and carried marks need placement\n" + FailureCause.Of(ex));
            BindTelemetry.Current?.Error(ex, "worker", "start", true);
            // Rethrown so _started faults, and every Run(), Aligner and Generate awaiter gets this
            // same exception. Cancellation skips both the log and the report.
            throw;
        }
    }

    /// <summary>Cancel outstanding work, wait for preparation to end, and tear down the pool.</summary>
    public async ValueTask DisposeAsync()
    {
        // Cancel first so startup and preparation wind down. Awaiting Generate then also covers
        // _started, since PrepareAllAsync awaits it.
        _stop.Cancel();
        try { await Generate.ConfigureAwait(false); }
        catch (Exception) { /* a failed prepare doesn't block teardown */ }
        // Null when startup failed or was cancelled, or when an injected start function was used.
        if (_pool is not null) await _pool.DisposeAsync().ConfigureAwait(false);
        // Disposed last, once nothing that reads its token is still running.
        _stop.Dispose();
    }

    /// <summary>A pii scanner that waits for the pool to be ready before scanning on it.</summary>
    private sealed class PiiOnWorkers : IPiiScanner
    {
        private readonly Task<GenerateOptions> _generate;
        private readonly PiiModel _model;

        public PiiOnWorkers(Task<GenerateOptions> generate, PiiModel model) { _generate = generate; _model = model; }

        public async Task<IReadOnlyList<PiiSpan>> ScanAsync(
            DocumentVersionRef version, IReadOnlyList<PageText> pages,
            CancellationToken ct, PriorityClass priority = PriorityClass.ResultWork)
        {
            GenerateOptions gen;
            // Only the caller's own cancellation passes through. Any other failure, including a
            // startup cancelled by disposal, becomes workerUnavailable.
            try { gen = await _generate.WaitAsync(ct).ConfigureAwait(false); }
            catch (Exception ex) when (ex is not OperationCanceledException || !ct.IsCancellationRequested)
            { throw new PiiScanException("workerUnavailable", $"pii.scan on {version}: the workers didn't start", ex); }
            return await new WorkerPiiScanner(gen.Root, gen.Run, _model, gen.Components)
                .ScanAsync(version, pages, ct, priority).ConfigureAwait(false);
        }
    }
}
