/*
 * Renders a throwaway PDF of a bundle's or a rule pack's front matter through the generate workers
 * and returns its page counts and a hash. BundleAsync reads the open matter's view inside a
 * session run to build the assembly request. It then passes the request to the shared Draw, which
 * supersedes any earlier ask, lays placeholders over the request, resolves its template and calls
 * RenderAsync. RenderAsync returns a cached count when the request hash, layout version and
 * components match an earlier render. Otherwise it dispatches a worker task in a scratch directory
 * that is always removed afterwards.
 */
using System.Text.Json;
using Lornetec.Bind.Engine.Bridge;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Engine.Views.Numbering;
using Lornetec.Bind.Engine.Workers;
using Lornetec.Bind.Pdf.Assemble;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;
using Task = System.Threading.Tasks.Task;

namespace Lornetec.Bind.Engine.Jobs;

/// Assembles a bundle's unconfirmed cover page or INDEX sheet, or a rule pack's front matter, into a
/// throwaway PDF and counts it: the pages the preview counts in before the real PDF exists.
///
/// When a bundle's preview carries no unconfirmed case, details or templates, the measured cover
/// pages are kept in the view state's preview covers under the bundle's cover key.
///
/// Supersession: a newer ask cancels the one before it.
internal sealed class FrontMatterPreview(BindEngine engine)
{
    /// <summary>
    /// One Draw serves every bundle ask on this module, so a new bundle preview cancels the
    /// previous one even when the two are for different bundles.
    /// </summary>
    private readonly Draw draw = new();

    private BindEngine engine = engine;

    /// <summary>
    /// Part of the render cache key, so changing it makes every earlier cached count miss.
    /// </summary>
    public const string LayoutVersion = "bx1352/1";

    private static readonly log4net.ILog log =
        log4net.LogManager.GetLogger(typeof(FrontMatterPreview));

    public static void Register(BindEngine engine)
    {
        var module = new FrontMatterPreview(engine);
        // A bundle's cover page or INDEX sheet, and a rule pack's front matter, rendered throwaway.
        engine.Router.Handle<BundleFrontMatterPreviewRequest, FrontMatterPreviewDto>(
            "bundle.frontMatterPreview", module.BundleAsync);
        // Rule-pack asks get the started workers' options only when asked; the options are null
        // when generation isn't configured.
        var source = new PackFrontMatterPreview(async ct =>
        {
            var c2 = engine.Options.Generate;
            return (c2 == null) ? null : await GenerateHandlers.Started(c2, ct).ConfigureAwait(continueOnCapturedContext: false);
        });
        // The query context is ignored for rule-pack previews.
        engine.Router.Handle<RulePacksFrontMatterPreviewRequest, FrontMatterPreviewDto>("rulePacks.frontMatterPreview", (r, _, ct) => source.AskAsync(r, ct));
    }

    private async Task<FrontMatterPreviewDto> BundleAsync(
        BundleFrontMatterPreviewRequest given, BindQueryContext context, CancellationToken ct)
    {
        // Fails with "matterNotOpen" before anything is built or dispatched.
        var matter = engine.Sessions.Current ?? throw new BindQueryException("matterNotOpen");
        (ViewHandlers.ViewState View, string CoverKey)? preview = null;

        // Handed to Draw as its build step; the superseded token reaches matter.RunAsync, so a
        // newer ask can cancel the view read.
        async Task<AssemblyRequest> request(CancellationToken superseded)
        {
            var assessed = matter.RunAsync(
                _ =>
                {
                    var view = ViewHandlers.Read(matter, NoUndo.For, out var state);
                    // Only a preview with no unconfirmed case, details or templates is recorded,
                    // so the stored count reflects the confirmed bundle.
                    if (given.Case == null && given.Details == null && given.Templates == null)
                    {
                        // Assigned inside the session lambda and read only after Draw returns.
                        preview = (state, view.CoverKey(view.Bundle(given.BundleId)));
                    }
                    return AssemblyRequests.FrontMatter(
                        view, Typed(view.Bundle(given.BundleId), given.Case), given.Details, given.Templates);
                },
                superseded);
            // Item1 of RunAsync's result is the assembly request; the rest is discarded.
            return (await assessed.ConfigureAwait(continueOnCapturedContext: false)).Item1;
        }
        async Task<GenerateOptions?> options(CancellationToken _)
        {
            // The token is ignored and the workers start with CancellationToken.None, so a
            // superseding ask does not cancel the start itself.
            var c2 = engine.Options.Generate;
            return (c2 == null) ? null : await GenerateHandlers.Started(c2, CancellationToken.None).ConfigureAwait(continueOnCapturedContext: false);
        }

        var result = await draw.AskAsync(
            $"front matter of {given.BundleId}", request, options, given.Placeholders, ct).ConfigureAwait(false);
        // Cover is true only when the request had a cover, so a bundle without one records
        // nothing.
        if (preview is { } measured && result.Cover)
        {
            var (view, coverKey) = measured;
            // Keyed by bundle id, so this overwrites any earlier preview count for the same
            // bundle.
            view.PreviewCovers[given.BundleId] = new MeasuredFrontMatter(coverKey + "/preview", result.CoverPages, 0);
        }

        return result;
    }

