/*
 * Assembles a read-only preview of what finalising a bundle would publish: the next final number,
 * the index rows, which redaction sets apply to the audience, the outputs, the excluded entries
 * and any unresolved operations. Of gathers these from ViewMatter queries and BundleValidation,
 * then derives a Blocked flag from them. OutputsFor and Added choose the outputs from the rule
 * pack's change policy and from whether a previous final exists.
 */
using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views;

/// <summary>
/// The finalise preview — what the bundle would publish right now. It is a query over the
/// current state; nothing re‑runs, nothing is stored.
/// </summary>
internal static class FinalisePreviewView
{
    public static FinalisePreviewDto Of(ViewMatter view, ViewBundle bundle, ValidationInputs inputs, VerificationDto? current)
    {
        RulePack pack = view.PackOf(bundle);
        // The bundle's numbering is reused with its Revision replaced by the view's own revision.
        NumberingDto numbering = view.NumberingOf(bundle) with { Revision = view.Revision };
        Final? latest = bundle.Latest;

        var validation = BundleValidation.Of(view, bundle, inputs);
        // Pending operations are deduplicated by the id of their first segment, so each segment
        // yields at most one card.
        var pendingLeft = view.PendingInReach(bundle, null)
            .DistinctBy(o => view.SegmentsOf(o)[0].Id)
            .Select(o => ChangeItem(view, o)).ToList();

        // Splits the redaction sets into applied (true) and not applied (false) for the bundle's
        // audience, keyed to set names.
        ILookup<bool, string> sets = view.RedactionSets.ToLookup(s => view.AppliesSet(bundle.AudienceId, s.Id), view.SetName);
        // FinalNumber is 1 when nothing was finalised yet; after final 3 it is 4. Changes appear
        // only for a delivered bundle with a previous final.
        var preview = new FinalisePreviewDto
        {
            BundleId = bundle.Id,
            FinalNumber = (latest?.Number ?? 0) + 1,
            Numbering = numbering,
            Index = IndexOf(numbering),
            Audience = new FinalisePreviewAudienceDto { Id = bundle.AudienceId, Name = view.AudienceName(bundle.AudienceId) },
            SetsApplied = new List<string>(sets[true]),
            SetsNotApplied = new List<string>(sets[false]),
            Verification = current,
            PendingLeft = pendingLeft,
            Validation = validation,
            Outputs = OutputsFor(view, bundle),
            Changes = latest is not null && bundle.State == BundleState.Delivered ? ChangesView.Of(view, bundle, latest.Number) : null,
            SupplementSeriesStart = latest is not null && pack.ChangePolicy.Continuations == ChangePolicyContinuations.Separate && pack.IdentifierSeries.Count > 1 ? Lornetec.Bind.Engine.Views.Numbering.Identifiers.FormatIdentifier(pack.IdentifierSeries[1].Pattern, 1, null) : null,
            PageLimit = inputs.PageLimit,
            NotSearchable = BundleValidation.NotSearchableOf(view, bundle, inputs),
            Excluded = new List<FinalisePreviewExcludedDto>(bundle.Entries.Where(e => e.State == EntryState.Excluded).Select(e => new FinalisePreviewExcludedDto
            {
                EntryId = e.Id,
                Title = view.EntryTitle(e),
                Reason = e.ExcludedReason is { } reason ? ViewJson.Name(reason) : null,
            })),
        };
        // Finalising is blocked by any pending operation left, any rederivation in reach, a
        // verification that is missing or not run, or any validation issue of error severity.
        preview.Blocked = pendingLeft.Count > 0
            || view.RederivingInReach(bundle).Count > 0
            || current is null or { Status: VerificationStatus.NotRun }
            || validation.Issues.Any(i => i.Severity == ValidationIssueSeverity.Errors);
        return preview;
    }

    /// <summary>The index preview: the numbered rows bar excluded and withheld ones; withdrawn rows are struck.</summary>
    public static IReadOnlyList<IndexRowDto> IndexOf(NumberingDto numbering) =>
        new List<IndexRowDto>(numbering.Rows
            .Where(r => r.Status is not (NumberingRowStatus.Excluded or NumberingRowStatus.Withheld))
            .Select(r => new IndexRowDto
            {
                EntryId = r.EntryId, Title = r.Title, Label = r.Label, Level = 1,
                Struck = r.Status == NumberingRowStatus.Withdrawn,
                Withdrawn = r.Status == NumberingRowStatus.Withdrawn ? true : null,
            }));

