using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Bridge;
using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Engine.Settings;
using Lornetec.Bind.Types;
using Lornetec.Settings;

namespace Lornetec.Bind.Engine.Views;

/// <summary>
/// The viewer-query wire: every viewer fetch is a handler in MATTER scope that answers
/// from the read model of the open matter, through the typed-DTO channel of the router.
///
/// The read model is a PROJECTION of the session's snapshot and event log, computed per
/// request. The delta tracker behind "this changed" lives in the per-session
/// <see cref="ViewState"/>, created with the session.
/// </summary>
/// <remarks>
/// The CHANGE PREVIEWS, each in MATTER scope like the read queries, each a READ — it names
/// what a change WILL do and writes nothing: `bundle.numberingPreview`,
/// `revision.startPreview`, `revision.discardPreview`, `rulePack.switchPreview`,
/// `rulePack.customisePreview`. <see cref="RegisterPreviews"/> adds them.
/// </remarks>
public static class ViewHandlers
{
    /// <summary>Registers the MATTER-scoped read queries and the catalogue reads.</summary>
    public static void Register(
        BindBridgeRouter router,
        Func<IMatterSession, IUndoQuery>? undo = null,
        // The generate options the page views receive and the audit's verify flag comes
        // from. Null or not yet completed → no verify.
        Task<GenerateOptions>? generate = null,
        // The settings source for the criterion labels and the catalogue reads.
        // Null → an in-memory default.
        BindSettingsStore settings = null,
        // Passed on to the bundle tree and the library views.
        Func<string, int, PrepareChangedEvent>? preparation = null)
    {
        // With this default, each handler can call `undo(s)` without a null check.
        undo ??= NoUndo.For;
        // With no store supplied, catalogue reads answer from an empty in-memory backend, not a
        // shared one.
        settings ??= new BindSettingsStore(BindSettingsSource.From(new InMemorySettingsBackend()));

        router.HandleInMatter<BundleTreeRequest, BundleTreeDto>("bundle.tree",
            (s, r, _, _) => BundleViews.Tree(Read(s, undo, out var state), state.Deltas, r, preparation));
        router.HandleInMatter<object, IReadOnlyList<BundleSummaryDto>>("bundle.list",
            (s, _, _, _) => BundleViews.List(Read(s, undo, out _)));
        router.HandleInMatter<LibraryQueryDto, Page<LibraryDocumentDto>>("library.list",
            (s, r, _, _) => LibraryViews.List(Read(s, undo, out var state), r, preparation));
        router.HandleInMatter<LibraryDocumentRequest, DocumentDetailDto>("library.document",
            (s, r, _, _) => LibraryViews.Detail(Read(s, undo, out var state), r.DocumentId, preparation));
        router.HandleInMatter<HistoryQueryDto, Page<HistoryEntryDto>>("history.list",
            (s, r, _, _) => HistoryView.List(Read(s, undo, out var state), undo(s), r));

        router.HandleInMatter<PageMarksRequest, PageMarksDto>("page.marks",
            (s, r, _, _) => MarkViews.PageMarks(Read(s, undo, out var state), r, generate));
        router.HandleInMatter<PageTextRequest, PageTextDto>("page.text",
            (s, r, _, _) => MarkViews.PageText(Read(s, undo, out var state), r, generate));
        router.HandleInMatter<DocumentMarksRequest, DocumentMarksDto>("document.marks",
            (s, r, _, _) => MarkViews.DocumentMarks(Read(s, undo, out var state), r,
                CriterionLabels(settings)));
        router.HandleInMatter<HitsQueryDto, HitsPageDto>("redaction.hits",
            (s, r, _, _) => MarkViews.Queue(Read(s, undo, out var state), r,
                CriterionLabels(settings)));
        router.HandleInMatter<DecisionGroupsQueryDto, IReadOnlyList<DecisionGroupDto>>("redaction.groups",
            (s, r, _, _) => MarkViews.Groups(Read(s, undo, out var state), r,
                CriterionLabels(settings)));
        router.HandleInMatter<RedactionTrailRequest, MarkTrailDto>("redaction.trail",
            (s, r, _, _) => MarkViews.Trail(Read(s, undo, out _), r.OperationId));

        router.HandleInMatter<BundleDetailsRequest, BundleDetailsViewDto>("bundle.details",
            (s, r, _, _) => { var read = Read(s, undo, out _); return DetailsView.Details(read, read.Bundle(r.BundleId)); });
        router.HandleInMatter<BundleCheckDetailsRequest, DetailsCheckDto>("bundle.checkDetails",
            (s, r, _, _) => { var read = Read(s, undo, out _); return DetailsView.Check(read, read.Bundle(r.BundleId), r.Details); });
        router.HandleInMatter<BundleCompareRequest, ChangesDto>("bundle.compare",
            (s, r, _, _) => { var read = Read(s, undo, out _); return ChangesView.Of(read, read.Bundle(r.BundleId), r.FromFinal); });
        router.HandleInMatter<AuditTargetDto, OutputAuditDto>("audit.get",
            (s, r, _, _) =>
            {
                var read = Read(s, undo, out _);
                // IsCompletedSuccessfully is checked first, so `.Result` never blocks or rethrows.
                // A pending, faulted or cancelled generate task turns verify off.
                return AuditView.Get(read, r, CriterionLabels(settings),
                    generate is { IsCompletedSuccessfully: true }
                        && generate.Result.Verify);
            });

        // The catalogue reads answer the OPEN matter; the `Handle`s among them are
        // host-wide reads that do not depend on which matter is open.
        RegisterCatalogue(router, undo, settings);
    }

