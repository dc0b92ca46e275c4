/*
 * Turns a bundle's present entries into one assembled PDF and a result record. Prepare runs with
 * no worker involved: it checks each entry's prepared source against the view's version and page
 * count, plans that entry's redactions, and gathers terms, the assembly request, the manifest and
 * the validation into GenerateInputs. RunAsync then sends a rewrite task and chunked verify tasks
 * per entry through options.Run, all concurrently, and caches their artefacts in an ArtefactStore
 * under content-derived keys. It then posts one assemble task and merges the per-entry
 * verifications with the assembly's findings into a verdict. When the assembled front matter's
 * page count differs from the one the numbering assumed, RunAsync may ask a renumber callback for
 * new inputs and run one more time. Each run deletes its job's scratch directory under the root's
 * tmp folder, whether it succeeds or throws.
 */
using System.Globalization;
using System.Text;
using Lornetec.Bind.Engine.Operations.Kinds;
using Lornetec.Bind.Engine.Redaction;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Engine.Views.Numbering;
using Lornetec.Bind.Engine.Workers;
using Lornetec.Bind.Pdf.Assemble;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;
namespace Lornetec.Bind.Engine.Jobs;

/// <summary>
/// Several entries written into one PDF: prepare each, rewrite each, verify each,
/// assemble the rewritten ones.
/// </summary>
/// <remarks>
/// Each S3 is verified against the plan that wrote it, and each entry's findings are tagged with the entry
/// and its title before they merge into one list.
/// </remarks>
internal static partial class GenerateJob
{
    /// <summary>Identifies the rewriter and verifier inside their cache keys. Rename on any observable
    /// behaviour change.</summary>
    public const string RewriteVersion = "bx515/1";
    /// <summary>
    /// Components lists this value and RewriteVersion next to each other, so the manifest records
    /// the same values the cache keys were built from.
    /// </summary>
    public const string VerifyVersion = "bx471/2";

    /// <summary>
    /// Every entry's RedactionPlanner.Plan call in Prepare gets this one plan, with all six
    /// cleaning switches on, so every entry is cleaned the same way.
    /// </summary>
    private static readonly CleaningPlan transcriptPlan =
        new(removeControl: true, blockTerms: true, removeHeadersFooters: true,
            removeRuns: true, removeMetadata: true, removeHiddenLayers: true);

    /// <summary>
    /// Validates the markings a generate runs from and plans each entry's redactions — <b>before</b> a
    /// worker is spun up.
    /// </summary>
    public static GenerateInputs Prepare(ViewMatter view, GenerateOptions options, string bundleId,
        string audienceId, ValidationInputs? validation = null)
    {
        var bundle = view.Bundle(bundleId);
        // Runs are stored through the indexer, so a second entry with the same id replaces the
        // first one instead of throwing.
        var runs = new Dictionary<string, EntryRun>(StringComparer.Ordinal);

        // Only present entries that have a document get a run; any other entry gets no rewrite and
        // no verification, and CheckAreas does not look for it.
        foreach (Entry entry in bundle.Entries.Where(e => e.State == EntryState.Present && e.DocumentId is not null))
        {
            string documentId = entry.DocumentId!;
            // The pattern also matches a null version, so an entry whose version can't be resolved
            // fails here with SchemaMismatch.
            if (view.VersionOf(entry) is not int version)
                throw new GenerateException(JobErrorKey.SchemaMismatch, $"entry {entry.Id} has no version")
                {
                    DocumentId = documentId,
                };

            // Exactly what the preparation wrote, not whatever is newest.
            PreparedSource? source = options.Find(view, documentId, version);
            // Find is given the exact version, so an entry whose version was never prepared fails
            // here even when another version of the same document was.
            if (source is null)
                throw new GenerateException(JobErrorKey.DocumentNotPrepared, $"{documentId} v{version} isn't prepared")
                {
                    DocumentId = documentId,
                };

            // The library's page count must match the prepared artefact's.
            if (view.Doc(documentId) is { } document)
            {
                // This check runs only when the view knows the document. For example, an S2 of 12
                // pages against a library count of 13 throws DocumentNotPrepared.
                int library = ViewMatter.VersionPages(document, version);
                if (library != source.PageCount)
                    throw new GenerateException(JobErrorKey.DocumentNotPrepared,
                        $"{documentId} v{version}: the S2 has {source.PageCount} pages, the library {library}")
                    {
                        DocumentId = documentId,
                    };
            }

            // A caller-supplied Targets function takes priority. If that function is absent, or if
            // it returns null, the targets come from the prepared source.
            IMarkTargets findable = options.Targets?.Invoke(view, documentId, version)
                ?? GenerateOptions.TargetsOf(source);

            // Planned per entry, not per bundle: an applied mark reads its own document's text layer.
            try
            {
                // The same findable targets feed Applied here and Exempt below, so the marks and
                // the exemptions are worked out against one set.
                IReadOnlyList<PlanMark> applied = BundleMarks.Applied(view, audienceId, documentId, version, findable);
                // The plan hash computed from this plan, together with the source hash, later
                // forms the rewrite's cache key, so any change in marks, text or page ops leads to
                // a new S3.
                RedactionPlan plan = RedactionPlanner.Plan(source.Hash, applied,
                    BundleMarks.Expected(view, audienceId, documentId, version),
                    source.Text, BundleMarks.PageOps(view, documentId, version), transcriptPlan);

                // Version is set here so it reaches the entry's DocumentVerification later on.
                runs[entry.Id] = new EntryRun(entry.Id, view.EntryTitle(entry), documentId, source,
                    applied, plan, VerifyJson.Hash(plan),
                    BundleMarks.Exempt(view, audienceId, documentId, version, findable),
                    CheckByEye(view, applied, source.Text))
                {
                    Version = version,
                };
            }
            catch (RedactionPlanException ex)
            {
                // Only planner failures are translated into RedactionFailed with the document and
                // the Redact step; any other exception passes through unchanged.
                throw new GenerateException(JobErrorKey.RedactionFailed, ex.Message)
                {
                    DocumentId = documentId,
                    Step = PreparationStep.Redact,
                };
            }
        }

        AppliedQueries terms;
        try
        {
            // Terms are worked out once for the whole bundle, after the loop, and limited to the
            // documents that got a run. The default HitText reads the text of the mark's own
            // source version, or passes null when that version isn't prepared.
            terms = VerificationPlanner.AppliedTerms(view, audienceId, (validation ?? new()).Patterns,
                options.HitText ?? ((mark, op) => BundleMarks.HitText(view, mark, op, options.Find(view, mark.DocumentId, mark.SourceVersion)?.Text)),
                runs.Values.Select(r => r.DocumentId).ToHashSet(StringComparer.Ordinal));
        }
        catch (RedactionPlanException ex)
        {
            // There is no DocumentId here because this failure belongs to the bundle as a whole,
            // not to one entry.
            throw new GenerateException(JobErrorKey.RedactionFailed, ex.Message) { Step = PreparationStep.Redact };
        }

        // The numbering's cover pages plus index pages become FrontMatterPages, which RunOnceAsync
        // compares with what the assembly measured.
        NumberingDto numbering = view.NumberingOf(bundle);
        AssemblyRequest request = AssemblyRequests.Build(view, bundle, runs);
        // The Warnings of these field terms feed validation below, and the whole object is kept as
        // Fields so RunOnceAsync can check outputs for unheld terms.
        FieldTerms fields = FieldTerms.Of(view, bundle, terms.Written, view.AudienceName(audienceId));

        // A null or empty bundle title falls back to the bundle's name.
        string bundleTitle = bundle.Row.Details?.BundleTitle is { Length: > 0 } t ? t : bundle.Name;
        ManifestDto manifest = Manifest(view, bundle, audienceId);
        // The with expression keeps the caller's validation settings and replaces TextOf and
        // FieldTerms; TextOf looks up prepared text on demand, one document version at a time.
        ValidationInputs checks = (validation ?? new ValidationInputs()) with
        {
            TextOf = (id, v) => options.Find(view, id, v)?.Text,
            FieldTerms = fields.Warnings,
        };

        // EntryDocuments maps every entry that has a document, whatever its state. It is used to
        // tie worker failures and link warnings back to a document.
        return new GenerateInputs(bundleTitle, [.. runs.Values], terms, request, manifest,
            numbering.CoverPages + numbering.IndexPages, BundleValidation.Of(view, bundle, checks),
            AppliedSet(view), PolicyOutputs.Of(view, bundle, terms.Written))
        {
            EntryDocuments = bundle.Entries
                .Where(e => e.DocumentId is not null)
                .ToDictionary(e => e.Id, e => e.DocumentId!, StringComparer.Ordinal),
            FrontMatterKey = view.FrontMatterKey(bundle),
            UnsafePages = PolicyOutputs.UnsafePages(view, bundle, terms.Written),
            Fields = fields,
        };
    }

