/*
 * Builds the "changes since Final N" report for one bundle by comparing what the Final recorded
 * with the server's current state. Row-status lists and the label concordance come from the
 * current numbering. Redaction changes come from the operation ids the Final applied. Library
 * changes come from case details and adopt-version operations. Page-level concordance rows mark
 * pages whose redaction rectangles differ from the Final. A resend recipient list is attached only
 * when those page rows are the sole change.
 */
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Types;
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Lornetec.Bind.Engine.Views;

/// <summary>What changed in a bundle since a given Final was issued: numbering changes, new
/// versions, redaction and library changes, the label concordance, and who a resend goes to.
/// Every list is derived from state the server already holds (finals, operations, markings,
/// the numbering).</summary>
internal static class ChangesView
{
    /// <summary>
    /// Pairs each wire field name with its accessor, so the current details and the Final's details
    /// are read the same way; the table's order sets the order of caseDetailsChanged items.
    /// </summary>
    static readonly (string Field, Func<DetailsShown, object?> Of)[] DetailFields = [("caseTitle", d => d.CaseTitle), ("claimNumber", d => d.ClaimNumber), ("court", d => d.Court), ("parties", d => d.Parties)];

    public static ChangesDto Of(ViewMatter view, ViewBundle bundle, int fromFinal)
    {
        // When no Final has this number, fromRow is null: no operation counts as applied, page
        // concordance and case-detail changes are empty, every adopt-version operation counts as
        // behind, and no resend is offered.
        var fromRow = bundle.Row.Finals.FirstOrDefault(i => i.Number == fromFinal);
        var rows = view.NumberingOf(bundle).Rows;

        // ToDictionary throws if two entries share an Id.
        var entriesById = bundle.Entries.ToDictionary(e => e.Id);
        // Ordinal set of the operation ids the Final applied; redactionApplied needs an id absent
        // here, redactionUndone needs one present.
        var appliedIds = new HashSet<string>(fromRow?.AppliedOperationIds ?? [], StringComparer.Ordinal);

        // Only redaction operations that reach this bundle's output feed the redaction change
        // lists.
        var live = view.Ops.Where(o => o.IsRedaction && view.OutputReach(bundle, o)).ToList();
        var concordance = Concordance(view, bundle, fromRow, rows);
        var changes = new ChangesDto
        {
            FromFinal = fromFinal,
            Added = [.. collect(NumberingRowStatus.Added, "added")],
            Removed = [.. collect(NumberingRowStatus.Removed, "removed"), .. collect(NumberingRowStatus.SlipSheet, "slipSheet"), .. collect(NumberingRowStatus.Withdrawn, "withdrawn")],
            StruckOut = [.. collect(NumberingRowStatus.StruckOut, "struckOut")],
            NewVersions = [.. bundle.Entries.Where(e => e.AddedForFinal.HasValue && bundle.Entries.Any(x => x != e && x.DocumentId == e.DocumentId)).Select(e => new ChangeItemDto { Kind = "newVersionAdded", Params = new Dictionary<string, object?> { ["title"] = view.Doc(e.DocumentId)?.Title ?? "", ["version"] = e.SourceVersion ?? 0, ["previous"] = view.VersionOf(bundle.Entries.First(x => x != e && x.DocumentId == e.DocumentId)) ?? 0 }, EntryId = e.Id })],
            RedactionChanges = [.. live.Where(o => view.State(o) == OperationState.Pending && !appliedIds.Contains(o.Id)).Select(o => Redactions(o, "redactionApplied")), .. live.Where(o => o.History is { Count: >= 1 } h && h[^1]?.Transition == HistoryTransition.RedactionRestored && appliedIds.Contains(o.Id)).Select(o => Redactions(o, "redactionUndone"))],
            LibraryChanges = [.. CaseDetailChanges(view, bundle, fromRow), .. view.Ops.Where(o => o.Kind == "adoptVersion" && view.State(o) != OperationState.Redacted && (fromRow == null || Behind(o, fromRow)) && bundle.Entries.Any(e => e.DocumentId == o.DocumentId)).Select(o => new ChangeItemDto { Kind = "versionAvailable", Params = new Dictionary<string, object?> { ["title"] = view.Doc(o.DocumentId)?.Title ?? "", ["version"] = MatterJson.Int(o.Payload, "sourceVersion") ?? 0, ["source"] = view.SourceName(view.Doc(o.DocumentId)?.SourceId) ?? "" }, OperationId = o.Id })],
            Concordance = [.. rows.Where(r => r.Previous != null || r.Status is NumberingRowStatus.Removed or NumberingRowStatus.Withdrawn).Select(r => new ConcordanceRowDto { EntryTitle = r.Title, From = r.Previous ?? r.Label, To = r.Status is NumberingRowStatus.Removed or NumberingRowStatus.Withdrawn ? "" : r.Label }), .. concordance],
        };
        // A resend is offered only when the sole change is the page concordance of redactions
        // made since the Final
        List<string> resendTo = concordance.Count <= 0 || changes.Added.Count != 0 || changes.Removed.Count != 0 || changes.StruckOut.Count != 0 || changes.NewVersions.Count != 0 || changes.LibraryChanges.Count != 0 || changes.Concordance.Count != concordance.Count || fromRow == null || view.RedactedSinceFinal(bundle) is not { Count: > 0 }
            ? [] : ResendRecipients(view, bundle, fromRow);

        // ResendTo is set only when non-empty, so a report with nothing to resend keeps its
        // default.
        return resendTo.Count <= 0 ? changes : changes with { ResendTo = resendTo };

        ChangeItemDto RowIssue(NumberingRowDto r, string kind)
        {
            var parameters = new Dictionary<string, object?> { ["title"] = r.Title };
            // A reason is added only when the entry is found and carries a RemovalReason.
            if (entriesById.GetValueOrDefault(r.EntryId)?.RemovalReason is { } x)
            {
                parameters["reason"] = ViewJson.Name(x);
            }
            return new ChangeItemDto { Kind = kind, Params = parameters, EntryId = r.EntryId };
        }
        // Keeps numbering-row order; Removed concatenates removed, slip-sheet and withdrawn rows
        // in that order.
        IEnumerable<ChangeItemDto> collect(NumberingRowStatus status, string kind) => rows.Where(r => r.Status == status).Select(r => RowIssue(r, kind));
        ChangeItemDto Redactions(ViewOp o, string kind)
        {
            var mark = view.MarkOf(o.MarkId);
            // The page comes from the mark when one exists, otherwise from the operation, and
            // falls back to 1; the criterion label is empty when the mark has no criterion.
            return new ChangeItemDto { Kind = kind, Params = new Dictionary<string, object?> { ["doc"] = view.Doc(o.DocumentId)?.Title ?? "", ["page"] = (mark == null ? o.Page : ViewMatter.PageOf(mark, o)) ?? 1, ["criterion"] = mark?.Criterion is { Length: > 0 } x ? BuiltIns.CriterionLabel(x) : "" }, OperationId = o.Id };
        }
    }