    /// <summary>
    /// revision means a previous final exists; added means that run brings new included pages.
    /// </summary>
    public static IReadOnlyList<OutputKind> OutputsFor(RulePack pack, bool revision, bool added)
    {
        var produced = new List<OutputKind>(pack.ChangePolicy.Outputs.Select(o => ViewJson.Enum<OutputKind>(ViewJson.Name(o))));
        // An IndexUpdate output is preceded by IndexPossibleUpdate unless the policy already lists
        // it.
        IEnumerable<OutputKind> produces = produced.SelectMany(o => o == OutputKind.IndexUpdate && !produced.Contains(OutputKind.IndexPossibleUpdate) ? new[] { OutputKind.IndexPossibleUpdate, o } : new[] { o });

        // A first final, or a reissuing policy, keeps only EmailDrafts from the policy, between
        // OutputPdfs and WordDoc.
        if (!revision || pack.ChangePolicy.Continuations == ChangePolicyContinuations.Reissue) return new List<OutputKind> { OutputKind.OutputPdfs }.Concat(produces.Where(o => o == OutputKind.EmailDrafts)).Append(OutputKind.WordDoc).ToList();
        // A revision keeps all policy outputs but drops ReportPdf and BookmarkPdfs unless entries
        // were added; policy [IndexUpdate, ReportPdf] with nothing added gives [OutputPdfs,
        // IndexPossibleUpdate, IndexUpdate, WordDoc].
        return new List<OutputKind> { OutputKind.OutputPdfs }.Concat(produces.Where(o => added || o is not (OutputKind.ReportPdf or OutputKind.BookmarkPdfs))).Append(OutputKind.WordDoc).ToList();
    }

    public static IReadOnlyList<OutputKind> OutputsFor(ViewMatter view, ViewBundle bundle) =>
        OutputsFor(view.PackOf(bundle), bundle.Latest is not null, Added(view, bundle).Count > 0);

    /// <summary>The entries added in this run (revision only) — none at v1.</summary>
    public static IReadOnlySet<string> Added(ViewMatter view, ViewBundle bundle)
    {
        // Without a previous final the set is empty.
        if (bundle.Latest is null) return new HashSet<string>();
        // Counts as added only an included row that has pages; ids compare ordinally.
        return view.NumberingOf(bundle).Rows.Where(r => r.Status == NumberingRowStatus.Included && r.PageCount > 0)
            .Select(r => r.EntryId)
            .ToHashSet(StringComparer.Ordinal);
    }

    /// <summary>One card of the "left unresolved" list: a pending redaction is labelled with its
    /// criterion, set, document and page; any other pending operation carries its kind and payload.</summary>
    public static ChangeItemDto ChangeItem(ViewMatter view, ViewOp op)
    {
        // An operation that points to an existing mark is shown as a pending redaction.
        if (view.MarkOf(op.MarkId) is { } mark)
        {
            return new ChangeItemDto
            {
                Kind = "pendingRedaction",
                Params = new Dictionary<string, object?>
                {
                    ["criterion"] = mark.Criterion is { } c ? BuiltIns.CriterionLabel(c) : "",
                    ["set"] = view.SetDto(view.MarkValues(mark).SetId).Name,
                    ["doc"] = view.Doc(mark.DocumentId)?.Title ?? "",
                    ["page"] = ViewMatter.PageOf(mark, op) ?? 1,
                },
                OperationId = op.Id,
            };
        }
        // Any other operation carries its kind and a flattened payload.
        return new ChangeItemDto { Kind = "pendingOperation", Params = ParamsOf(op), OperationId = op.Id };
    }

    public static Dictionary<string, object?> ParamsOf(ViewOp op)
    {
        // kind is written first, so a payload key named kind replaces it.
        var p = new Dictionary<string, object?> { ["kind"] = op.Kind };
        foreach (var (key, node) in op.Payload)
        {
            // Payload values that flatten to null are left out.
            if (ValueOf(node) is { } value) p[key] = value;
        }
        return p;
    }

    /// <summary>
    /// Strings stay as they are, booleans become "true" or "false", numbers become doubles and
    /// arrays their element count; objects and nulls give null.
    /// </summary>
    private static object? ValueOf(JsonNode? node) => node switch
    {
        JsonValue v when v.TryGetValue<string>(out var s) => (object)s,
        JsonValue v when v.TryGetValue<bool>(out var b) => b ? "true" : "false",
        JsonValue v when v.TryGetValue<double>(out var n) => n,
        JsonArray arr => arr.Count,
        _ => null,
    };
}