    /// <summary>
    /// The manager's preparing phase: which entries still lack current preparation, measured
    /// before any worker is spun up.
    /// </summary>
    /// <returns>How many distinct document versions were asked about, and how many of those have a
    /// settled state.</returns>
    /// <exception cref="GenerateException">An entry's preparation ended without producing an S2.</exception>
    internal static (int Satisfied, int Total) Preparing(ViewMatter view, string bundleId,
        Func<string, int, PrepareChangedEvent?> stateOf)
    {
        // Several attachments of one document need its version prepared once.
        var total = view.Bundle(bundleId).Entries
            .Where(e => e.DocumentId is not null)
            .Select(e => (e.DocumentId!, view.VersionOf(e)!.Value))
            .Distinct()
            .Select(v => (Document: v.Item1, Event: stateOf(v.Item1, v.Item2)))
            .ToList();

        // FirstOrDefault on the tuple list gives (null, null) when nothing matches. Only the first
        // Failed or Unsupported version raises; later ones are not reported.
        var (document, ended) = total.FirstOrDefault(
            v => v.Event?.State is PreparationState.Failed or PreparationState.Unsupported);
        if (ended is not null)
            throw Ended(document, ended);

        // Unknown and in-progress preparations both still count as running.
        int satisfied = total.Count(v => v.Event?.State is not null and not PreparationState.InProgress);
        // The count is over distinct (document, version) pairs. For example, one settled, one in
        // progress and one unknown gives (1, 3); two entries on the same version count once.
        return (satisfied, total.Count);
    }

    /// <summary>The error a preparation that ended without an S2 raises; it is not retried.</summary>
    private static GenerateException Ended(string documentId, PrepareChangedEvent ended)
    {
        // Unsupported maps directly to its own key. For Failed, the name of the reported reason
        // goes through TaskOutcomes.JobKeyOf, and a missing reason is taken as the enum's default
        // value.
        var key = ended.State == PreparationState.Unsupported ? JobErrorKey.DocumentUnsupported
            : TaskOutcomes.JobKeyOf(ended.Reason.GetValueOrDefault().ToString());

        // The stage and page come from the preparation's event, so the error points to where that
        // preparation stopped.
        return new GenerateException(key, $"{documentId}'s preparation ended {ended.State}")
        {
            DocumentId = documentId,
            Step = StepOf(ended.Stage),
            Page = ended.Page,
            Retryable = false,
        };
    }