    /// Draws the front matter and counts it, once; a newer ask cancels the one before it.
    internal sealed class Draw
    {
        /// <summary>
        /// The token source of the latest ask in flight, or null when none is running.
        /// </summary>
        private CancellationTokenSource? current;

        /// Builds the request, lays the form's placeholders over it, resolves its template and renders
        /// it; a request without front matter counts no pages.
        public async Task<FrontMatterPreviewDto> AskAsync(
            string what, Func<CancellationToken, Task<AssemblyRequest>> build,
            Func<CancellationToken, Task<GenerateOptions?>> options, CoverPlaceholders? placeholders, CancellationToken ct)
        {
            // Linked to the caller's token, so either the caller or a newer ask can cancel this
            // attempt.
            using var attempt = CancellationTokenSource.CreateLinkedTokenSource(ct);
            var superseded = attempt.Token;
            try
            {
                // Installs this attempt as current and cancels the one it replaced, if any.
                Interlocked.Exchange(ref current, attempt)?.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // The previous ask finished and disposed its own token source in between.
            }

            try
            {
                var request = await build(superseded).ConfigureAwait(continueOnCapturedContext: false);
                // With no front matter the workers are never started; the result has zero pages
                // and the hash of the bare request.
                if (request.FrontMatter == null)
                {
                    return new FrontMatterPreviewDto
                    {
                        Pages = 0,
                        CoverPages = 0,
                        Cover = false,
                        Sha256 = Sha256Hex.Of(VerifyJson.Bytes(request)),
                    };
                }

                // Workers are started only when there is front matter to render.
                var options2 = await StartedAsync(what, options, superseded).ConfigureAwait(continueOnCapturedContext: false);
                if (placeholders != null)
                {
                    // The form's placeholders replace any placeholders the front matter already
                    // carried rather than merging with them.
                    request = request with
                    {
                        FrontMatter = request.FrontMatter with
                        {
                            Placeholders = PlaceholdersOf(placeholders),
                        },
                    };
                }

                var (request2, template) =
                    await TemplateCopies.ResolveAsync(request, options2, superseded)
                        .ConfigureAwait(continueOnCapturedContext: false);
                var request3 = request2;
                // Hashed after placeholders and template are applied, so different placeholder
                // values give different cache keys.
                var input = VerifyJson.Bytes(request3);
                var key = Sha256Hex.Of(input);
                var rendered = await RenderAsync(options2, input, key, template, superseded)
                    .ConfigureAwait(continueOnCapturedContext: false);

                return new FrontMatterPreviewDto
                {
                    Pages = rendered.Pages,
                    CoverPages = rendered.CoverPages,
                    Cover = request.FrontMatter.Cover != null,
                    Sha256 = rendered.Sha256,
                };
            }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested)
            {
                // Superseded by a newer ask or ended by the worker, not cancelled by the caller.
                throw new BindQueryException("cancelled");
            }
            catch (GenerateException e)
            {
                // The failure is logged with its cause and reported to the caller only as
                // "internalError".
                log.Warn($"{what} not rendered: {e.ErrorKey}\n{FailureCause.Of(e)}");
                throw new BindQueryException("internalError");
            }
            finally
            {
                // Clears current only if it still holds this attempt, so a newer ask's source is
                // not dropped; disposal by using happens after this.
                Interlocked.CompareExchange(ref current, null, attempt);
            }
        }