    /// <summary>The settings' pattern catalogue ids → display names, so markings name each
    /// criterion the way the catalogue names it. An id no longer in the catalogue passes
    /// through unchanged.</summary>
    internal static Func<string, string> CriterionLabels(BindSettingsStore settings)
    {
        var catalogue = settings.FindPatterns().Catalogue;
        // ToDictionary throws on a duplicate id, so the catalogue's pattern ids must be unique.
        // The index is rebuilt on each call, and the handlers call this per request, so catalogue
        // edits show up on the next fetch.
        var index = catalogue.ToDictionary(p => p.Id, p => p.Name, StringComparer.Ordinal);
        // An unknown id maps to itself: "crit-9" with no catalogue entry is shown as "crit-9".
        return c => index.GetValueOrDefault(c, c);
    }

    /// <summary>THE CATALOGUE READ REGISTRATIONS — rule packs, redaction sets, audiences,
    /// terms, sources and their source-changes (all reads over the OPEN matter), and the
    /// host-wide `Handle`s: the built-in reason codes, the criterion patterns and the rule
    /// packs' policy examples.</summary>
    private static void RegisterCatalogue(
        BindBridgeRouter router,
        Func<IMatterSession, IUndoQuery> undo,
        BindSettingsStore settings)
    {
        router.HandleInMatter<RulePacksListRequest, IReadOnlyList<RulePackDto>>("rulePacks.list",
            (s, _, _, _) =>
            {
                var read = Read(s, undo, out _);
                return CatalogViews.RulePacks(read, settings.RulePackCatalogue(),
                    settings.LibraryNotes(), settings.PolicyDefault("defaultPackId"));
            });
        router.HandleInMatter<object, IReadOnlyList<RedactionSetDto>>("redaction.sets",
            (s, _, _, _) => CatalogViews.Sets(Read(s, undo, out _)));
        router.HandleInMatter<object, AudienceListDto>("redaction.audiences",
            (s, _, _, _) => CatalogViews.Audiences(Read(s, undo, out _)));
        router.HandleInMatter<object, IReadOnlyList<MatterTermDto>>("matterTerms.list",
            (s, _, _, _) => CatalogViews.Terms(Read(s, undo, out _)));
        router.HandleInMatter<object, IReadOnlyList<DocumentSourceDto>>("sources.list",
            (s, _, _, _) => CatalogViews.Sources(Read(s, undo, out _)));
        router.HandleInMatter<object, IReadOnlyList<SourceCheckGroupDto>>("sources.changes",
            (s, _, _, _) => CatalogViews.SourceChanges(Read(s, undo, out _)));
        // The reason codes are fixed built-ins, so no matter or settings are read.
        router.Handle<object, IReadOnlyList<ReasonCodeDto>>("redaction.reasonCodes",
            (_, _, _) => Task.FromResult<IReadOnlyList<ReasonCodeDto>>(BuiltIns.ReasonCodes));
        // The host-wide part: the pack's criterion patterns. Sync work, but the handler
        // contract is async — hence FromResult.
        router.Handle<object, IReadOnlyList<PatternDto>>("redaction.patterns",
            (_, _, _) => Task.FromResult<IReadOnlyList<PatternDto>>(settings.FindPatterns().Catalogue));
        // The rule-pack picker's examples (host-wide, like `redaction.patterns`), read from
        // the request's `rulePack` object; no matter opened.
        router.Handle<JsonObject, IReadOnlyDictionary<string, IReadOnlyList<ChangeItemDto>>>(
            "rulePacks.policyExamples",
            (req, _, _) => Task.FromResult(RevisionPreviews.PolicyExamples(req["rulePack"].AsObject())));
    }