    /// <summary>The step a preparation's failure stage falls in — or <see cref="PreparationStep.Normalise"/>
    /// where no stage was reported.</summary>
    internal static PreparationStep StepOf(DocumentPreparationStage? stage) => stage switch
    {
        DocumentPreparationStage.Text => PreparationStep.Text,
        DocumentPreparationStage.Encryption => PreparationStep.Encryption,
        DocumentPreparationStage.Normalise => PreparationStep.Normalise,
        _ => PreparationStep.Normalise,
    };

    /// <summary>Runs the generate; where the front matter took a different number of pages than the
    /// numbering assumed, asks <paramref name="renumber"/> for new inputs and runs once more.</summary>
    public static async Task<GenerateOutcome> RunAsync(GenerateInputs inputs, GenerateOptions options,
        string jobId, CancellationToken ct, Action<JobProgressDto>? progress = null,
        Func<MeasuredFrontMatter, Task<GenerateInputs>>? renumber = null)
    {
        (GenerateOutcome? outcome, MeasuredFrontMatter measured) =
            await RunOnceAsync(inputs, options, jobId, progress, ct).ConfigureAwait(false);
        // A non-null outcome means the measured front matter matched the assumed page count.
        if (outcome is not null)
            return outcome;

        // With no renumber callback, a mismatch goes straight to the FrontMatterOverflow throw
        // below.
        if (renumber is not null)
        {
            GenerateInputs renumbered = await renumber(measured).ConfigureAwait(false);
            // The second run happens only when the new inputs assume a different count; a second
            // run on the same count would measure the same mismatch. For example, an assumption of
            // 3 with 4 measured reruns with 4, and if that run also misses, the overflow is
            // raised.
            if (renumbered.FrontMatterPages != inputs.FrontMatterPages)
            {
                // The inputs are replaced so that the exception below reports the assumption the
                // last run actually used.
                inputs = renumbered;
                (outcome, measured) = await RunOnceAsync(inputs, options, jobId, progress, ct).ConfigureAwait(false);
            }
        }

        // The message adds the measured cover and index pages, so it can be compared directly with
        // the assumed count.
        return outcome ?? throw new GenerateException(JobErrorKey.FrontMatterOverflow,
            $"front matter took {measured.CoverPages + measured.IndexPages} pages, " +
            $"numbering assumed {inputs.FrontMatterPages}")
        {
            Step = PreparationStep.Assemble,
        };
    }