    /// <summary>Page-level concordance rows: for every entry numbered both at the Final and now,
    /// each output page whose applied redaction rectangles differ from those the Final carried
    /// is listed with its label then and its label now.</summary>
    static List<ConcordanceRowDto> Concordance(ViewMatter view, ViewBundle bundle, Final? final, IReadOnlyList<NumberingRowDto> rows)
    {
        if (final == null)
        {
            return [];
        }
        var audience = view.FinalAudience(final);
        var moved = new List<(Mark, int)>();
        foreach (var o in view.Ops)
        {
            // Skips non-redactions, operations whose mark or page cannot be resolved, and those
            // outside this bundle's output.
            if (!o.IsRedaction || view.MarkOf(o.MarkId) is not { } mark || ViewMatter.PageOf(mark, o) is not { } page || !view.OutputReach(bundle, o))
            {
                continue;
            }
            // Builds a sorted rectangle signature for each side. The Final's side exists only if
            // the mark existed then and its criterion applied to the Final's audience. The current
            // side exists only if the operation is pending and applies to the bundle's audience. A
            // signature present on one side and missing on the other counts as a difference, as do
            // two signatures that differ.
            var now = view.MarkAtFinal(mark, o, final);
            var prev = now != null && view.AppliesSet(audience, now.Value.CriterionId) ? Rects(now.Value.Rects) : null;
            var last = view.State(o) == OperationState.Pending && view.AppliesSet(bundle.AudienceId, view.MarkValues(mark).CriterionId) ? Rects(view.RectsOf(mark, o)) : null;
            if (prev != last)
            {
                moved.Add((mark, page));
            }
        }
        // The numbering as it stood at the Final supplies the earlier label for each entry.
        var final2 = view.FinalisedNumbering(bundle, final).Rows;
        List<ConcordanceRowDto> Rows = [];
        foreach (var entry in bundle.Entries)
        {
            var label = final2.FirstOrDefault(r => r.EntryId == entry.Id)?.Label;
            var was = rows.FirstOrDefault(r => r.EntryId == entry.Id);
            // Page rows are produced only for entries labelled both at the Final and now, and
            // still Unchanged or Renumbered.
            if (string.IsNullOrEmpty(label) || was is not { Label.Length: > 0 } || was.Status is not (NumberingRowStatus.Unchanged or NumberingRowStatus.Renumbered))
            {
                continue;
            }
            if (view.OutputVersionOf(entry, final) is not { } was2)
            {
                continue;
            }
            // Changed pages are matched on document and the source version the Final output, so
            // edits to other versions are ignored.
            var pass = moved.Where(d => d.Item1.DocumentId == entry.DocumentId && d.Item1.SourceVersion == was2).Select(d => d.Item2).ToHashSet();
            var fromAt = view.OutputPagesOf(entry, final);
            for (var i = 0; i < fromAt.Count; i++)
            {
                // i is the page's position within the entry, so both labels are derived from it.
                // For example, with "A1–A5" at the Final, i = 2 gives "A3".
                if (pass.Contains(fromAt[i]))
                {
                    Rows.Add(new ConcordanceRowDto { EntryTitle = was.Title, From = PageLabelAt(label, i), To = PageLabelAt(was.Label, i), Kind = "substituted" });
                }
            }
        }
        return Rows;
        // Sorting makes the signature independent of rectangle order, and invariant formatting
        // keeps it culture-free.
        static string Rects(IEnumerable<PdfRect> rects)
        {
            return string.Join(';', rects.Select(r => FormattableString.Invariant($"{r.X},{r.Y},{r.W},{r.H}")).Order(StringComparer.Ordinal));
        }
    }

