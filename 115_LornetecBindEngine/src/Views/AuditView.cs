/*
 * Builds the audit record of a final output in one of two ways. If the target is an export whose
 * record carries frozen inputs, the bundle, final and rule pack are rebuilt from those inputs.
 * Otherwise the bundle's current final is used, together with every export made from it. Either
 * way, Target resolves the record, bundle and final, and Current assembles the DTO. Sources,
 * Redactions, Status and History then filter view.Ops using two sets: the documents that received
 * numbered pages, and the ids of the operations the final applied. A verification report stored on
 * the final is used as is; otherwise a never-run report is built, and it is passed through
 * ExportViews.Unchecked unless verify is true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views;

/// <summary>
/// The audit record of a final output. It covers who added each source and from which
/// version, and what was redacted, where, and who decided. It also covers how the output
/// was numbered, the manifest, who finalised it and when, and the exports made from it.
/// An audit target names whose record to read: a finalise, or an export (which output it
/// carried, by whom and when).
/// </summary>
internal static class AuditView
{
    public static OutputAuditDto Get(ViewMatter view, AuditTargetDto target,
        Func<string, string> criterionLabel, bool verify = false)
    {
        // For a finalise target the record is null, so only export targets can take the frozen
        // path.
        var (record, bundle, final) = Target(view, target);
        var inputs = record?.Inputs;
        // Frozen inputs take precedence even when the bundle's final still exists, so the current
        // path is never tried for such a record.
        if (inputs != null) return Frozen(view, bundle, record!, inputs, target, criterionLabel, verify);

        // A missing final, such as a finalise number the bundle lacks or an export record whose
        // final number matches none, is reported as notFound.
        final ??= throw new BindQueryException("notFound");
        // Every export made from this final is collected by bundle id and final number, not just
        // the targeted one.
        var exports = view.Records
            .Where(r => r.Kind == MatterRecordKind.Export && r.BundleId == bundle.Id && r.FinalNumber == final.Number)
            .Select(r => ExportAudit(view, r)).ToList();
        return Current(view, bundle, final, view.FinalisedPackOf(bundle, final),
            view.FinalisedNumbering(bundle, final), id => view.Doc(id)?.Title,
            target, exports, criterionLabel, verify);
    }

    /// <summary>The final the target describes. It is rebuilt from the record's frozen inputs
    /// when the record has them, and otherwise it is the bundle's own final.</summary>
    public static Final? Frozen(ViewMatter view, AuditTargetDto target)
    {
        var (record, _, final) = Target(view, target);
        // With frozen inputs the result is a rebuilt final with Number 0, not one of the bundle's
        // own finals.
        return record?.Inputs is { } inputs ? Frozen(record, inputs) : final;
    }

    /// <summary>Whose record to read. An export target finds its export record. The bundle
    /// and the final number come from the finalise target or from that record.</summary>
    static (MatterRecord? Record, ViewBundle Bundle, Final? Final) Target(
        ViewMatter view, AuditTargetDto target)
    {
        var export = target as AuditTargetExportDto;
        // Matching goes through ExportId, so a record without an exportId parameter is matched by
        // its own id.
        var record = export is null ? null : view.Records.FirstOrDefault(r =>
            r.Kind == MatterRecordKind.Export && ExportId(r) == export.ExportId);
        // The bundle id comes from the target for a finalise and from the found record for an
        // export.
        var bundle = view.Bundle(target is AuditTargetFinaliseDto fin ? fin.BundleId : record?.BundleId);
        var number = target is AuditTargetFinaliseDto f ? f.FinalNumber : record?.FinalNumber;
        // With no match, or a null number, final is null, and the caller decides whether that is
        // an error.
        var final = bundle.Finals.FirstOrDefault(i => i.Number == number);
        return (record, bundle, final);
    }

    /// <summary>The output frozen at the record: name, rule pack, entries, document titles
    /// and applied operations. Everything else is read from the current state.</summary>
    static OutputAuditDto Frozen(
        ViewMatter view, ViewBundle bundle, MatterRecord record, MatterRecordInputs inputs,
        AuditTargetDto target, Func<string, string> criterionLabel, bool verify)
    {
        // The copy made by with takes the frozen name, and RulePackId is then assigned on that
        // copy, so the view's bundle row keeps its own values.
        var frozenBundleRow = bundle.Row with { Name = inputs.BundleName };
        frozenBundleRow.RulePackId = inputs.RulePackId;
        var frozenRoot = bundle.Root with { };
        // The frozen entries become the copied root's direct children, each wrapped as a
        // TreeEntry; the original root keeps its own children list.
        frozenRoot.Children = inputs.Entries.Select(e => (TreeNode)new TreeEntry(e)).ToList();
        var frozenBundle = new ViewBundle(frozenBundleRow, frozenRoot);
        // Titles frozen at the record take precedence, and a document absent from that map falls
        // back to its current title.
        Func<string, string?> titleOf = id =>
            id is not null && inputs.DocumentTitles.TryGetValue(id, out var title) ? title : view.Doc(id)?.Title;
        // The exact pack id and version frozen at the record are sought first; if that version is
        // gone, the pack the frozen bundle resolves to now is used.
        var pack = view.RulePacks.FirstOrDefault(p => p.Id == inputs.RulePackId
            && p.Version == inputs.RulePackVersion) ?? view.PackOf(frozenBundle);
        var final = Frozen(record, inputs);
        // The current-path builder is reused with only this record as export, then Final,
        // Numbering and Identifiers are cleared, and recipients and acknowledged warnings are
        // taken from the record.
        return Current(view, frozenBundle, final, pack, view.FinalisedNumbering(frozenBundle, final),
            titleOf, target, [ExportAudit(view, record)], criterionLabel, verify) with
        {
            Final = null, Numbering = null, Identifiers = [],
            Recipients = record.Recipients ?? [],
            AcknowledgedWarnings = record.AcknowledgedWarnings,
        };
    }

    /// <summary>
    /// Every file of the record becomes a single-file output, and TemplateVersions starts empty
    /// because the inputs carry none.
    /// </summary>
    static Final Frozen(MatterRecord record, MatterRecordInputs inputs) => new()
    {
        Number = 0,
        FinalisedAt = record.At, FinalisedBy = record.Actor,
        PageCount = inputs.PageCount,
        AppliedOperationIds = inputs.AppliedOperationIds,
        ContentHashes = inputs.ContentHashes,
        Outputs = record.Files.Select(f => new FinalOutput
            { Kind = OutputKind.SingleFile, FileName = f.Name, Sha256 = f.Sha256 }).ToList(),
        AudienceId = inputs.AudienceId, AudienceList = inputs.AudienceList,
        RedactionSetIds = inputs.RedactionSetIds,
        RulePackVersion = inputs.RulePackVersion,
        TemplateVersions = new Dictionary<string, string>(),
        NumberingSnapshot = inputs.NumberingSnapshot,
    };

    /// <summary>
    /// With verify false the built report is handed to ExportViews.Unchecked instead of being
    /// returned unchanged.
    /// </summary>
    static VerificationDto WhenChecked(bool verify, VerificationDto runnable) =>
        verify ? runnable : ExportViews.Unchecked(runnable);

    static OutputAuditDto Current(ViewMatter view, ViewBundle bundle, Final final,
        RulePack pack, NumberingDto numbering, Func<string, string?> titleOf,
        AuditTargetDto target, IReadOnlyList<AuditExportDto> exports, Func<string, string> criterionLabel,
        bool verify)
    {
        // The lookups below scan these entries linearly; if two entries share a document, the
        // first one found is used.
        var entries = bundle.Entries;
        // Only rows with a non-empty label and at least one page count as output. A row with an
        // empty label or a page count of 0 is left out of sources, output documents and the
        // text-layer counts.
        var markingStamp = numbering.Rows.Where(r => r.Label.Length > 0 && r.PageCount > 0).ToList();
        // Rows whose entry is missing or has a null document id drop out through OfType.
        var outputDocs = markingStamp.Select(r => entries.FirstOrDefault(e => e.Id == r.EntryId)?.DocumentId)
            .OfType<string>().ToHashSet(StringComparer.Ordinal);
        // These applied operation ids decide the redaction status and also let history entries
        // after the finalise time through.
        var frozen = final.AppliedOperationIds.ToHashSet(StringComparer.Ordinal);
        var redactions = Redactions(view, final, frozen, outputDocs,
            documentId => entries.FirstOrDefault(e => e.DocumentId == documentId),
            titleOf, criterionLabel);
        // NumberAndMark counts as applied, so a withdrawn redaction that remains in the output
        // still adds to MarksRemoved.
        var applied = redactions.Where(r =>
            r.Status is AuditRedactionStatus.Applied or AuditRedactionStatus.NumberAndMark).ToList();
        var sources = Sources(view, markingStamp, id => entries.FirstOrDefault(e => e.Id == id));
        // Pages whose document still has the Original OCR state are summed, and a row whose entry
        // or document is missing contributes nothing.
        var withoutText = markingStamp.Where(r =>
            view.Doc(entries.FirstOrDefault(e => e.Id == r.EntryId)?.DocumentId)?.Ocr == OcrState.Original)
            .Sum(r => r.PageCount);
        // The final's own text-layer policy overrides the pack's.
        var textLayerPolicy = final.OcrTextLayer ?? pack.OcrTextLayer;
        var appliedSets = final.RedactionSetIds.ToHashSet(StringComparer.Ordinal);

        // Worked example: with 40 total pages of which 12 lack text, OwnText is 28, and OcrLayer
        // is 12 under WhereMissing or 0 under any other policy. An identifier's series name comes
        // from the final's frozen names, then from the pack, then from the raw series id.
        return new OutputAuditDto
        {
            Target = target, BundleName = bundle.Name,
            Final = new OutputAuditFinalDto { Number = final.Number, By = final.FinalisedBy,
                At = final.FinalisedAt, Note = final.Note, Pages = final.PageCount,
                AcknowledgedWarnings = final.AcknowledgedWarnings },
            Manifest = new ManifestDto
            {
                Operations = new ManifestOperationsDto
                    { Count = final.AppliedOperationIds.Count,
                      Sha256 = GenerateJob.OperationsHash(final.AppliedOperationIds) },
                RulePack = final.RulePack ?? new FinalisedRulePack
                    { Id = pack.Id, Name = pack.Name, Version = final.RulePackVersion },
                Templates = final.TemplateVersions,
                RedactionSets = new ManifestRedactionSetsDto
                {
                    Applied = view.RedactionSets.Where(s => appliedSets.Contains(s.Id))
                        .Select(s => view.SetName(s)).ToList(),
                    NotApplied = view.RedactionSets.Where(s => !appliedSets.Contains(s.Id))
                        .Select(s => view.SetName(s)).ToList(),
                },
                Audience = new ManifestAudienceDto { Id = final.AudienceId,
                    Name = final.AudienceName ?? view.AudienceName(final.AudienceId) },
                AudienceList = final.AudienceList,
                Components = GenerateJob.Components,
                Outputs = final.Outputs.Select(o => new ManifestOutputDto
                    { Kind = o.Kind, FileName = o.FileName, Sha256 = o.Sha256,
                      Pages = final.PageCount }).ToList(),
            },
            Sources = sources,
            Redactions = redactions,
            Verification = final.Verification ?? WhenChecked(verify, new()
            {
                Status = VerificationStatus.NeverRun, MarksRemoved = applied.Count,
                CheckByEye = [], Failures = [],
                Documents = sources.Select(s => new VerificationDocumentDto
                {
                    EntryId = s.EntryId, DocumentTitle = s.Title,
                    MarksRemoved = applied.Count(r => r.DocumentId == s.DocumentId),
                    Status = VerificationDocumentStatus.Unverified,
                }).ToList(),
            }),
            TextLayer = new TextLayerDto { Policy = textLayerPolicy, Pages = numbering.TotalPages,
                OwnText = numbering.TotalPages - withoutText,
                OcrLayer = textLayerPolicy == TextLayerPolicy.WhereMissing ? withoutText : 0,
                NotSearchable = [], Overrides = [] },
            Numbering = numbering.Rows,
            Identifiers = view.AssignedIdentifiers.Where(a => a.BundleId == bundle.Id).Select(a =>
                new IdentifierRowDto { SeriesName = final.SeriesNames?.GetValueOrDefault(a.SeriesId)
                    ?? pack.IdentifierSeries.FirstOrDefault(s => s.Id == a.SeriesId)?.Name ?? a.SeriesId,
                    Value = a.Value, Sub = a.Sub, Title = titleOf(a.DocumentId) ?? "", Status = a.Status,
                    StatusNote = a.StatusNote }).ToList(),
            Exports = exports,
            History = History(view, bundle, final, frozen, outputDocs),
        };
    }

    /// <summary>Each numbered entry's source version and checksum, and who added it and when.
    /// This comes from the addEntries operation that brought the document in, or else from
    /// the matter's first addSource.</summary>
    static List<AuditSourceDto> Sources(ViewMatter view, IReadOnlyList<NumberingRowDto> output, Func<string, Entry?> entryById)
    {
        // The first history entry of the matter's first addSource operation serves when no
        // addEntries operation names the document.
        var fallback = FirstHistory(view.Ops.FirstOrDefault(o => o.Kind == "addSource"));
        return
        [
            .. output.SelectMany(IEnumerable<AuditSourceDto> (r) =>
            {
                // A numbering row whose entry or document cannot be found yields no source row
                // instead of failing.
                if (entryById(r.EntryId) is not { } entry || view.Doc(entry.DocumentId) is not { } document)
                    return [];
                // The version is the entry's pinned one, else the document's adopted one; if no
                // version matches, the first listed version is used.
                var version = document.Versions.FirstOrDefault(v => v.Version
                    == (entry.SourceVersion ?? document.AdoptedVersion)) ?? document.Versions[0];
                // The first addEntries operation whose documentIds array contains this document
                // supplies who added it and when, through its first history entry.
                var adoption = FirstHistory(view.Ops.FirstOrDefault(o =>
                    o.Kind == "addEntries" && o.Payload!["documentIds"] is JsonArray ids
                    && ids.Any(i => (string?)i == document.Id)))
                    ?? fallback;
                return
                [
                    new AuditSourceDto
                    {
                        // When neither an addEntries nor an addSource operation is found, AddedBy
                        // and AddedAt become empty strings.
                        EntryId = entry.Id, DocumentId = document.Id, Title = r.Title, Label = r.Label,
                        Source = document.Source, SourceName = view.SourceName(document.SourceId) ?? "",
                        SourceVersion = version.Version, Sha256 = version.Sha256,
                        AddedBy = adoption?.Actor ?? "", AddedAt = adoption?.At ?? "",
                        Unlocked = version.Unlocked is { } u
                            ? new AuditSourceUnlockedDto { Sha256 = u.Sha256, By = u.By, At = u.At }
                            : null,
                        PermissionsRemoved = version.PermissionsRemoved,
                        MissingAtSource = document.MissingAtSource,
                    },
                ];
            }),
        ];
    }

    /// <summary>Every redaction on an output document whose last transition isn't a deletion,
    /// ordered by document title and then page.</summary>
    static List<AuditRedactionDto> Redactions(ViewMatter view, Final final, HashSet<string> frozen,
        HashSet<string> outputDocs, Func<string, Entry?> entryOf,
        Func<string, string?> titleOf, Func<string, string> criterionLabel) =>
    [
        .. view.Ops.Where(o => o.IsRedaction && o.DocumentId is { } d && outputDocs.Contains(d)
            && !(o.History is { } h && h.Count >= 1 && h[^1]?.Transition == HistoryTransition.Deleted))
        .Select(o =>
        {
            // A redaction operation without a mark still yields a row, keyed by the operation id.
            var mark = view.MarkOf(o.MarkId);
            var criterion = mark?.Criterion ?? "";
            // The mark's values as of the final, else its current ones.
            var values = mark is not null ? view.MarkAtFinal(mark, o, final) : null;
            // The set is resolved in this order: the mark's value at the final, then its current
            // value, then the mark's own set, then the matter's default set.
            var set = (mark is not null ? values?.Item1 ?? view.MarkValues(mark).Item1 : null)
                ?? mark?.RedactionSetId ?? view.DefaultRedactionSetId;
            // The last transition gives who decided and when, and the first Proposed transition
            // gives who proposed it.
            var last = o.History.Count > 0 ? o.History[^1] : null;
            var proposed = o.History.FirstOrDefault(h => h.Transition == HistoryTransition.Proposed);
            // Status checks its cases in order. Proposed comes first, then out of selection, so an
            // operation in the output whose set the final did not apply is OutOfSelection even
            // when withdrawn. A withdrawn operation still in the output is NumberAndMark, and any
            // other operation in the output is Applied. Outside the output, an operation is
            // Withdrawn or else Planned. The set test uses the third value from MarkAtFinal when
            // present, else the resolved set.
            return new AuditRedactionDto
            {
                MarkId = mark?.Id ?? o.Id, OperationId = o.Id,
                DocumentId = o.DocumentId ?? "", EntryId = entryOf(o.DocumentId)?.Id,
                DocumentTitle = titleOf(o.DocumentId) ?? "",
                Page = o.Page ?? 1, SetName = view.SetName(view.SetOf(set)),
                ReasonName = BuiltIns.ReasonName(mark?.ReasonCode),
                Origin = ViewJson.Enum<Origin>(o.Row.Origin),
                CriterionLabel = criterion.Length > 0 ? criterionLabel(criterion) : null,
                Proposed = proposed is { } p ? new AuditRedactionProposedDto
                    { By = p.Actor, At = p.At } : null,
                Decided = new AuditRedactionDecidedDto { By = last?.Actor ?? "", At = last?.At ?? "" },
                Status = Status(o, frozen.Contains(o.Id),
                    final.RedactionSetIds.Contains(values?.Item3 ?? set)),
            };
        })
        .OrderBy(r => r.DocumentTitle, Comparer<string>.Create(Operations.MatterJson.LocaleCompare))
        .ThenBy(r => r.Page)
    ];

    /// <summary>Where a redaction stands for this output. It may still be proposed, or planned
    /// but not applied in the output. It may also lie outside the applied sets, or be applied.</summary>
    static AuditRedactionStatus Status(ViewOp op, bool inOutput, bool inSet) => ViewMatter.StateOf(op.History) switch
    {
        OperationState.Proposed => AuditRedactionStatus.Proposed,
        _ when inOutput && !inSet => AuditRedactionStatus.OutOfSelection,
        OperationState.Withdrawn when inOutput => AuditRedactionStatus.NumberAndMark,
        _ when inOutput => AuditRedactionStatus.Applied,
        OperationState.Withdrawn => AuditRedactionStatus.Withdrawn,
        _ => AuditRedactionStatus.Planned,
    };

    /// <summary>The history behind the output. It holds every transition of the bundle's
    /// operations, of those reaching the bundle or an output document, and of matter-wide
    /// source additions. Only transitions up to the finalise count, unless the final applied
    /// the operation. The result is in time order.</summary>
    static List<AuditHistoryDto> History(ViewMatter view, ViewBundle bundle, Final final,
        HashSet<string> frozen, HashSet<string> outputDocs) =>
    [
        .. view.Ops.Where(o => o.BundleId == bundle.Id
                || o.Reach is ReachBundle rb && rb.BundleId == bundle.Id
                || o.DocumentId is { } d && outputDocs.Contains(d)
                || (o.Scope == OperationScope.Bundle && o.Reach is null && o.Kind == "addSource"))
        .SelectMany(o => o.History.Where(h => frozen.Contains(o.Id) || string.CompareOrdinal(h.At, final.FinalisedAt) <= 0)
        .Select(h => new AuditHistoryDto { OperationId = o.Id, Scope = o.Scope, Kind = o.Kind,
            Summary = o.Summary, DocumentId = o.DocumentId, Page = o.Page, Transition = h.Transition,
            Actor = h.Actor, At = h.At, InFinal = frozen.Contains(o.Id) }))
        .OrderBy(h => h.At, StringComparer.Ordinal)
    ];

    /// <summary>One export, taken from its record.</summary>
    static AuditExportDto ExportAudit(ViewMatter view, MatterRecord e) => new()
    {
        ExportId = ExportId(e), RecordId = e.Id, FinalNumber = e.FinalNumber,
        By = e.Actor, At = e.At, Destination = e.Destination ?? "",
        Recipients = e.Recipients ?? [], SentTo = view.SentTo(e), Files = e.Files.Count,
        Form = ViewJson.Enum<AuditExportForm>(String(e, "form") ?? "single"),
        Watermark = ViewJson.Enum<AuditExportWatermark>(String(e, "watermark") ?? "none"),
        IncludeManifest = String(e, "includeManifest") == "true",
        IncludeAudit = String(e, "includeAudit") == "true",
    };

    /// <summary>The export's own identifier. It falls back to the record's id when the record
    /// has no <c>exportId</c> parameter.</summary>
    static string ExportId(MatterRecord e) => String(e, "exportId") ?? e.Id;

    /// <summary>
    /// A JSON string gives its text and any other JSON kind gives its raw text, so a JSON true
    /// yields "true" for the include checks. Other values are formatted with the invariant culture,
    /// and a missing key or null Params gives null.
    /// </summary>
    static string? String(MatterRecord r, string key) =>
        r.Params?.GetValueOrDefault(key) is { } v
        ? (v is JsonElement { ValueKind: JsonValueKind.String } s ? s.GetString()
            : v is JsonElement j ? j.GetRawText() : Convert.ToString(v, CultureInfo.InvariantCulture))
        : null;

    /// <summary>
    /// Returns null when the operation is null or its history is empty.
    /// </summary>
    internal static HistoryRecord? FirstHistory(ViewOp? op) => op?.History is { Count: >= 1 } h ? h[0] : null;
}