    /// <summary>
    /// One generate, from the entries as given.
    /// </summary>
    /// <returns><see langword="null"/> where the measured front matter took another number of pages than the
    /// numbering assumed, with what it measured.</returns>
    private static async Task<(GenerateOutcome? Outcome, MeasuredFrontMatter Measured)> RunOnceAsync(
        GenerateInputs inputs, GenerateOptions options, string jobId,
        Action<JobProgressDto>? progress, CancellationToken ct)
    {
        // Every Put, Find, Adopt and Remember call in this run goes through this one store, which
        // is rooted at options.Root.
        var store = new ArtefactStore(options.Root);
        // A null progress callback becomes a no-op, so the GenerateProgress calls never need a
        // null check.
        var gen = new GenerateProgress(jobId, progress ?? (_ => { }));
        // Two entries of 10 and 5 pages expect 15 rewrite units, 15 verify units (0 when
        // verification is off) and 15 assemble units; assemble expects at least 1 even when the
        // bundle is empty.
        int totalPages = inputs.Entries.Sum(e => e.Source.PageCount);
        gen.Expect("rewrite", totalPages);
        gen.Expect("verify", options.Verify ? totalPages : 0);
        gen.Expect("assemble", Math.Max(1, totalPages));

        // One scratch directory for the rewriters and the assembler.
        string outDir = Path.Combine(options.Root, "tmp", jobId);
        // The rewrite and assemble tasks get this dictionary directly, and each verify task gets a
        // copy of it with its page range added.
        var extra = new Dictionary<string, string>
        {
            ["outDir"] = outDir,
        };

        // The finally block deletes the scratch directory on success, on the early return after a
        // front-matter mismatch, and on any exception.
        try
        {
            // Entries run concurrently; the work queue is what limits what actually runs.
            (EntryRun Run, string S3, DocumentVerification Verification)[] results =
                await Task.WhenAll(inputs.Entries.Select(run => RewriteAndVerifyAsync(run))).ConfigureAwait(false);

            // Rewrite and verify are marked complete only once every entry has finished; a cached
            // entry has already reported its pages through Done.
            gen.Complete("rewrite");
            gen.Complete("verify");

            // S3 hashes are keyed by entry id, the same key the assembly request uses to place
            // entries.
            var s3ByEntry = results.ToDictionary(r => r.Run.EntryId, r => r.S3, StringComparer.Ordinal);
            (AssemblyRequest resolved, TaskInput? copies) =
                await TemplateCopies.ResolveAsync(inputs.Request, options, ct).ConfigureAwait(false);
            // Each placed prepared entry's path is replaced by its S3's store path, and the
            // request is serialized with the run's Verify flag.
            byte[] requestBytes = VerifyJson.Bytes(
                WithSources(resolved, id => store.PathOf(s3ByEntry[id])) with { Verify = options.Verify });

            // The checks read the request as posted, not what the caller still holds.
            AssemblyRequest mapped = VerifyJson.Read<AssemblyRequest>(new MemoryStream(requestBytes, writable: false));
            // An entry with no S3 gets a null path, so CheckAreas rejects it with SchemaMismatch.
            CheckAreas(mapped, inputs.Entries,
                id => s3ByEntry.TryGetValue(id, out string? hash) ? store.PathOf(hash) : null);

            // The request and the written terms are stored by content, and their hashes also serve
            // as the task input ids.
            string requestHash = store.Put(requestBytes);
            string queryHash = store.Put(VerifyJson.Bytes(inputs.AppliedTerms.Written));

            // The limit is 60 s plus 0.1 s per page, for example 80 s for 200 pages. Entries that
            // share an S3 hash pass it only once, and the template copy is added only when
            // ResolveAsync returned one.
            TaskSpec assembleSpec = TaskSpec.Of($"{jobId}-assemble", "assemble.bundle",
                Limit(60, 0.1, totalPages), extra,
                [new TaskInput(requestHash, store.PathOf(requestHash)),
                 new TaskInput(queryHash, store.PathOf(queryHash)),
                 .. s3ByEntry.Values.Distinct(StringComparer.Ordinal)
                    .Select(h => new TaskInput(h, store.PathOf(h))),
                 .. copies is null ? Array.Empty<TaskInput>() : [copies]]);

            // The entry-to-document map lets a failure that names only an entry still report its
            // document.
            TaskEvent.Completed assembled = Completed(
                await options.Run(new DispatchRequest(assembleSpec, PriorityClass.P1), ct,
                    gen.Task("assemble", Math.Max(1, totalPages))).ConfigureAwait(false),
                PreparationStep.Assemble, null, null, inputs.EntryDocuments);
            gen.Complete("assemble");

            // The assembler must return exactly two outputs: the result JSON first and the PDF
            // second.
            if (assembled.Outputs.Length != 2)
                throw new GenerateException(JobErrorKey.SchemaMismatch, "assembly wrote no output")
                {
                    Step = PreparationStep.Assemble,
                };

            AssemblyResult result;
            // The value Adopt returns is the key that OpenRead and PathOf take, which is why
            // assembledPath is later passed to PathOf.
            using (FileStream file = store.OpenRead(store.Adopt(assembled.Outputs[0])))
                result = VerifyJson.Read<AssemblyResult>(file);
            string assembledPath = store.Adopt(assembled.Outputs[1]);

            // What the front matter took, for the host to compare with what it numbered.
            var measured = new MeasuredFrontMatter(inputs.FrontMatterKey,
                result.CoverPages, result.FrontMatterPages - result.CoverPages);

            // On a mismatch, no verdict, policy output or result is built; the caller gets only
            // the measurement.
            if (result.FrontMatterPages != inputs.FrontMatterPages)
                return (null, measured);

            VerificationDto verdict;
            if (!options.Verify)
            {
                // With verification off, the verdict comes from VerificationMerge.Off, which gets
                // no entry placement order and no field terms.
                verdict = VerificationMerge.Off([.. results.Select(r => r.Verification)],
                    inputs.BundleTitle, result.Verification.Findings);
            }
            else
            {
                // Entry ids and titles are given in placement order from the posted request, so
                // findings follow the bundle's order.
                verdict = VerificationMerge.Merge(
                    [.. Prepared(mapped.Root).Select(x => (x.Entry.Id, x.Entry.Title))],
                    [.. results.Select(r => r.Verification)],
                    inputs.BundleTitle, result.Verification.Findings, inputs.Fields);
            }

            var outputs = new List<ManifestOutputDto>();

            // Held terms that would show in an output table fail the verdict and withhold that output.
            List<(OutputKind Kind, string Term)> unheld = options.Verify
                ? inputs.Fields.Unheld(inputs.Tables
                    .Select(t => (t.Kind, t.Terms, (IReadOnlyList<string>)Array.Empty<string>()))
                    .Concat(inputs.UnsafePages)).ToList()
                : [];
            // A table is withheld when any unheld term names its kind, including terms that came
            // from the unsafe pages.
            List<PolicyTable> withheld = inputs.Tables.Where(t => unheld.Any(u => u.Kind == t.Kind)).ToList();
            if (unheld.Count > 0)
            {
                // Each unheld term adds one failure on page 0 under the bundle title, and the
                // status becomes Failed whatever the merge said.
                verdict = verdict with
                {
                    Status = VerificationStatus.Failed,
                    Failures =
                    [
                        .. verdict.Failures,
                        .. unheld.Select(u => new VerificationFailureDto
                        {
                            DocumentTitle = inputs.BundleTitle, Page = 0,
                            ReasonKey = "termInOutput",
                            Params = new Dictionary<string, string>
                            {
                                ["term"] = FieldTerms.TermOf(u.Term),
                                ["output"] = ViewJson.Name(u.Kind),
                            },
                        }),
                    ],
                };
            }

            // Each table that is not withheld is written through PolicyOutputs.WriteAsync. Its
            // name is the request's file name without extension, then the kind's name; for
            // example, "Trial.pdf" gives "Trial - {kind}.pdf". Pages records the assembled
            // bundle's page count.
            foreach ((OutputKind kind, string table, _) in inputs.Tables.Except(withheld))
            {
                outputs.Add(new()
                {
                    Kind = kind,
                    FileName = $"{Path.GetFileNameWithoutExtension(mapped.FileName)} - {ViewJson.Name(kind)}.pdf",
                    Sha256 = await PolicyOutputs.WriteAsync(
                        options, $"{jobId}-{ViewJson.Name(kind)}", table, ct).ConfigureAwait(false),
                    Pages = result.PageCount,
                });
            }

            // The outcome carries the result, the assembled PDF's store path, the applied-set hash
            // and the measurement.
            return (new GenerateOutcome(ResultOf(jobId, inputs, mapped, result, assembledPath,
                verdict, outputs), store.PathOf(assembledPath), inputs.AppliedSet, measured), measured);
        }
        finally
        {
            // Deleting the scratch directory here is what ties its lifetime to this one run.
            EngineScratch.Remove(outDir);
        }

        // Each entry is rewritten first, because verification needs the S3. Its verification is
        // then planned from the plan, the plan hash, the pages of the applied terms, the
        // exemptions and the page count, and the chunks are checked concurrently.
        async Task<(EntryRun Run, string S3, DocumentVerification Verification)> RewriteAndVerifyAsync(EntryRun run)
        {
            (string s3, string? cacheKey) = await RewriteAsync(run).ConfigureAwait(false);
            VerificationRequest request = VerificationPlanner.Plan(run.Plan, run.PlanHash,
                inputs.AppliedTerms.Pages, run.Exempt, run.Source.PageCount);
            // The verification request is stored once, and every chunk of this entry reads it from
            // the same path.
            string requestPath = store.PathOf(store.Put(request.Json));

            VerificationPart?[] parts = await Task.WhenAll(request.Chunks
                .Select(chunk => VerifyChunkAsync(run, s3, request.Hash, requestPath, chunk))).ConfigureAwait(false);

            // Chunks that returned null are dropped here, so that verification simply has no part
            // for those pages.
            var verification = new DocumentVerification(run.EntryId, run.Title, run.Marks.Count,
                run.Source.PageCount, request.Hash, [.. parts.OfType<VerificationPart>()], run.CheckByEye)
            {
                Version = run.Version,
            };

            // A freshly rewritten S3 is cached only once it verified clean (or verification is off).
            if (cacheKey is not null && (!options.Verify
                || VerificationMerge.Merge([(run.EntryId, run.Title)], [verification], "",
                    Array.Empty<CheckFinding>(), null).Status == VerificationStatus.Passed))
                store.Remember(cacheKey, s3);

            return (run, s3, verification);
        }

        async Task<(string S3, string? CacheKey)> RewriteAsync(EntryRun run)
        {
            // Unverified rewrites get their own key, so an S3 made without verification is never
            // reused by a verifying run. The key also covers the source, the plan hash,
            // RewriteVersion and the components.
            string key = options.Verify
                ? ArtefactStore.Key(["s3", run.Source.Hash, run.PlanHash, RewriteVersion, options.Components])
                : ArtefactStore.Key(["s3", run.Source.Hash, run.PlanHash, RewriteVersion, options.Components, "unverified"]);
            // On a cache hit, every page is reported at once and no cache key is returned.
            if (store.Find(key) is { } cached)
            {
                gen.Done("rewrite", run.Source.PageCount);
                return (cached, null);
            }

            // The plan is stored by content so the worker can read it as a task input.
            string planHash = store.Put(VerifyJson.Bytes(run.Plan));
            TaskSpec spec = TaskSpec.Of($"{jobId}-s3-{run.EntryId}", "redact.rewrite", RewriteLimit(run.Source), extra,
                [new TaskInput(run.Source.Hash, run.Source.Path), new TaskInput(planHash, store.PathOf(planHash))]);
            // A single default gate is attached when any planned page satisfies NeedsGate;
            // otherwise the task carries no gates.
            WorkerGate[] gates = run.Plan.Pages.Any(NeedsGate) ? [default(WorkerGate)] : [];

            TaskEvent.Completed completed = Completed(
                await options.Run(new DispatchRequest(spec, PriorityClass.P1) { Gates = gates }, ct,
                    gen.Task("rewrite", run.Source.PageCount)).ConfigureAwait(false),
                PreparationStep.Redact, run.DocumentId, null);
            // A rewrite must return exactly one output, the S3; any other count is a
            // SchemaMismatch on the Redact step.
            if (completed.Outputs.Length != 1)
                throw new GenerateException(JobErrorKey.SchemaMismatch, "the rewrite wrote no S3")
                {
                    DocumentId = run.DocumentId,
                    Step = PreparationStep.Redact,
                };

            return (store.Adopt(completed.Outputs[0]), key);
        }

        async Task<VerificationPart?> VerifyChunkAsync(EntryRun run, string s3Hash, string requestHash,
            string requestPath, PageRange chunk)
        {
            // The "verify" and "improper" prefixes keep full checks and reduced checks apart. The
            // range part reads, for example, "11-20".
            string key = ArtefactStore.Key([options.Verify ? "verify" : "improper", s3Hash, requestHash,
                $"{chunk.First}-{chunk.Last}", VerifyVersion, options.Components]);
            // The range is inclusive, so a chunk of 11 to 20 covers 10 pages.
            int pages = chunk.Last - chunk.First + 1;
            if (store.Find(key) is { } cached)
            {
                gen.Done("verify", pages);
                return ReadPart(cached);
            }

            var parameters = new Dictionary<string, string>(extra)
            {
                ["from"] = Invariant(chunk.First),
                ["to"] = Invariant(chunk.Last),
            };
            // With verification off, the worker is asked only for the "improper" checks.
            if (!options.Verify)
                parameters["checks"] = "improper";

            // The limit is 20 s plus 1 s per page. The Pdfium gate and progress reporting apply
            // only when verifying.
            TaskSpec spec = TaskSpec.Of($"{jobId}-verify-{run.EntryId}-{chunk.First}", "verify.pages",
                Limit(20, 1, pages), parameters,
                [new TaskInput(run.Source.Hash, run.Source.Path),
                 new TaskInput(s3Hash, store.PathOf(s3Hash)),
                 new TaskInput(requestHash, requestPath)]);
            var dispatch = new DispatchRequest(spec, PriorityClass.P1)
            {
                Gates = options.Verify ? [WorkerGate.Pdfium] : Array.Empty<WorkerGate>(),
            };

            // VerificationFailed replaces the worker's own error key, but a cancelled task still
            // becomes OperationCanceledException inside Completed.
            TaskEvent.Completed completed = Completed(
                await options.Run(dispatch, ct, options.Verify ? gen.Task("verify", pages) : null).ConfigureAwait(false),
                PreparationStep.Redact, run.DocumentId, JobErrorKey.VerificationFailed);
            // A chunk with the wrong number of outputs yields no part instead of raising an error.
            if (completed.Outputs.Length != 1)
                return null;

            string partHash = store.Adopt(completed.Outputs[0]);
            VerificationPart part = ReadPart(partHash);
            // A part must repeat the request hash and the exact page range; a mismatched part is
            // discarded and never cached.
            if (part.RequestHash != requestHash || part.Pages != chunk)
                return null;

            // The chunk is cached only after its part passed the check above.
            store.Remember(key, partHash);
            return part;
        }

        VerificationPart ReadPart(string hash)
        {
            using FileStream file = store.OpenRead(hash);
            return VerifyJson.Read<VerificationPart>(file);
        }
    }