    /// <summary>The label of an entry's `index`th page: a range label counts on from its first
    /// number, keeping that number's width; any other label gets a page suffix after its first
    /// page.</summary>
    internal static string PageLabelAt(string label, int index)
    {
        // Splits on an en dash; only the first part's trailing digits matter, and the end of the
        // range is never read.
        var x = label.Split('–');
        var y = Regex.Match(x[0], @"^(.*?)(\d+)$");
        // Example: "Tab 3" gives "Tab 3" at index 0 and "Tab 3 p. 2" at index 1.
        if (x.Length < 2 || !y.Success)
        {
            return index == 0 ? label : label + " p. " + (index + 1).ToString(CultureInfo.InvariantCulture);
        }
        var first = y.Groups[2].Value;
        // The prefix is kept and the width is padded back. For example, "B007–B012" at index 3
        // gives "B" + "10" padded to "010", which is "B010".
        return y.Groups[1].Value + (long.Parse(first, CultureInfo.InvariantCulture) + index).ToString(CultureInfo.InvariantCulture).PadLeft(first.Length, '0');
    }

    /// <summary>The recipients that a resend record for this bundle and Final was already sent
    /// to.</summary>
    static List<string> ResendRecipients(ViewMatter a, ViewBundle b, Final final)
    {
        // Gathers everyone named on ResendOnFinal records for this bundle and Final number; a null
        // SentTo adds nobody.
        var sent = a.Records.Where(r => r.Kind == MatterRecordKind.ResendOnFinal && r.BundleId == b.Id && r.FinalNumber == final.Number).SelectMany(r => r.SentTo ?? Array.Empty<MatterRecordSentTo>()).ToList();
        // Recipients are matched on both Name and Role and returned as their Ids, in the order
        // ExportViews.Recipients gives.
        return ExportViews.Recipients(a, b).Where(x => sent.Any(s => s.Name == x.Name && s.Role == x.Role)).Select(x => x.Id).ToList();
    }

    /// <summary>One `caseDetailsChanged` per case-details field whose shown value now differs
    /// from the one recorded on the Final; nothing when the Final recorded no details.</summary>
    static IEnumerable<ChangeItemDto> CaseDetailChanges(ViewMatter a, ViewBundle b, Final? final)
    {
        var details = final?.Details;
        if (details == null)
        {
            return [];
        }
        var shown = DetailsView.ShownOf(a, b, null);
        // Each field is serialised with the shared options and the JSON strings are compared, so a
        // composite value such as parties counts as changed only if its serialised form differs.
        return DetailFields.Where(f => JsonSerializer.Serialize(f.Of(shown), BindJson.Options) != JsonSerializer.Serialize(f.Of(details), BindJson.Options)).Select(f => new ChangeItemDto { Kind = "caseDetailsChanged", Params = new Dictionary<string, object?> { ["field"] = f.Field, ["final"] = final!.Number } });
    }

    /// <summary>
    /// True when the operation's first history entry is later than the Final.
    /// </summary>
    static bool Behind(ViewOp op, Final fromRow)
    {
        var h = op.History.Count > 0 ? op.History[0] : null;
        // Transaction ids are used when the Final has one; otherwise the At strings are compared
        // ordinally with FinalisedAt. An operation without history gets -1 or "", so it is not
        // counted as behind.
        return fromRow.TxId is { } t ? (h?.TxId ?? -1) > t : string.CompareOrdinal(h?.At ?? "", fromRow.FinalisedAt) > 0;
    }
}