    /// <summary>REGISTERS the change previews: each in MATTER scope like the queries, each a
    /// READ over the governed views.</summary>
    internal static void RegisterPreviews(
        BindBridgeRouter router, Func<IMatterSession, OperationEngine> ops)
    {
        router.HandleInMatter<BundleNumberingPreviewRequest, NumberingDto>(
            "bundle.numberingPreview",
            (s, r, _, _) => NumberingPreview.Preview(Read(s, ops, out _), ops(s), r));
        router.HandleInMatter<RevisionStartPreviewRequest, StartRevisionPreviewDto>(
            "revision.startPreview",
            (s, r, _, _) => RevisionPreviews.Start(Read(s, ops, out _), ops(s), r));
        router.HandleInMatter<RevisionDiscardPreviewRequest, DiscardPreviewDto>(
            "revision.discardPreview",
            (s, r, _, _) => RevisionPreviews.Discard(Read(s, ops, out _), ops(s), r.BundleId));
        router.HandleInMatter<RulePackSwitchPreviewRequest, RulePackSwitchPreviewDto>(
            "rulePack.switchPreview",
            (s, r, _, _) => RulePackSwitch.Preview(Read(s, ops, out _), ops(s), r));
        router.HandleInMatter<RulePackCustomisePreviewRequest, RulePackSwitchPreviewDto>(
            "rulePack.customisePreview",
            (s, r, _, _) => RulePackSwitch.CustomisePreview(Read(s, ops, out _), ops(s), r));
    }

    /// <summary>THE SHARED READ PIPE: reads through the concrete <see cref="MatterSession"/>
    /// (any other session answers `notImplemented`), attaches the session's
    /// <see cref="ViewState"/>, fixes the numbering as it stood at the last bake once per
    /// session, and resolves each cover from the latest generate record merged with the
    /// session's preview covers.</summary>
    internal static ViewMatter Read(
        IMatterSession session, Func<IMatterSession, IUndoQuery> undo, out ViewState state)
    {
        // Only the concrete session exposes the snapshot, log and revision the projection needs,
        // so any other session type is answered with `notImplemented` rather than a partial view.
        if (session is not MatterSession m) throw new BindQueryException("notImplemented");
        // GetValue creates the state once per session key, so every handler on the same session
        // shares one delta tracker and one kept numbering.
        state = _views.GetValue(session, _ => new ViewState());
        // `??=` computes the kept numbering on the session's first read only. Later reads,
        // including ones after a new bake, reuse that map for the session's lifetime.
        var keptNumbering = state.Kept ??= ViewMatter.FinalNumberingAtBake(ViewMatter.ReadBase(m.Snapshot));
        // This is the live concurrent dictionary, not a copy, so the cover lambda sees entries
        // that previews add after this line.
        var covers = state.PreviewCovers;
        return ViewMatter.Read(
            m.Snapshot, m.Log, m.Revision, keptNumbering,
            viewLog: () => undo(session) as IViewLog,
            coverFor: id => JustBake(GenerateRecords.Latest(m, id)?.FrontMatter, covers.GetValueOrDefault(id)));
    }

    /// <summary>The cover to show: the preview measurement wins, unless there is none or
    /// the baked record covers the same slot — then the baked record stands.</summary>
    private static Numbering.MeasuredFrontMatter JustBake(
        Numbering.MeasuredFrontMatter baked, Numbering.MeasuredFrontMatter preview)
        => preview is not null && (baked is null || Slot(baked.Key) != Slot(preview.Key)) ? preview : baked;

    /// <summary>A cover's slot — the part of its key before the first `/`.</summary>
    private static string Slot(string key) => key[..Math.Max(0, key.IndexOf('/', StringComparison.Ordinal))];

    /// <summary>PER-SESSION viewer state, attached to the session through a conditional
    /// weak table so it lives exactly as long as the session:
    /// <list type="bullet">
    /// <item><description><see cref="Deltas"/>, the change memory the bundle tree reads.</description></listitem>
    /// <item><description><see cref="Kept"/>, the bundle → numbering map as it stood at the
    /// last bake, filled on the session's first read.</description></listitem>
    /// <item><description><see cref="PreviewCovers"/>, the bundle → cover measurements left
    /// by previews, consulted when resolving a cover.</description></listitem>
    /// </list></summary>
    internal sealed class ViewState
    {
        public DeltaTracker Deltas { get; } = new();
        public IReadOnlyDictionary<string, NumberingDto> Kept { get; set; }
        public System.Collections.Concurrent.ConcurrentDictionary<string, Numbering.MeasuredFrontMatter>
            PreviewCovers { get; } = new();
    }

    /// <summary>
    /// The keys are held weakly, so an entry goes away with its session and nothing here keeps a
    /// closed session alive.
    /// </summary>
    private static readonly ConditionalWeakTable<IMatterSession, ViewState> _views = new();
}