    /// <summary>Every placed S2 is the S3 its plan made and carries every mark the plan placed.</summary>
    internal static void CheckAreas(AssemblyRequest request, IReadOnlyList<EntryRun> runs,
        Func<string, string?> s3Path)
    {
        // ToDictionary throws if two runs share an entry id.
        var byEntry = runs.ToDictionary(r => r.EntryId, StringComparer.Ordinal);
        foreach ((AssemblyEntry entry, EntryContent.Prepared placed) in Prepared(request.Root))
        {
            // A placed entry with no run gets no path from the lookup. Both that case and a path
            // other than its S3's raise SchemaMismatch.
            if (!byEntry.TryGetValue(entry.Id, out EntryRun? run) || placed.Path != s3Path(entry.Id))
                throw new GenerateException(JobErrorKey.SchemaMismatch,
                    $"entry {entry.Id} isn't the S3 its plan made")
                {
                    Step = PreparationStep.Assemble,
                };
            // Any mark in the run that is absent from the placed redactions fails the whole
            // assembly, and the error names every missing mark.
            if (AssemblyAreas.Missing(run.Marks, placed.Redactions) is { Count: > 0 } missing)
                throw new GenerateException(JobErrorKey.RedactionFailed,
                    "marks missing from the assembly: " + string.Join(", ", missing))
                {
                    DocumentId = run.DocumentId,
                    Step = PreparationStep.Redact,
                };
        }

        // An entry the request didn't place is missing from the assembly.
        if (runs.FirstOrDefault(r => Prepared(request.Root).All(p => p.Entry.Id != r.EntryId)) is { } missingRun)
            throw new GenerateException(JobErrorKey.SchemaMismatch,
                $"entry {missingRun.EntryId} is missing from the assembly")
            {
                DocumentId = missingRun.DocumentId,
                Step = PreparationStep.Assemble,
            };
    }

