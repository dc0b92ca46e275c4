using System.Text.Json;
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Bridge;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Engine.Operations.Kinds;
using Lornetec.Bind.Engine.Redaction;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;
using log4net;

namespace Lornetec.Bind.Engine.Jobs;

/// Finalise's three handlers: the preview, the validation report on its own, and the commit that judges the
/// bundle, cuts its files and records the final.
internal static partial class FinaliseHandlers
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(FinaliseHandlers));

    /// <summary>
    /// The inputs the preview, the report and the commit's judgement all read: the note, the record's link
    /// warnings, and the field-term findings, the record's own except names plus the audience's names.
    /// </summary>
    private static ValidationInputs ValidationInputsFor(
        BindEngine engine,
        ViewMatter view,
        ViewBundle bundle,
        string? note,
        GenerateRecord? preview
    )
    {
        // Non-name field-term findings come from the generate record. Name findings are computed
        // fresh for the bundle's current audience. Without a record, only the audience's names are
        // checked.
        var inputs = GenerateHandlers.Validation(engine) with
        {
            FinalNote = note,
            LinkWarnings = preview?.Result.LinkWarnings ?? [],
            FieldTerms =
            [
                .. (preview?.Result.Validation.Issues.Where(w => FieldTerms.Is(w) && !FieldTerms.IsName(w)) ?? []),
                .. FieldTerms
                    .ForAudience(
                        view,
                        bundle,
                        bundle.AudienceId,
                        engine.Settings.FindPatterns(),
                        TextOf(engine, view)
                    )
                    .Warnings.Where(FieldTerms.IsName),
            ],
        };
        // The text lookup is set only when a text feature exists. Otherwise the inputs keep
        // whatever the generate validation supplied.
        return engine.Options.Text is null ? inputs : inputs with { TextOf = TextOf(engine, view) };
    }

    /// A source version's content for the check that looks for a party the audience can't see in a body
    /// it's released, or null without a text feature to tell whether a page has any.
    internal static Func<string, int, DocumentText?> TextOf(BindEngine engine, ViewMatter view) =>
        engine.Options.Text is { } texts
            ? (documentId, version) =>
                texts.Ready(
                    new DocumentVersionRef(documentId, version),
                    view.Doc(documentId)?.Versions.FirstOrDefault(x => x.Version == version)
                        is { } stored
                        ? SourcePreparation.ContentOf(stored)
                        : null
                )
            : (documentId, version) => null;

    private static FinaliseCommitRefusedDto Refused(params RefusalDto[] refused) =>
        new() { Refused = refused };

    /// A warning's identity for acknowledgement: its key, its entry and its parameters in key order.
    internal static string WarningKey(ValidationIssueDto warning) =>
        JsonSerializer.Serialize<object[]>(
            [
                warning.Key,
                warning.EntryId,
                (warning.Params ?? new Dictionary<string, object?>())
                    .OrderBy(p => p.Key, StringComparer.Ordinal)
                    .Select(p => new[] { p.Key, ParamText(JsonSerializer.SerializeToElement(p.Value)) }),
            ]
        );

    private static string ParamText(JsonElement value) =>
        value.ValueKind == JsonValueKind.String ? value.GetString()! : value.GetRawText();

    /// <summary>
    /// The bundle's current generate record while generate is ready and every file it names is still in the
    /// artefact store, or null. A verified record must also hold every output kind the policy asks for; with
    /// <paramref name="rehash"/> each file is hashed again and one that no longer matches is removed.
    /// </summary>
    private static GenerateRecord? ExportPreview(
        BindEngine engine,
        MatterSession session,
        ViewMatter view,
        ViewBundle bundle,
        bool rehash = false
    )
    {
        var record = GenerateRecords.Current(GenerateRecords.Latest(session, bundle.Id), view, bundle);
        // No record is returned until the generate feature has finished successfully, because the
        // artefact store's root comes from its result.
        if (record is null || engine.Options.Generate is not { IsCompletedSuccessfully: true } generate)
            return null;
        // Missing output kinds disqualify the record only once verification has run. An unverified
        // record passes this check with fewer kinds than the policy asks for.
        if (
            record.Result.Verification.Status != VerificationStatus.NotRun
            && PolicyOutputs
                .KindsOf(view, bundle)
                .Except(record.Result.Manifest.Outputs.Select(o => o.Kind))
                .Any()
        )
            return null;
        var store = new ArtefactStore(generate.Result.Root);
        // The record's own file is checked along with each output, and each hash only once, since
        // outputs may share a file.
        foreach (
            var sha in record
                .Result.Manifest.Outputs.Select(o => o.Sha256)
                .Prepend(record.Result.Sha256)
                .Distinct(StringComparer.Ordinal)
        )
        {
            var path = store.PathOf(sha);
            if (!File.Exists(path))
                return null;
            // Rehashing runs only for the commit. A file whose content no longer matches its hash
            // is deleted, so every later preview or report also finds it missing and gets no
            // record.
            if (rehash)
            {
                string actual;
                using (var stream = File.OpenRead(path))
                    actual = Sha256Hex.Of(stream);
                if (actual != sha)
                {
                    File.Delete(path);
                    return null;
                }
            }
        }
        return record;
    }

    /// <summary>
    /// The commit's judgement of the bundle: its error count, its warnings with the verification's merged in,
    /// and the refusals, counting only the warnings the request hasn't acknowledged.
    /// </summary>
    private static Judged Judge(
        BindEngine engine,
        MatterSession session,
        Func<IMatterSession, IUndoQuery?> undo,
        FinaliseCommitRequest r,
        bool rehash
    )
    {
        var view = ViewHandlers.Read(session, undo, out _);
        var bundle = view.Bundle(r.BundleId);
        var record = ExportPreview(engine, session, view, bundle, rehash);
        var warnings = BundleValidation.Of(
                view,
                bundle,
                ValidationInputsFor(engine, view, bundle, r.Note, record)
            )
            .Issues;
        // Every error blocks, while warnings block only when unacknowledged. Verification warnings
        // join the warning list, so they need acknowledging too.
        var errors = warnings.Count(i => i.Severity == ValidationIssueSeverity.Error);
        var issues = warnings
            .Where(i => i.Severity == ValidationIssueSeverity.Warning)
            .Concat(record?.Result.Verification.Warnings?.Select(VerificationMerge.AsIssue) ?? [])
            .ToList();
        // Acknowledgements match by WarningKey, so a warning counts as acknowledged only if its
        // key, entry and every parameter text are unchanged.
        var holding = (r.Acknowledged ?? [])
            .Select(WarningKey)
            .ToHashSet(StringComparer.Ordinal);
        return new(
            view,
            bundle,
            record,
            issues,
            FinaliseVerdict.Refusals(
                bundle.State,
                view.HitCount(view.PendingInReach(bundle)) + view.RederivingInReach(bundle).Count,
                errors,
                record?.Result.Verification,
                issues.Count(w => !holding.Contains(WarningKey(w)))
            )
        );
    }

    /// <summary>
    /// The identifiers this final assigns: one per series value the numbering gives an entry with a document,
    /// skipping values the bundle already holds, numbered on from the matter's existing identifiers.
    /// </summary>
    private static List<AssignedIdentifier> IssueIdentifiers(
        ViewMatter view,
        ViewBundle bundle,
        NumberingDto numbering,
        int number
    )
    {
        // Only this bundle's existing series values count as taken. Add in the condition also
        // skips a value the numbering yields twice in this run.
        var taken = view
            .AssignedIdentifiers.Where(a => a.BundleId == bundle.Id)
            .Select(a => (a.SeriesId, a.Value))
            .ToHashSet();
        var entries = bundle.Entries.ToDictionary(e => e.Id);
        // This counts every identifier in the matter, not just this bundle's. For bundle b1, final
        // 3, with 5 identifiers already in the matter, the first id issued is "ai-b1-3-6" and the
        // next is "ai-b1-3-7".
        var inBundle = view.AssignedIdentifiers.Count;
        var issued = new List<AssignedIdentifier>();
        // Entries without a document get no identifier, and an entry with no known version is
        // recorded at version 1.
        foreach (var (entryId, series, value) in view.IdentifiersOf(bundle, numbering))
            if (
                entries.TryGetValue(entryId, out var entry)
                && entry.DocumentId is not null
                && taken.Add((series, value))
            )
                issued.Add(
                    new AssignedIdentifier
                    {
                        Id = $"ai-{bundle.Id}-{number}-{inBundle + issued.Count + 1}",
                        SeriesId = series,
                        Value = value,
                        DocumentId = entry.DocumentId,
                        SourceVersion = view.VersionOf(entry) ?? 1,
                        BundleId = bundle.Id,
                        FinalNumber = number,
                        Status = IdentifierStatus.Assigned,
                    }
                );
        return issued;
    }

    /// <summary>
    /// The snapshot written for the final: a copy of the load with the bundle's document entries pinned at the
    /// version they used, the final appended, the bundle finalised, the new identifiers added, and the
    /// operations, marks and records cleared.
    /// </summary>
    private static JsonObject SnapshotLoad(
        JsonObject load,
        string id,
        ViewMatter view,
        Final final,
        IReadOnlyList<AssignedIdentifier> issued
    )
    {
        // The snapshot is edited on a deep copy so the observed load stays unchanged. Single
        // throws unless exactly one bundle has this id.
        var l = load.DeepClone().AsObject();
        var bundle = l.Objects("bundles").Single(b => b.Str("id") == id);
        var lits = view.Bundle(id).Entries.ToDictionary(e => e.Id);
        foreach (var p in Tree.EntriesOf(bundle["root"]!.AsObject()))
            if (p.Str("documentId") is not null && lits.TryGetValue(p.Str("id")!, out var lit))
            {
                p["sourceVersion"] = view.VersionOf(lit);
                p["pinned"] = true;
            }
        bundle.Items("finals").Add(JsonSerializer.SerializeToNode(final, SnapshotJson.Options));
        bundle["state"] = "finalised";
        bundle.Remove("revisionKind");
        foreach (var a in issued)
            l.Items("assignedIdentifiers").Add(JsonSerializer.SerializeToNode(a, SnapshotJson.Options));
        l["operations"] = new JsonArray();
        l["marks"] = new JsonArray();
        l["records"] = new JsonArray();
        return l;
    }

    /// <summary>
    /// The bundle's rule pack and, when it was customised from a shared pack, that shared pack too.
    /// </summary>
    private static IEnumerable<JsonObject> CompletionEntities(JsonObject m, JsonObject bundle)
    {
        var pack = m.PackOf(bundle);
        yield return pack;
        // A customised pack whose shared pack is missing yields only the bundle's own pack.
        if (pack["customisedFrom"].Str("id") is { } library)
            if (m.Objects("rulePacks").FirstOrDefault(p => p.Str("id") == library) is { } shared)
                yield return shared;
    }

    /// Whether a stored operation touched the bundle: a bundle-scoped one of its own, or another whose
    /// made list names it.
    private static bool IsAbsorbed(OpRow row, string id) =>
        row.Scope == "bundle"
            ? row.BundleId == id
            : row.Made is { } made
                && JsonNode.Parse(made) is JsonArray array
                && array.Any(i => (string?)i == id);

    /// Records the final in one transaction and builds its result, shared by the commit's immediate path and its job.
    private static FinaliseResultDto Result(
        BindEngine engine,
        MatterSession session,
        ViewMatter view,
        ViewBundle bundle,
        GenerateRecord preview,
        string filename,
        IReadOnlyList<FinalOutput> outputs,
        string? note,
        IReadOnlyList<ValidationIssueDto> acknowledged
    )
    {
        var packOf = view.PackOf(bundle);
        var numbering = view.NumberingOf(bundle);
        // The first final of a bundle is number 1. This matches the number the commit put in the
        // output name and the job row.
        var number = (bundle.Latest?.Number ?? 0) + 1;
        var at = MatterJson.IsoNow(engine.Clock.UtcNow);
        var actor = engine.Options.Actor;
        // One past the highest transaction id any operation's history or any final carries.
        var tx =
            view
                .Ops.SelectMany(o => o.History)
                .Select(h => h.TxId ?? 0)
                .Concat(view.Bundles.SelectMany(b => b.Finals).Select(f => f.TxId ?? 0))
                .Prepend(0)
                .Max()
            + 1;
        // The record's manifest stands in for any output kind the cut didn't produce.
        var records = preview.Result.Manifest.Outputs.Where(o => o.Kind != OutputKind.Cover).ToLookup(o => o.Kind);
        var cuts = outputs.ToLookup(o => o.Kind);

        IEnumerable<FinalOutput> OutputsOf(OutputKind kind)
        {
            if (kind == OutputKind.Cover)
                return
                [
                    new FinalOutput
                    {
                        Kind = kind,
                        FileName = filename + " - " + ViewJson.Name(kind) + ".pdf",
                        Sha256 = preview.Result.Sha256,
                    },
                ];
            // A kind the cut didn't produce takes the record's files under the final's file name.
            // A kind found in neither yields no output.
            if (!cuts.Contains(kind))
                return records[kind]
                    .Select(o => new FinalOutput
                    {
                        Kind = kind,
                        FileName = filename + " - " + ViewJson.Name(kind) + ".pdf",
                        Sha256 = o.Sha256,
                    });
            return cuts[kind];
        }

        // The preview view decides which output kinds the final lists and in what order.
        var finalOutputs = FinalisePreviewView.OutputsFor(view, bundle).SelectMany(OutputsOf).ToList();
        // The matter as it stands, without its marks.
        var observed = DumpLoad.Assemble(e =>
            e == SnapshotEntities.Mark ? Array.Empty<SnapshotRow>() : session.Snapshot.Rows(e)
        );

        var final = new Final
        {
            Number = number,
            FinalisedAt = at,
            FinalisedBy = actor,
            Note = note,
            PageCount = numbering.TotalPages,
            CoverPages = numbering.CoverPages,
            AppliedOperationIds = view.Ops.Where(o => view.State(o) == OperationState.Applied)
                .Select(o => o.Id)
                .ToList(),
            // Every document the print set uses at the version it used, each hashed version once.
            ContentHashes = bundle
                .Entries.Select(e => (e, version: view.VersionOf(e)))
                .Select(x => (
                    key: $"{x.e.DocumentId}@{x.version}",
                    sha: view.Doc(x.e.DocumentId!)?.Versions.FirstOrDefault(d => d.Version == x.version)?.Sha256
                ))
                .Where(x => x.sha is not null)
                .DistinctBy(x => x.key)
                .ToDictionary(x => x.key, x => x.sha!),
            AudienceId = bundle.AudienceId,
            AudienceName = view.AudienceName(bundle.AudienceId),
            AudienceList = view.AudienceList.Id + "@" + view.AudienceList.Version,
            RedactionSetIds = view
                .RedactionSets.Where(s => view.AppliesSet(bundle.AudienceId, s.Id))
                .Select(s => s.Id)
                .ToList(),
            RulePackVersion = packOf.Version,
            RulePack = CustomiseRulePack.Finalised(packOf),
            FileNamePattern = packOf.ChangePolicy.FileNamePattern ?? "{nn}_{title}",
            OcrTextLayer = packOf.OcrTextLayer,
            SeriesNames = packOf.IdentifierSeries.ToDictionary(s => s.Id, s => s.Name),
            TemplateVersions = GenerateJob.TemplateVersions(packOf),
            NumberingSnapshot = numbering
                .Rows.Select(r => new NumberingSnapshotRow
                {
                    EntryId = r.EntryId,
                    Label = r.Label,
                    PageCount = r.PageCount,
                    Excluded = r.Status == NumberingRowStatus.Excluded ? true : null,
                })
                .ToList(),
            Outputs = finalOutputs,
            Details = DetailsView.ShownOf(view, bundle),
            TxId = tx,
            Verification = preview.Result.Verification,
            AcknowledgedWarnings = acknowledged.Count > 0 ? acknowledged : null,
        };
        // Identifiers are worked out from the view before the transaction, so the snapshot and the
        // base rows get the same list.
        var issued = IssueIdentifiers(view, bundle, numbering, number);
        session.Transact(() =>
        {
            session.Log.PutTx(tx, "finalise", at);
            var load = SnapshotLoad(observed, bundle.Id, view, final, issued);
            OperationEngine.WriteSnapshot(session.Snapshot, load);
            // The base is rebuilt from the rows as they stood before this write. Then the
            // finalised bundle, the new identifiers and the rule packs are laid over it.
            var assembled = DumpLoad.Assemble(e => session.Snapshot.BaseRows(e));
            var bundles = assembled.Items("bundles");
            // The finalised bundle replaces its base row where it sits, or is added when it has none.
            var stored = load.Objects("bundles").Single(b => b.Str("id") == bundle.Id).DeepClone();
            // Replacing in place keeps the bundle's position among the base rows.
            var index = bundles.OfType<JsonObject>().ToList().FindIndex(b => b.Str("id") == bundle.Id);
            if (index < 0)
                bundles.Add(stored);
            else
                bundles[index] = stored;
            foreach (var a in issued)
                assembled.Items("assignedIdentifiers").Add(JsonSerializer.SerializeToNode(a, SnapshotJson.Options));
            foreach (var pack in CompletionEntities(load, stored.AsObject()))
                PackRepair.Put(assembled, pack);
            // The base is cleared first so that Split leaves no stale row behind.
            session.Snapshot.ClearBase();
            DumpLoad.Split(assembled, (entity, id, parent, idx, json, owner) =>
                session.Snapshot.PutBase(entity, id, parent, idx, json, owner));
            // Absorbed operations are marked baked, so this filter skips them at any later final.
            foreach (var o in session.Log.Ops().Where(o => !o.Baked && o.State == "applied" && IsAbsorbed(o, bundle.Id)))
                session.Log.PutOp(o with { Baked = true });
            return 0;
        });
        // The change is announced only after the transaction has returned.
        engine.Changes.Announce(
            MatterChanges.Of(
                (int)session.Revision,
                Array.Empty<OpRow>(),
                [MatterChangeKind.Finals, MatterChangeKind.Bundles],
                [bundle.Id]
            )
        );
        return new FinaliseResultDto
        {
            BundleId = bundle.Id,
            FinalNumber = number,
            Outputs = finalOutputs
                .Select(o => new FinaliseResultOutputDto
                {
                    Kind = o.Kind,
                    FileName = o.FileName,
                    Sha256 = o.Sha256,
                    Pages = final.PageCount,
                })
                .ToList(),
            Identifiers = [.. issued.Select(a => new IdentifierRowDto
            {
                SeriesName = final.SeriesNames?.GetValueOrDefault(a.SeriesId) ?? a.SeriesId,
                Value = a.Value,
                Sub = a.Sub,
                Title = view.Doc(a.DocumentId)?.Title ?? "",
                Status = a.Status,
                StatusNote = a.StatusNote,
            })],
            By = actor,
            At = at,
            Note = note,
        };
    }

    /// <summary>The three handlers: the preview, the report on its own, and the commit.</summary>
    public static void Register(
        BindEngine engine,
        Func<IMatterSession, IUndoQuery?> undo)
    {
        engine.Router.HandleInMatter<FinalisePreviewRequest, FinalisePreviewDto>(
                "finalise.preview",
                (session, r, _, _) =>
                {
                    var view = ViewHandlers.Read(session, undo, out _);
                    var bundle = view.Bundle(r.BundleId);
                    var record = ExportPreview(engine, (MatterSession)session, view, bundle);
                    return FinalisePreviewView.Of(
                        view,
                        bundle,
                        ValidationInputsFor(engine, view, bundle, r.Note, record),
                        record?.Result.Verification
                    );
                }
            );
        engine.Router.HandleInMatter<BundleValidateRequest, ValidationReportDto>(
                "bundle.validate",
                (session, r, _, _) =>
                {
                    var view = ViewHandlers.Read(session, undo, out _);
                    var bundle = view.Bundle(r.BundleId);
                    return BundleValidation.Of(
                        view,
                        bundle,
                        ValidationInputsFor(
                            engine,
                            view,
                            bundle,
                            null,
                            ExportPreview(engine, (MatterSession)session, view, bundle)
                        )
                    );
                }
            );
        engine.Router.HandleInMatter<FinaliseCommitRequest, FinaliseCommitDto>(
                "finalise.commit",
                (session, r, _, _) =>
            {
                var s = (MatterSession)session;
                // Read-only and unsaved matters are refused before judging, so no rehash or file
                // deletion happens for them.
                if (s.ReadOnly)
                    return Refused(new RefusalDto { ReasonKey = "readOnlyMatter" });
                if (s.Location is null)
                    return Refused(new RefusalDto { ReasonKey = "matterNotSaved" });
                // Only the commit rehashes. The preview and the report check only that the files
                // exist.
                var judged = Judge(engine, s, undo, r, rehash: true);
                // All the refusals at once — the edge's contract is the full list, not the first encountered.
                if (judged.Refusals.Count > 0)
                    return Refused([.. judged.Refusals]);
                var jobId = engine.NextJobId();
                var outputName =
                    $"{judged.View.Name} - {judged.Bundle.Name} - Final {(judged.Bundle.Latest?.Number ?? 0) + 1}";
                var (files, load) = PolicyOutputs.PagesOf(judged.View, judged.Bundle, outputName);
                // The job counts at least one unit, even when the numbering has no pages.
                var units = Math.Max(1, judged.View.NumberingOf(judged.Bundle).TotalPages);
                var job = BackgroundJobs.Row(
                    jobId,
                    JobKind.Finalise,
                    new Dictionary<string, object?>
                    {
                        ["number"] = (judged.Bundle.Latest?.Number ?? 0) + 1,
                        ["bundle"] = judged.Bundle.Name,
                    },
                    units,
                    judged.Bundle.Id);
                if (files.Count == 0 && load is null)
                {
                    // Nothing to cut: the final is recorded at once and the job completes without a worker.
                    var result = Result(engine, s, judged.View, judged.Bundle, judged.Record!, outputName, [], r.Note, judged.Warnings);
                    // The job is registered with no worker and completes at once with the recorded
                    // result.
                    engine.Active.Add(s, job, null);
                    engine.Changes.FinishAsync("job.completed", jobId, new JobCompletedDto { JobId = jobId, Result = result });
                }
                else
                    engine.RunningJobs.Start(
                        s,
                        jobId,
                        job,
                        ct => FinaliseCommitAsync(
                            engine,
                            s,
                            undo,
                            r,
                            judged.Record!,
                            outputName,
                            files,
                            load,
                            jobId,
                            ct));
                return new FinaliseCommitJobIdDto { JobId = jobId };
            }
        );
    }

    private sealed record Judged(
        ViewMatter View,
        ViewBundle Bundle,
        GenerateRecord? Record,
        List<ValidationIssueDto> Warnings,
        IReadOnlyList<RefusalDto> Refusals
    );
}