        /// The started workers' options; a failure to start them reads as "workerUnavailable".
        private static async Task<GenerateOptions> StartedAsync(
            string what, Func<CancellationToken, Task<GenerateOptions?>> options, CancellationToken ct)
        {
            try
            {
                // A null options result becomes "workerUnavailable" rather than a null-reference
                // failure.
                return await options(ct).ConfigureAwait(continueOnCapturedContext: false)
                       ?? throw new BindQueryException("workerUnavailable");
            }
            catch (Exception x) when (x is not (BindQueryException or OperationCanceledException))
            {
                // BindQueryException and cancellation pass through; any other start failure is
                // logged and mapped to "workerUnavailable".
                log.Warn($"{what} not rendered: the workers didn't start\n{FailureCause.Of(x)}");
                throw new BindQueryException("workerUnavailable");
            }
        }
    }

    /// The placeholders as the renderers key them, dropping any the form left blank.
    internal static Dictionary<string, string> PlaceholdersOf(CoverPlaceholders given) =>
        new Dictionary<string, string>
            {
                ["court"] = given.Court,
                ["caseNumber"] = given.CaseNumber,
                ["caseTitle"] = given.CaseTitle,
                ["parties"] = given.Parties,
                ["hearing"] = given.Hearing,
                ["bundleTitle"] = given.BundleTitle,
                ["preparedBy"] = given.PreparedBy,
            }
            .Where(p =>
                !string.IsNullOrWhiteSpace(p.Value))
            .ToDictionary(p => p.Key, p=>p.Value, StringComparer.Ordinal);

    /// The case form's unconfirmed values over the row's own overrides: a field the form leaves unset
    /// keeps the row's value.
    internal static ViewBundle Typed(ViewBundle bundle, BundleOverrides? typed)
    {
        // With no form values the bundle is returned untouched.
        if (typed == null) return bundle;
        // The row may have no overrides; then only the form's values are used.
        var row = bundle.Row.Overrides;
        // Example: the form sets Court to null and the row has Court "X", so the result keeps "X";
        // a form CaseTitle of "Y" wins over the row's.
        return bundle with
        {
            Row = bundle.Row with
            {
                Overrides =
                    new BundleOverrides
                    {
                        CaseTitle = typed.CaseTitle ?? row?.CaseTitle,
                        ClaimNumber = typed.ClaimNumber ?? row?.ClaimNumber,
                        Court = typed.Court ?? row?.Court,
                        Parties = typed.Parties ?? row?.Parties,
                    },
            },
        };
    }

    /// Renders the front matter through the workers, or returns the cached count for the same request,
    /// layout and components.
    internal static async Task<Rendered> RenderAsync(
        GenerateOptions options, byte[] request, string requestHash, TaskInput? template, CancellationToken ct)
    {
        var store = new ArtefactStore(options.Root);
        // Any change to the request hash, LayoutVersion or options.Components misses the cache.
        var cacheKey = ArtefactStore.Key(["frontMatter", requestHash, LayoutVersion, options.Components]);
        var cached = store.Find(cacheKey);
        if (cached != null)
        {
            // A hit reads the stored Rendered JSON and returns without dispatching a worker.
            var bytes = await File.ReadAllBytesAsync(store.PathOf(cached), ct).ConfigureAwait(continueOnCapturedContext: false);
            return JsonSerializer.Deserialize<Rendered>(bytes, BindJson.Options)!;
        }

        // The first 12 hash characters plus a fresh GUID keep concurrent renders of the same
        // request in separate directories.
        var id = $"frontmatter-{requestHash.Substring(0, 12)}-{Guid.NewGuid():N}";
        var dir = Path.Combine(options.Root, "tmp", id);
        try
        {
            Directory.CreateDirectory(dir);
            var requestPath = Path.Combine(dir, "request.json");
            await File.WriteAllBytesAsync(requestPath, request, ct).ConfigureAwait(continueOnCapturedContext: false);
            // A 30-second timeout, output to the scratch directory, and the request as first
            // input, followed by the template when there is one.
            var spec = TaskSpec.Of(
                id,
                "assemble.frontMatter",
                TimeSpan.FromSeconds(30),
                new Dictionary<string, string> { ["outDir"] = dir },
                [new TaskInput(requestHash, requestPath), .. template == null ? Array.Empty<TaskInput>() : new[] { template }]);
            // Dispatched at P0 priority and awaited until the task ends.
            var ended = await options.Run(new DispatchRequest(spec, PriorityClass.P0), ct, null)
                .ConfigureAwait(continueOnCapturedContext: false);

            TaskOutput pdf, counts;
            switch (ended)
            {
                // A completed task must report exactly two outputs, the PDF then the counts; any
                // other shape falls to the default case.
                case TaskEvent.Completed { Outputs: [var first, var second] }:
                    pdf = first;
                    counts = second;
                    break;
                // A worker-side cancellation becomes OperationCanceledException, which Draw
                // reports as "cancelled" unless the caller cancelled.
                case TaskEvent.Failed { ErrorKey: "cancelled" }:
                    throw new OperationCanceledException();
                default:
                    // Any other ending becomes a WorkerFailed GenerateException, which Draw logs
                    // and maps to "internalError".
                    throw new GenerateException(JobErrorKey.WorkerFailed, $"assemble.frontMatter ended {ended}");
            }

            JsonElement measured;
            // The counts output is adopted into the store before it is read.
            await using (var stream = store.OpenRead(store.Adopt(counts)))
            {
                var document = await JsonDocument.ParseAsync(stream, default, ct).ConfigureAwait(continueOnCapturedContext: false);
                // Clone gives an element that no longer depends on the parsed document.
                measured = document.RootElement.Clone();
            }

            // Sha256 holds the value store.Adopt returned for the PDF; the page counts come from
            // the counts JSON.
            var rendered = new Rendered(
                store.Adopt(pdf),
                measured.GetProperty("pages").GetInt32(),
                measured.GetProperty("coverPages").GetInt32());
            // Stored and remembered under the cache key, so the next identical ask returns without
            // a worker.
            store.Remember(cacheKey, store.Put(JsonSerializer.SerializeToUtf8Bytes(rendered, BindJson.Options)));
            return rendered;
        }
        finally
        {
            // Runs on success, failure and cancellation alike, so the scratch directory never
            // outlives the call.
            EngineScratch.Remove(dir);
        }
    }

    /// <summary>
    /// The cached and returned render result; Sha256 is what the store gave back for the adopted
    /// PDF.
    /// </summary>
    internal sealed record Rendered(string Sha256, int Pages, int CoverPages);
}