    /// <summary>Every prepared entry the request placed, in placement order.</summary>
    internal static IEnumerable<(AssemblyEntry Entry, EntryContent.Prepared Source)> Prepared(IEnumerable<AssemblyNode> nodes) =>
        nodes.SelectMany(n => n switch
        {
            AssemblySection s => Prepared(s.Children),
            AssemblyEntry e when e.Content is EntryContent.Prepared p => [(e, p)],
            _ => [],
        });

    /// <summary>Every placed copy's path through <paramref name="resolve"/>, sections included.</summary>
    private static AssemblyRequest WithSources(AssemblyRequest request, Func<string, string> resolve)
    {
        // Resolve rebuilds sections recursively and rewrites only the entries with prepared
        // content; other nodes are returned as they are. The with expressions build new records
        // and leave the input request unchanged.
        AssemblyNode Resolve(AssemblyNode node) => node switch
        {
            AssemblySection s => s with { Children = [.. s.Children.Select(Resolve)] },
            AssemblyEntry { Content: EntryContent.Prepared p } e =>
                e with { Content = p with { Path = resolve(e.Id) } },
            _ => node,
        };

        // Only the top-level list and the paths change; every other field of the request is
        // carried over.
        return request with { Root = [.. request.Root.Select(Resolve)] };
    }

    /// <summary>The completed event, or the worker's failure raised as a <see cref="GenerateException"/>.</summary>
    private static TaskEvent.Completed Completed(TaskEvent taskEvent, PreparationStep step, string? documentId,
        JobErrorKey? key, IReadOnlyDictionary<string, string>? entryDocuments = null)
    {
        // Every worker result passes through here, so each task's failure is translated the same
        // way.
        switch (taskEvent)
        {
            case TaskEvent.Completed completed:
                return completed;
            // A cancelled task becomes OperationCanceledException whatever key the caller passed.
            case TaskEvent.Failed { ErrorKey: "cancelled" }:
                throw new OperationCanceledException();
            case TaskEvent.Failed failed:
                // A key passed by the caller takes priority over the worker's own error key.
                JobErrorKey errorKey = key ?? TaskOutcomes.JobKeyOf(failed.ErrorKey);
                // Retryable is set only for WorkerLost or Timeout and only when the worker also
                // said so. A "stamp" step overrides the caller's step, the document falls back to
                // the entry map, and Page is the first reported page.
                throw new GenerateException(errorKey, failed.Details ?? failed.ErrorKey)
                {
                    Retryable = (errorKey is JobErrorKey.WorkerLost or JobErrorKey.Timeout) && failed.Retryable,
                    Step = failed.Step == "stamp" ? PreparationStep.Stamp : step,
                    DocumentId = documentId
                        ?? (failed.EntryId is { } entryId ? entryDocuments?.GetValueOrDefault(entryId) : null),
                    Page = failed.Pages is { Length: > 0 } pages ? pages[0] : null,
                    Refusals = failed.Refusals?
                        .Select(r => new PageRefusalDto { Page = r.Page, Reason = r.Reason })
                        .ToList(),
                };
            // Any other kind of event is treated as a SchemaMismatch on the caller's step.
            default:
                throw new GenerateException(JobErrorKey.SchemaMismatch, "unexpected " + taskEvent.GetType().Name)
                {
                    Step = step,
                };
        }
    }

