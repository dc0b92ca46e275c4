using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.Json;
using Lornetec.Bind.Conversion;
using Lornetec.Bind.Pdf;
using Lornetec.Bind.Pii;
using Lornetec.Bind.Text;
using Lornetec.Bind.Worker.Contracts;
using Hello = Lornetec.Bind.Worker.Contracts.Hello;

namespace Lornetec.Bind.Worker;

/// <summary>
/// Worker side: one task in, one terminal event out.
/// Per-task failures come back as a Failed event, a cancelled task and an
/// out-of-memory one included; exceptions never cross the worker boundary.
/// Errors are keys the caller translates.
/// </summary>
public sealed class TaskExecutor : IDisposable
{
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(TaskExecutor));

    /// <summary>
    /// Used as a concurrent set with ordinal keys; the byte value carries nothing.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> warm = new(StringComparer.Ordinal);
    private readonly PiiSessionPool piiPool = new();

    /// Set when a task hangs; fake.hang simulates exactly that.
    private volatile bool hung;
    /// fake.sleep quiet window: until then the worker reads as hung.
    private long quietUntilTicks;

    /// <summary>
    /// True while a fake.hang is parked, or until the fake.sleep quiet window ends. TickCount64 is
    /// monotonic milliseconds, so a quietMs of 0 is already over.
    /// </summary>
    public bool Hung => hung || Environment.TickCount64 < Interlocked.Read(in quietUntilTicks);

    /// <summary>
    /// A sorted copy, so callers get a stable order and cannot change the set.
    /// </summary>
    public string[] WarmModels =>
        [.. warm.Keys.Order(StringComparer.Ordinal)];

    public static Hello Hello()
    {
        var runtimes = new Dictionary<string, string>
        {
            ["pdfium"] = ProductVersion(Path.Combine("x64", "pdfium.dll")),
            ["onnxruntime"] = PiiSessionPool.RuntimeVersion,
            ["aspose.words"] = ProductVersion("Aspose.Words.dll"),
            ["aspose.cells"] = ProductVersion("Aspose.Cells.dll"),
            ["aspose.slides"] = ProductVersion("Aspose.Slides.dll"),
            ["docx-layout"] = Product("Lornetec.Docx.Layout.dll"),
            ["mimekit"] = Product("MimeKit.dll"),
            ["openmcdf"] = Product("OpenMcdf.dll"),
            ["qpdf"] = QpdfVersion(),
        };
        string[] kinds =
        [
            "render.thumbs", "verify.pages", "redact.rewrite", "assemble.bundle", "assemble.frontMatter",
            "export.write", "convert.office", "convert.text", "convert.pdf", "unlock",
            "text.extract", "text.align", "mark.inventory", "pii.scan", "template.check",
            "fake.sleep", "fake.cpu", "fake.allocate", "fake.crash", "fake.hang",
        ];
        return new Hello(1, WorkerVersion.Of(typeof(TaskExecutor).Assembly),
            Environment.ProcessId, runtimes, kinds);
    }

    /// The runtime's answer (qpdf_get_qpdf_version); "?" where the library
    /// is absent rather than failing the hello.
    private static string QpdfVersion()
    {
        try { return Lornetec.PDF.Qpdf.QPdfDoc.LibraryVersion; }
        catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException or BadImageFormatException)
        { return "?"; }
    }

    private static string Product(string file)
    {
        var path = Path.Combine(AppContext.BaseDirectory, file);
        // A missing file or a null version both read as "?".
        return File.Exists(path) ? FileVersionInfo.GetVersionInfo(path).ProductVersion ?? "?" : "?";
    }

    /// <summary>One DLL's own version (its FileVersion rather than its
    /// ProductVersion).</summary>
    private static string ProductVersion(string file)
    {
        var path = Path.Combine(AppContext.BaseDirectory, file);
        // Same rule, reading FileVersion.
        return File.Exists(path) ? FileVersionInfo.GetVersionInfo(path).FileVersion ?? "?" : "?";
    }

    /// <summary>Priming what a recycle would otherwise cost the first task:
    /// two cold engines (the converters' own, and the fixture's), run while
    /// startup is already spent. warmup.pdf ships beside the worker DLL.</summary>
    public static string DefaultWarmUpFixture => Path.Combine(AppContext.BaseDirectory, "warmup.pdf");

    public static void WarmUp(string fixture)
    {
        ThumbRenderer.WarmUp(fixture);
        // Office -> PDF engine and the text converter's font engine, both cold
        // on first use and wanted by their first tasks: prime them in parallel
        // while the startup is already spent.
        Task.WaitAll(Task.Run(OfficePdf.WarmUp), Task.Run(TextPdf.WarmUp));
    }

    /// <summary>Runs one task. Cancellation ends in a Failed/cancelled event,
    /// never as an exception; out of memory ends in a fatal memoryCap event
    /// that ends the worker. Progress is forwarded by the caller.</summary>
    public async Task<TaskEvent> RunAsync(TaskSpec spec, Action<TaskEvent.Progress> progress,
        CancellationToken ct)
    {
        try
        {
            // Start sits inside the try, so an unknown kind thrown synchronously by its switch
            // still becomes a Failed/unsupported event.
            return await Start(spec, (done, total) =>
                progress(new TaskEvent.Progress(spec.TaskId, done, total)), ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            return new TaskEvent.Failed(spec.TaskId, "cancelled", Retryable: false);
        }
        catch (TaskFailure f)
        {
            // Only internal failures are logged. The other keys are expected outcomes the caller
            // reports.
            if (f.ErrorKey == "internal") Log.Error($"{spec.Kind} {spec.TaskId} failed: internal\n{FailureCause.Of(f)}");
            return new TaskEvent.Failed(spec.TaskId, f.ErrorKey, Retryable: false, Details: f.Message,
                Pages: f.Pages, Refusals: f.Refusals, EntryId: f.EntryId, Step: f.Step);
        }
        catch (OutOfMemoryException)
        {
            // The instruction to recycle: a fatal failure ends the worker.
            return new TaskEvent.Failed(spec.TaskId, "memoryCap", Retryable: true,
                Details: "out of memory in the worker");
        }
        catch (Exception ex)
        {
            // A kind crashed in-process and survived; record the class AND the
            // frame, not just the class.
            Log.Error($"{spec.Kind} {spec.TaskId} failed: internal\n{FailureCause.Of(ex)}");
            // Only the exception type leaves the worker. The frame stays in the log above.
            return new TaskEvent.Failed(spec.TaskId, "internal", Retryable: false, Details: ex.GetType().Name);
        }
    }

    /// <summary>Whether a terminal event means the worker must be recycled.</summary>
    public static bool EndsTheWorker(TaskEvent terminal) =>
        terminal is TaskEvent.Failed { ErrorKey: "memoryCap" };

    /// <summary>
    /// CancellationToken.None on Task.Run means every delegate starts, so each kind observes ct
    /// itself and winds down in its own code. The list of kinds in Hello must match these cases.
    /// </summary>
    private Task<TaskEvent> Start(TaskSpec spec, Action<int, int> progress, CancellationToken ct) =>
        spec.Kind switch
        {
            "render.thumbs" => Lift(ThumbRenderer.RunAsync(spec, progress, ct)),
            "verify.pages" => Lift(VerifyPagesTask.RunAsync(spec, progress, ct)),
            "redact.rewrite" => Task.Run<TaskEvent>(() => RedactRewriteTask.Run(spec, progress, ct), CancellationToken.None),
            "assemble.bundle" => Task.Run<TaskEvent>(() => AssembleBundleTask.Run(spec, progress, ct), CancellationToken.None),
            "assemble.frontMatter" => Task.Run<TaskEvent>(() => AssembleBundleTask.FrontMatter(spec, progress, ct), CancellationToken.None),
            "export.write" => Task.Run<TaskEvent>(() => ExportWriteTask.Run(spec, ct), CancellationToken.None),
            "convert.text" or "convert.office" or "convert.pdf" =>
                Task.Run<TaskEvent>(() => ConvertTask.Run(spec, progress, ct), CancellationToken.None),
            "unlock" => Task.Run<TaskEvent>(() => UnlockTask.Run(spec, ct), CancellationToken.None),
            "text.extract" => Task.Run<TaskEvent>(() => TextExtractTask.Run(spec, progress, ct), CancellationToken.None),
            "text.align" => Task.Run<TaskEvent>(() => TextAlignTask.Run(spec, progress, ct), CancellationToken.None),
            "mark.inventory" => Task.Run<TaskEvent>(() => MarkInventoryTask.Run(spec, progress, ct), CancellationToken.None),
            "pii.scan" => Task.Run<TaskEvent>(() => ScanPii(spec, progress, ct), CancellationToken.None),
            "template.check" => Task.Run<TaskEvent>(() => TemplateCheckTask.Run(spec), CancellationToken.None),
            "fake.sleep" => Fake(spec, progress, ct),
            "fake.cpu" => Task.Run<TaskEvent>(() => FakeCpu(spec, progress, ct), CancellationToken.None),
            "fake.allocate" => Task.Run<TaskEvent>(() => FakeAllocate(spec, progress, ct), CancellationToken.None),
            "fake.crash" => FakeCrash(spec),
            "fake.hang" => FakeHang(spec),
            _ => throw new TaskFailure("unsupported", $"unknown task kind {spec.Kind}"),
        };

    /// <summary>
    /// Task&lt;Completed&gt; does not convert to Task&lt;TaskEvent&gt;, so the await re-types it.
    /// </summary>
    private static async Task<TaskEvent> Lift(Task<TaskEvent.Completed> task) =>
        await task.ConfigureAwait(false);

    private TaskEvent ScanPii(TaskSpec spec, Action<int, int> progress, CancellationToken ct)
    {
        var result = PiiScanTask.Run(spec, piiPool, progress, ct);
        // A model is marked warm only once the scan has returned. A scan that throws leaves the
        // set unchanged.
        warm.TryAdd(PiiScanOptions.WarmModel(spec.Options["modelSha256"]), 0);
        return result;
    }

    /// <summary>Sleeps in slow ticks; options make it silent, deaf to
    /// cancellation, or quiet for a while.</summary>
    private async Task<TaskEvent> Fake(TaskSpec spec, Action<int, int> progress, CancellationToken ct)
    {
        var cancelToken = Lornetec.Bind.Worker.Contracts.FakeOptions.Flag(spec, "ignoreCancel")
            ? CancellationToken.None : ct;
        var silent = Lornetec.Bind.Worker.Contracts.FakeOptions.Flag(spec, "silent");
        // The quiet window is stamped before the first tick, so the worker reads as hung from the
        // start.
        Interlocked.Exchange(ref quietUntilTicks,
            Environment.TickCount64 + Lornetec.Bind.Worker.Contracts.FakeOptions.Number(spec, "quietMs", 0));
        var (ticks, each) = SlowTicks(Lornetec.Bind.Worker.Contracts.FakeOptions.Number(spec, "ms", 1000));
        for (var i = 1; i <= ticks; i++)
        {
            // With ignoreCancel the delay runs to the end, and a cancelled fake.sleep still
            // returns Completed.
            await Task.Delay(each, cancelToken).ConfigureAwait(false);
            if (!silent) progress(i, ticks);
        }
        // A fake.sleep may name a model to report as warm.
        if (spec.Options.TryGetValue("model", out var warmed))
            warm.TryAdd(warmed, 0);
        return Done(spec);
    }

    private static TaskEvent FakeCpu(TaskSpec spec, Action<int, int> progress, CancellationToken ct)
    {
        // Thread time, not wall time: a loaded box must not stretch the work
        // the test asked for, or the soft CPU ceiling never gets earned.
        var (ticks, each) = SlowTicks(Lornetec.Bind.Worker.Contracts.FakeOptions.Number(spec, "ms", 1000));
        for (var i = 1; i <= ticks; i++)
        {
            var until = ThreadCpu.Now() + each;
            while (ThreadCpu.Now() < until) ct.ThrowIfCancellationRequested();
            progress(i, ticks);
        }
        return Done(spec);
    }

    private static TaskEvent FakeAllocate(TaskSpec spec, Action<int, int> progress, CancellationToken ct)
    {
        const int mb = 16;
        // Integer division rounds down, with a floor of one chunk. For example, 64 gives 4 chunks
        // of 16 MiB, while 20 or 0 gives one 16 MiB chunk.
        var chunks = Math.Max(1, Lornetec.Bind.Worker.Contracts.FakeOptions.Number(spec, "mb", 64) / mb);
        var held = new List<byte[]>(chunks);
        for (var i = 1; i <= chunks; i++)
        {
            ct.ThrowIfCancellationRequested();
            // Uninitialized and touched one byte per page so the dying worker's
            // resident set is the declared amount even under a memory limit: a
            // zero-filled chunk stays in the zero page until read, and the
            // acknowledged death (and the test reading its handover) then
            // happens below the cap under a hard limit.
            var chunk = GC.AllocateUninitializedArray<byte>(mb * 1024 * 1024);
            // The 4096 stride touches each 4 KiB page once.
            for (var offset = 0; offset < chunk.Length; offset += 4096) chunk[offset] = 1;
            held.Add(chunk);
            progress(i, chunks);
        }
        // Holds the full allocation for ms. The default here is 0, unlike fake.sleep's 1000.
        Thread.Sleep(Lornetec.Bind.Worker.Contracts.FakeOptions.Number(spec, "ms", 0));
        // Keeps the list reachable through the sleep so the GC cannot reclaim the chunks early.
        GC.KeepAlive(held);
        return Done(spec);
    }

    private static async Task<TaskEvent> FakeCrash(TaskSpec spec)
    {
        await Task.Delay(Lornetec.Bind.Worker.Contracts.FakeOptions.Number(spec, "ms", 0)).ConfigureAwait(false);
        if (spec.Options.TryGetValue("mode", out var mode))
        {
            // Exit code 3 ends the process at once, with no terminal event sent.
            if (mode == "exit") Environment.Exit(3);
            if (mode == "throw")
            {
                // An unhandled exception on a separate thread terminates the process. The infinite
                // delay stops this task from going on to the access violation meanwhile.
                new Thread(() => throw new InvalidOperationException($"fake.crash {spec.TaskId}")).Start();
                await Task.Delay(-1).ConfigureAwait(false);
            }
        }
        // Otherwise an access violation, the crash a native engine would cause.
        unsafe
        {
            *(int*)new nint(0x7FF0_0000_0000L) = 0;
        }
        // Present for the return type only; every mode above ends the process or never resumes.
        return Done(spec);
    }

    private async Task<TaskEvent> FakeHang(TaskSpec spec)
    {
        await Task.Delay(Lornetec.Bind.Worker.Contracts.FakeOptions.Number(spec, "ms", 0)).ConfigureAwait(false);
        // Only ever set to true here, so once a hang starts the worker reports Hung until it is
        // replaced.
        hung = true;
        // Without a token this delay ignores cancellation, so the task never produces a terminal
        // event.
        await Task.Delay(-1).ConfigureAwait(false);
        return Done(spec);
    }

    /// <summary>
    /// Releases the PII sessions pooled across scans.
    /// </summary>
    public void Dispose() => piiPool.Dispose();

    /// <summary>
    /// ms/100 ticks, at least one. For example, 1000 ms gives 10 ticks of 100 ms, 250 ms gives 2
    /// ticks of 125 ms, and 50 or 0 ms gives a single tick of that length.
    /// </summary>
    private static (int Ticks, TimeSpan Each) SlowTicks(int ms)
    {
        var ticks = Math.Max(1, ms / 100);
        return (ticks, TimeSpan.FromMilliseconds((double)ms / ticks));
    }

    /// <summary>
    /// A fake task's completion carries two empty collections.
    /// </summary>
    private static TaskEvent.Completed Done(TaskSpec spec) =>
        new(spec.TaskId, [], []);
}