    /// <summary>
    /// For example, Limit(30, 1, 40) is 70 s; for a 12 MiB source, RewriteLimit adds 12 s, giving
    /// 82 s.
    /// </summary>
    private static TimeSpan Limit(double baseSeconds, double perPage, int pages) =>
        TimeSpan.FromSeconds(baseSeconds + perPage * pages);

    /// <summary>A rewrite's time limit: by page, plus a second per MiB of source up to five minutes.</summary>
    private static TimeSpan RewriteLimit(PreparedSource source) =>
        Limit(30, 1, source.PageCount)
        + TimeSpan.FromSeconds(Math.Min(300, new FileInfo(source.Path).Length / 1_048_576d));

    /// <summary>
    /// The invariant culture keeps the from and to parameters as plain digits whatever the thread
    /// culture is.
    /// </summary>
    private static string Invariant(int value) => value.ToString(CultureInfo.InvariantCulture);

    public static string OperationsHash(ViewMatter view) => OperationsHash(OperationIds(view));

    /// <summary>
    /// Ids are sorted ordinally and joined with newlines before hashing, so the input order doesn't
    /// change the hash; duplicate ids are kept.
    /// </summary>
    public static string OperationsHash(IEnumerable<string> ids) =>
        Sha256Hex.Of(Encoding.UTF8.GetBytes(string.Join('\n', ids.Order(StringComparer.Ordinal))));

    /// <summary>A hash of every active operation and the last transaction that touched it.</summary>
    public static string AppliedSet(ViewMatter view) =>
        Sha256Hex.Of(Encoding.UTF8.GetBytes(string.Join('\n', view.Ops
            .Where(o => !o.IsGroup && view.State(o) == OperationState.Active)
            .Select(o => $"{o.Id}@{(o.History.Count > 0 ? o.History[^1].TxId : (int?)null)}")
            .Order(StringComparer.Ordinal))));

    /// <summary>
    /// This uses the same filter as AppliedSet, so the manifest's count and hash cover the same
    /// operations.
    /// </summary>
    private static List<string> OperationIds(ViewMatter view) =>
        view.Ops
            .Where(o => !o.IsGroup && view.State(o) == OperationState.Active)
            .Select(o => o.Id)
            .Order(StringComparer.Ordinal)
            .ToList();

    /// <summary>The pages whose area marks rest on low-confidence text, to be checked by eye.</summary>
    private static IReadOnlyList<int> CheckByEye(ViewMatter view, IReadOnlyList<PlanMark> marks, DocumentText? text)
    {
        // A page with no confidence counts as 1, so only pages reported below 0.7 are flagged;
        // missing text gives an empty set.
        HashSet<int> lowConfidence = text?.Pages
            .Where(p => (p.Confidence ?? 1f) < 0.7f)
            .Select(p => p.Page)
            .ToHashSet() ?? [];

        // Only area marks are considered; a mark is flagged by a low-confidence page or by its own
        // OCR confidence below 0.7. For example, marks on pages 3, 3 and 7 with only page 3 low
        // give [3].
        return [.. marks.OfType<PlanMark.Area>()
            .Where(a => lowConfidence.Contains(a.Page) || (view.InfoOf(a.MarkId)?.OcrConfidence ?? 1d) < 0.7f)
            .Select(a => a.Page)
            .Distinct()
            .Order()];
    }

    /// <summary>The template layouts and versions a generate used.</summary>
    public static Dictionary<string, string> TemplateVersions(RulePack pack)
    {
        // Turning the cover off drops both the document template and the cover layout.
        bool cover = pack.Templates.Cover.Enabled;
        TemplateSettingsDocument? document = cover ? pack.Templates.Document : null;
        // The index layout is listed only when NumberingPack.IndexOn allows it.
        string[] index = NumberingPack.IndexOn(pack.ChangePolicy, pack.Templates)
            ? [pack.Templates.Index.Layout]
            : Array.Empty<string>();
        // The cover layout is listed only when the cover is enabled and no document template
        // replaces it.
        IEnumerable<string> covers = !cover || document is not null
            ? Array.Empty<string>()
            : [pack.Templates.Cover.Layout];

        // Each layout is split at its first '@'. For example, "name@4" gives name → "4", and a
        // layout with no '@' gives an empty version. DistinctBy keeps the first of any duplicate
        // name, so the index wins over the cover.
        var versions = index.Concat(covers)
            .Select(l => l.Split('@', 2))
            .DistinctBy(p => p[0])
            .ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
        // The document template is recorded by its hash under the key "document".
        if (document is not null)
            versions["document"] = document.Sha256;
        return versions;
    }

    /// <summary>
    /// The property builds a new list on every read, so callers never share one instance.
    /// </summary>
    public static IReadOnlyList<ManifestComponentDto> Components =>
    [
        new ManifestComponentDto { Name = "redactionPlan", Version = "bx1382/1" },
        new ManifestComponentDto { Name = "rewrite", Version = RewriteVersion },
        new ManifestComponentDto { Name = "verify", Version = VerifyVersion },
    ];

    private static ManifestDto Manifest(ViewMatter view, ViewBundle bundle, string audienceId)
    {
        RulePack pack = view.PackOf(bundle);
        // Redaction sets are split by whether they apply to this audience, and each is recorded by
        // its name.
        ILookup<bool, string> sets = view.RedactionSets.ToLookup(s => view.AppliesSet(audienceId, s.Id), view.SetName);

        return new ManifestDto
        {
            Operations = new ManifestOperationsDto { Count = OperationIds(view).Count, Sha256 = OperationsHash(view) },
            RulePack = CustomiseRulePack.Finalised(pack),
            Templates = TemplateVersions(pack),
            RedactionSets = new ManifestRedactionSetsDto
            {
                Applied = [.. sets[true]],
                NotApplied = [.. sets[false]],
            },
            Audience = new ManifestAudienceDto { Id = audienceId, Name = view.AudienceName(audienceId) },
            AudienceList = $"{view.AudienceList.Id}@{view.AudienceList.Version}",
            Components = Components,
            Outputs = [],
        };
    }

    /// <summary>The generate's result: manifest, verdict, index rows, bookmarks and text coverage.</summary>
    private static GenerateResultDto ResultOf(string jobId, GenerateInputs inputs, AssemblyRequest request,
        AssemblyResult result, string assembledHash, VerificationDto verdict, IReadOnlyList<ManifestOutputDto> outputs)
    {
        // ToDictionary throws if the assembly reports the same entry twice.
        var placements = result.Entries.ToDictionary(e => e.EntryId, StringComparer.Ordinal);
        var bookmarks = new List<GenerateResultBookmarkDto>();
        var index = new List<IndexRowDto>();

        // AddEntry always writes an index row, with an empty label when the entry has no
        // placement. Struck and Withdrawn are either true or null, and a bookmark is added only
        // when the entry has a first page.
        void AddEntry(AssemblyEntry entry, int level)
        {
            EntryPlacement? placement = placements.GetValueOrDefault(entry.Id);
            index.Add(new IndexRowDto
            {
                EntryId = entry.Id,
                Title = entry.Title,
                Label = placement?.IndexLabel ?? "",
                Level = level,
                Struck = entry.Mark == IndexMark.Struck ? true : null,
                Withdrawn = entry.Mark == IndexMark.Withdrawn ? true : null,
                Date = entry.Date,
            });
            if (placement?.FirstPage is int firstPage)
                bookmarks.Add(new GenerateResultBookmarkDto
                {
                    Title = entry.Title, Page = firstPage, Level = level, EntryId = entry.Id,
                });
        }

        // Only top-level nodes and the direct entry children of sections become index rows or
        // bookmarks.
        foreach (AssemblyNode node in request.Root)
        {
            if (node is not AssemblySection section)
            {
                // Any top-level node that is not a section is treated as an entry at level 0.
                AddEntry((AssemblyEntry)node, 0);
                continue;
            }

            // The section's own row comes before its children and has no label.
            index.Add(new IndexRowDto { Title = section.Title, Label = "", Level = 0, Section = true });
            // first marks where this section's child bookmarks start, so the section's bookmark
            // can be inserted ahead of them; a section with no placed child gets no bookmark.
            int first = bookmarks.Count;
            foreach (AssemblyEntry entry in section.Children.OfType<AssemblyEntry>())
                AddEntry(entry, 1);
            // A section's bookmark points at its first entry's page.
            if (bookmarks.Skip(first).FirstOrDefault() is { } firstChild)
                bookmarks.Insert(first, new GenerateResultBookmarkDto { Title = section.Title, Page = firstChild.Page, Level = 0 });
        }

        // Placed entries use the pages the request gave them; entries that were not placed fall
        // back to pages 1 to PageCount.
        var pagesByEntry = Prepared(request.Root).ToDictionary(x => x.Entry.Id, x => x.Source.Pages, StringComparer.Ordinal);
        var texts = inputs.Entries
            .Select(e => (Text: e.Source.Text,
                Pages: pagesByEntry.GetValueOrDefault(e.EntryId) ?? Enumerable.Range(1, e.Source.PageCount).ToList()))
            .ToList();
        // A page that has no matching entry in its text is dropped and counted in no coverage
        // figure.
        List<PageText> pages = texts
            .Where(o => o.Text is not null)
            .SelectMany(o => o.Pages.Select(p => o.Text!.Pages.FirstOrDefault(t => t.Page == p)).OfType<PageText>())
            .ToList();
        // Every page of an entry without text counts as NoText.
        int untexted = texts.Where(o => o.Text is null).Sum(o => o.Pages.Count);

        // The bundle output comes first, followed by the policy outputs that were not withheld.
        var manifest = inputs.Manifest with
        {
            Outputs =
            [
                new ManifestOutputDto
                {
                    Kind = OutputKind.Bundle, FileName = request.FileName, Sha256 = assembledHash, Pages = result.PageCount,
                },
                .. outputs,
            ],
        };

        // The record id takes what follows the id's last '-'; for example, "job-42" gives
        // "gen-42", and an id with no '-' is used whole. Coverage leaves out blank pages. A link
        // target with no document mapping keeps its own value, and LinkWarnings is null when there
        // are none.
        return new GenerateResultDto
        {
            GenerateRecordId = "gen-" + jobId.Substring(jobId.LastIndexOf('-') + 1),
            Sha256 = assembledHash,
            Pages = result.PageCount,
            Manifest = manifest,
            Verification = verdict,
            Validation = inputs.Validation,
            Bookmarks = bookmarks,
            Index = index,
            Coverage = new CoverageDto
            {
                Searched = pages.Count(p => p.Origin != TextOrigin.None && p.Class != PageClass.Blank),
                LowConfidence = pages.Count(p => (p.Confidence ?? 1f) < 0.7f && p.Class != PageClass.Blank),
                NoText = untexted + pages.Count(p => p.Origin == TextOrigin.None && p.Class != PageClass.Blank),
                SourceLayer = pages.Count(p => p.Origin == TextOrigin.Layer && p.Class != PageClass.Blank),
            },
            LinkWarnings = result.LinkWarnings.Count != 0
                ? result.LinkWarnings.Select(w => new LinkWarningDto
                {
                    EntryId = w.EntryId,
                    Page = w.SourcePage,
                    TargetDocumentId = inputs.EntryDocuments.GetValueOrDefault(w.Target, w.Target),
                    Reason = w.Reason == "inRedaction" ? LinkWarningReason.InRedaction : LinkWarningReason.Unresolved,
                }).ToList()
                : null,
        };
    }
}
