using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Engine.Redaction;
using Lornetec.Bind.Pdf.Assemble;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views;

/// <summary>Export information read from the view of the matter. Every figure comes from state, so the preview and the export always agree.</summary>
internal static class ExportViews
{
    public const long BytesPerPage = 300_000;
    public const string PackExternal = "packExternal", PackOverMatter = "packOverMatter";

    public const string DefaultFileNamePattern = "{nn}_{title}";

    /// <summary>
    /// BaseName strips this suffix from a final's recorded explanation file to recover its base
    /// name.
    /// </summary>
    static readonly string ExplanationSuffix = " - " + ViewJson.Name(OutputKind.RedactionExplanation) + ".pdf";

    /// <summary>
    /// GetInvalidFileNameChars differs by platform; on Linux it omits '\\' and ':', so these are
    /// added for every platform.
    /// </summary>
    static readonly HashSet<char> Unsafe = new(Path.GetInvalidFileNameChars()) { '/', '\\', ':' };

    /// <summary>
    /// The page counts are fixed figures. They only feed the size estimate for these outputs.
    /// </summary>
    static readonly IReadOnlyDictionary<OutputKind, (string What, int Pages)> Wrappers =
        new Dictionary<OutputKind, (string, int)>
        {
            [OutputKind.Concordance] = ("Concordance", 2),
            [OutputKind.Supplement] = ("Supplement", 12),
            [OutputKind.Memorandum] = ("Additional pages", 12),
            [OutputKind.RedactionRemoved] = ("Pages removed", 1),
            [OutputKind.RedactionAgainstExternalParty] = ("Notice of changes", 1),
            [OutputKind.ExhibitList] = ("Exhibit list", 2),
            [OutputKind.ProductionLog] = ("Production log", 2),
        };

    /// <summary>The recipients to choose from: the court, each party, and the public for a public bundle, each flagged external when outside our side's audience. Recipients without a name are left out.</summary>
    public static IReadOnlyList<RecipientDto> Recipients(ViewMatter view, ViewBundle bundle)
    {
        var detail = DetailsView.ShownOf(view, bundle);
        var ours = view.OurSide;

        // Each party keeps its index in the id even after nameless recipients are filtered out, so
        // "r-party-2" stays the same when party 0 has no name and request ids still match.
        return [
            .. new[] { Recipient("r-court", detail.Court, RecipientRole.Court, view.TierIn("court")) }
                .Concat(detail.Parties.Select((p, i) => Recipient(
                    "r-party-" + i, p.Name, RecipientRole.OtherParties,
                    p.OwnSide == true ? ours : p.AudienceId ?? view.TierIn("otherParties"))))
                .Concat(bundle.AudienceId == "public"
                    ? new[] { Recipient("r-public", "Public filing", RecipientRole.Public, "public") }
                    : [])
                .Where(r => !string.IsNullOrEmpty(r.Name)),
        ];

        RecipientDto Recipient(string id, string name, RecipientRole role, string audienceId) =>
            new() { Id = id, Name = name, Role = role, AudienceId = audienceId, External = audienceId != ours };
    }

    /// <summary>The audience an export is for. A final keeps the audience it froze and the next final follows the bundle. Otherwise the bundle's audience, unless the most-trusted chosen recipients are trusted at least as much, when their tier is used.</summary>
    public static OutputAudience AudienceOf(ViewMatter view, ViewBundle bundle, ExportRequestDto r)
    {
        // The order matters: a recorded final is checked first, then the next final, and only a
        // draft follows its recipients.
        if (FinalOf(bundle, r) is { } issued)
            return new(view.FinalAudience(issued));

        if (IsNext(bundle, r)) return new(bundle.AudienceId);

        var chosen = MostTrusted(view, bundle, r);
        // TrustRank is highest for the most trusted. Chosen recipients can only raise the export's
        // audience to their tier, never lower it below the bundle's.
        if (chosen.Count == 0 || view.TrustRank(chosen[0].AudienceId) < view.TrustRank(bundle.AudienceId))
            return new(bundle.AudienceId);

        var tier = view.TierOf(chosen[0].AudienceId);
        // Among equally trusted recipients, one whose audience is the tier itself is preferred;
        // otherwise the first in order is used.
        return new((chosen.FirstOrDefault(x => x.AudienceId == tier) ?? chosen[0]).AudienceId);
    }

    /// <summary>
    /// Null when there is no number or no final has it. This includes the next final, which has no
    /// record yet.
    /// </summary>
    public static Final? FinalOf(ViewBundle bundle, ExportRequestDto r) =>
        r.FinalNumber is { } number ? bundle.Finals.FirstOrDefault(i => i.Number == number) : null;

    /// <summary>The name pattern for this run - a final's stored pattern, otherwise the pack's policy, otherwise the pattern the output primitives use by default.</summary>
    public static string FileNamePattern(ViewMatter view, ViewBundle bundle, Final? final) =>
        final?.FileNamePattern ?? (final is not null ? view.FinalisedPackOf(bundle, final) : view.PackOf(bundle)).ChangePolicy.FileNamePattern ?? DefaultFileNamePattern;

    /// <summary>Whether the run is for the next final of a bundle that is not void.</summary>
    public static bool IsNext(ViewBundle bundle, ExportRequestDto r) =>
        r.FinalNumber is { } number
        && bundle.State != BundleState.Void
        && number == (bundle.Latest?.Number ?? 0) + 1;

    /// <summary>The catalogue in effect for a run. A numbered final keeps the catalogue it was numbered against; other runs and finals not yet lodged follow the bundle's current catalogue.</summary>
    public static NumberingDto NumberingOf(ViewMatter view, ViewBundle bundle, ExportRequestDto r) =>
        FinalOf(bundle, r) is { } final ? view.FinalisedNumbering(bundle, final) : view.NumberingOf(bundle);

    /// <summary>The chosen recipients whose audience is trusted most, in their order; none when nobody is chosen.</summary>
    static List<RecipientDto> MostTrusted(ViewMatter view, ViewBundle bundle, ExportRequestDto r)
    {
        var chosen = Chosen(view, bundle, r);
        if (chosen.Count == 0) return [];

        // Max throws on an empty sequence; the check above is what keeps this safe to call.
        var top = chosen.Max(x => view.TrustRank(x.AudienceId));
        return chosen.Where(x => view.TrustRank(x.AudienceId) == top).ToList();
    }

    /// <summary>The recipients the outputs go to, re-described from the request's ids, with any the request added.</summary>
    public static List<RecipientDto> Chosen(ViewMatter view, ViewBundle bundle, ExportRequestDto r)
    {
        var chosen = new List<RecipientDto>();
        // Ids the request names that are not offered are dropped, and repeated ids add nothing.
        // The order follows Recipients, not the request. Added recipients always come last.
        chosen.AddRange(Recipients(view, bundle).Where(x => r.RecipientIds.Contains(x.Id)));
        chosen.AddRange(r.Added?.Select((a, i) => Added(view, a, i)) ?? []);

        return chosen;
    }

    static RecipientDto Added(ViewMatter view, ExportRequestAddedDto a, int i)
    {
        var audience = a.Role switch
        {
            RecipientRole.Court => view.TierIn("court"),
            RecipientRole.OtherParties => view.TierIn("otherParties"),
            RecipientRole.Public => "public",
            _ => view.OurSide,
        };

        // The id uses the index in the request's added list, so it is only stable for that
        // request.
        return new() { Id = $"r-added-{i}", Name = a.Name, Role = a.Role, AudienceId = audience, External = audience != view.OurSide };
    }

    /// <summary>The key of the page a mark sits on: the document, the version its page numbers belong to, and the page.</summary>
    static string FirstOnPage(Mark m, ViewOp op) =>
        $"{m.DocumentId}@{Num(m.SourceVersion)}#{Num(ViewMatter.PageOf(m, op) ?? 1)}";

    /// <summary>
    /// The prefix ends with '#', so version 1 of a document does not match keys of version 10.
    /// </summary>
    static string Prefix(Mark m) => m.DocumentId + "@" + Num(m.SourceVersion) + "#";

    /// <summary>The output pages a mark lands on; a mark without a page lands on the first output page of its document version.</summary>
    static List<int> PagesOf(ILookup<string, int> map, Mark m, ViewOp op) => ViewMatter.PageOf(m, op) is not null
        ? [.. map[FirstOnPage(m, op)]]
        : [.. map.Where(g => g.Key.StartsWith(Prefix(m), StringComparison.Ordinal)).SelectMany(g => g).Order().Take(1)];

    static bool OnPages(IReadOnlySet<string> set, Mark m, ViewOp op) => ViewMatter.PageOf(m, op) is not null
        ? set.Contains(FirstOnPage(m, op))
        : set.Any(k => k.StartsWith(Prefix(m), StringComparison.Ordinal));

    /// <summary>Blocks a draft export whose most-trusted recipients would see different redactions, so they need separate exports. A final is never blocked here.</summary>
    static ExportPreviewBlockedDto? BlockedGroups(ViewMatter view, ViewBundle bundle, ExportRequestDto r)
    {
        if (r.FinalNumber is not null) return null;

        var chosen = MostTrusted(view, bundle, r);
        if (chosen.Select(x => x.AudienceId).Distinct().Count() < 2) return null;

        // Each recipient's audience applies some of the marks and not others; the distinct subsets are the groups.
        var numbering = view.OutputPages(bundle, view.NumberingOf(bundle));
        // This always uses the bundle's current numbering. That is right because only drafts get
        // this far.
        var marks = view.LiveMarks().Where(x => numbering.Contains(FirstOnPage(x.Mark, x.Op))).ToList();

        // A group's signature is the comma-joined ids of the marks the audience applies, in the
        // order of marks. Audiences with the same subset get the same string and do not block each
        // other.
        var groupOf = chosen.Select(x => string.Join(',', marks
            .Where(m => view.AppliesSet(x.AudienceId, view.MarkValues(m.Mark).Set)).Select(m => m.Mark.Id))).ToList();
        var groups = groupOf.Distinct().ToList();
        if (groups.Count < 2) return null;

        return new ExportPreviewBlockedRecipientsNeedSeparateExportsDto
        {
            Params = new()
            {
                Recipients = [.. chosen.Select((x, i) => new ExportPreviewBlockedParamsRecipientDto
                {
                    RecipientId = x.Id,
                    Name = x.Name,
                    AudienceName = view.AudienceName(x.AudienceId),
                    Group = groups.IndexOf(groupOf[i]),
                })],
            },
        };
    }

    /// <summary>Blocks an export while pending redactions are in reach of an audience it goes to; they must be applied or discarded first. For a final, only pending redactions on marks it does not already hide and that land on its pages count.</summary>
    static ExportPreviewBlockedDto? PendingForAudience(ViewMatter view, ViewBundle bundle, ExportRequestDto r)
    {
        var audienceId = AudienceOf(view, bundle, r).AudienceId;
        var isFinal = FinalOf(bundle, r) is not null;
        var isNext = IsNext(bundle, r);

        var pages = isFinal ? OutputPageNumbers(view, bundle, NumberingOf(view, bundle, r), FinalOf(bundle, r)) : null;
        var warn = isFinal
            ? Hidden(view, bundle, r, audienceId).Select(x => x.MarkId).ToHashSet(StringComparer.Ordinal)
            : [];

        // A draft checks the export's audience, each chosen recipient's and the bundle's; a final or the next
        // final checks the chosen recipients, or the export's audience when nobody is chosen.
        var chosen = Chosen(view, bundle, r).Select(x => (AudienceId: x.AudienceId, Recipient: (RecipientDto?)x)).ToList();
        // DistinctBy keeps the first entry for each audience. When a chosen recipient shares the
        // export's audience, the report therefore names no recipient.
        IEnumerable<(string AudienceId, RecipientDto? Recipient)> keys = isFinal || isNext
            ? chosen.Count > 0 ? chosen : [(audienceId, null)]
            : new[] { (AudienceId: audienceId, Recipient: (RecipientDto?)null) }
                .Concat(chosen)
                .Append((bundle.AudienceId, (RecipientDto?)null))
                .DistinctBy(x => x.AudienceId);

        // Only the first audience with pending redactions is reported, so a draft reports the
        // export's own audience before any recipient's.
        foreach (var (key, recipient) in keys)
        {
            var pending = Pending(key).ToList();
            if (pending.Count == 0) continue;

            // Redactions without a document are grouped under the empty id.
            var byDocument = pending.GroupBy(o => o.DocumentId ?? "")
                .Select(g => new ExportPreviewBlockedByDocumentDto
                {
                    DocumentId = g.Key,
                    Title = view.Doc(g.Key)?.Title ?? "",
                    Count = view.HitCount(g),
                }).ToList();

            return new ExportPreviewBlockedPendingForAudienceDto
            {
                Params = new() { Audience = view.AudienceName(key), Count = view.HitCount(pending), Documents = byDocument.Count, Recipient = recipient?.Name },
                AudienceId = key,
                ByDocument = byDocument,
            };
        }

        return null;

        IEnumerable<ViewOp> Pending(string audience) => pages is null
            ? view.PendingInReach(bundle, audience).Where(o => o.IsRedaction && (!isNext || !view.AppliesSet(audienceId, SetOf(o))))
            : view.Ops.Where(o =>
            {
                // For a recorded final, a pending redaction counts only if the final does not
                // already hide its mark, its set applies to the audience being checked, and it
                // lands on one of the final's pages.
                if (!o.IsRedaction || view.State(o) != OperationState.Pending) return false;

                var m = view.MarkOf(o.MarkId);
                return m is not null && !warn.Contains(m.Id)
                    && view.AppliesSet(audience, view.MarkValues(m).Set)
                    && PagesOf(pages, m, o).Count > 0;
            });

        string? SetOf(ViewOp o) => view.MarkOf(o.MarkId) is { } m ? view.MarkValues(m).Set : null;
    }

    /// <summary>Blocks an export that would show a recipient marks redacted for that recipient's audience. Names the first such recipient and how many marks it would see, and lists every recipient concerned. A draft checks the bundle's own audience too, as a recipient without an id.</summary>
    static ExportPreviewBlockedDto? AudienceGuard(ViewMatter view, ViewBundle bundle, ExportRequestDto r)
    {
        var draftOnly = FinalOf(bundle, r) is null && !IsNext(bundle, r);
        var audienceId = AudienceOf(view, bundle, r).AudienceId;
        // There is one set id per carried mark, so ShownTo counts marks, not sets.
        var setIds = ExportMarks(view, bundle, r).Select(m => m.RedactionSetId).ToList();
        var frozen = FrozenSets(view, bundle, r, audienceId);

        // The empty id marks the bundle itself. It is left out of RecipientIds below and sets the
        // Bundle flag instead.
        RecipientDto[] bundleRecipient = draftOnly
            ? [new RecipientDto { Id = "", Name = bundle.Name, Role = RecipientRole.Court, AudienceId = bundle.AudienceId, External = false }]
            : [];
        var shown = Chosen(view, bundle, r).Concat(bundleRecipient)
            .Select(x => (Recipient: x, Marks: ShownTo(x)))
            .Where(t => t.Marks > 0)
            .ToList();
        if (shown.Count == 0) return null;

        // The first concerned party is reported, with chosen recipients ahead of the bundle.
        var (recipient, marks) = shown[0];
        return new ExportPreviewBlockedAudienceGuardDto
        {
            Params = new()
            {
                Recipient = recipient.Name,
                Audience = view.AudienceName(recipient.AudienceId),
                BundleAudience = view.AudienceName(audienceId),
                Marks = marks,
            },
            AudienceId = recipient.AudienceId,
            RecipientIds = [.. shown.Select(t => t.Recipient.Id).Where(id => id.Length > 0)],
            Bundle = shown.Any(t => t.Recipient.Id.Length == 0) ? true : null,
        };

        // Marks redacted for the recipient's audience that the export's audience would leave readable.
        int ShownTo(RecipientDto x) =>
            setIds.Count(setId => view.AppliesSet(x.AudienceId, setId) && !view.AppliesSet(audienceId, setId))
            + frozen.Count(m => view.AppliesSet(x.AudienceId, m.Set) && !view.AppliesSet(audienceId, m.Set)
                && (m.AtFinal is null || !view.AppliesSet(x.AudienceId, m.AtFinal)));
    }

    /// <summary>For a final, the applied marks on its pages that it does not hide, each with its current set and the set it had at the final.</summary>
    static List<(string Set, string? AtFinal)> FrozenSets(ViewMatter view, ViewBundle bundle, ExportRequestDto r, string audienceId)
    {
        // Non-final runs have no frozen marks, so ShownTo's frozen term adds nothing for them.
        if (FinalOf(bundle, r) is not { } final) return [];

        var pages = OutputPageNumbers(view, bundle, NumberingOf(view, bundle, r), final);
        var hidden = Hidden(view, bundle, r, audienceId).Select(h => h.MarkId).ToHashSet(StringComparer.Ordinal);

        // Item1 of MarkAtFinal's result is the set the mark had at the final.
        return view.LiveMarks()
            .Where(x => view.State(x.Op) == OperationState.Applied && !hidden.Contains(x.Mark.Id) && PagesOf(pages, x.Mark, x.Op).Count > 0)
            .Select(x => (view.MarkValues(x.Mark).Set, view.MarkAtFinal(x.Mark, x.Op, final)?.Item1))
            .ToList();
    }

    /// <summary>Where each page of each numbered document lands in the output, keyed by document, version and page.</summary>
    public static ILookup<string, int> OutputPageNumbers(ViewMatter view, ViewBundle bundle, NumberingDto numbering, Final? final = null)
    {
        // ToDictionary throws on duplicate keys, so entry ids in a bundle must be unique.
        var entriesById = bundle.Entries.ToDictionary(e => e.Id);

        return Rows(numbering).SelectMany(x =>
        {
            var entry = entriesById.GetValueOrDefault(x.Row.EntryId);
            var doc = entry is null ? null : view.Doc(entry.DocumentId);
            // Rows whose entry or document is missing contribute no pages and are skipped
            // silently.
            if (entry is null || doc is null) return Array.Empty<(string Key, int Page)>();

            // The i-th output page of an entry lands at its row's first page plus i. A missing
            // version is keyed as 0, the same as AsImage. One key can map to several output pages.
            return view.OutputPagesOf(entry, final).Select((p, i) =>
                (Key: $"{doc.Id}@{Num(view.OutputVersionOf(entry, final) ?? 0)}#{Num(p)}", Page: x.Index + i));
        }).ToLookup(x => x.Key, x => x.Page, StringComparer.Ordinal);
    }

    /// <summary>The redactions an export carries, with the output pages each lands on: for a draft the applied marks, for a final the marks as they stood at it, including undone ones it applied.</summary>
    public static List<ExportMark> ExportMarks(ViewMatter view, ViewBundle bundle, ExportRequestDto r)
    {
        var final = FinalOf(bundle, r);
        var pages = OutputPageNumbers(view, bundle, NumberingOf(view, bundle, r), final);
        var marks = new List<ExportMark>();

        foreach (var (mark, op) in view.LiveMarks())
        {
            (string SetId, IReadOnlyList<PdfRect> Rects, string? FrozenSetId)? at;
            // A final uses each mark as it stood at the final and skips it when MarkAtFinal
            // returns null. A draft carries only applied marks.
            if (final is not null) at = view.MarkAtFinal(mark, op, final);
            else if (view.State(op) == OperationState.Applied) at = (view.MarkValues(mark).Set, view.RectsOf(mark, op), null);
            else at = null;

            // Marks landing on no output page are not carried.
            if (at is { } a && PagesOf(pages, mark, op) is { Count: >= 1 } on)
                marks.Add(new(mark, op, a.Item1, a.Item2, on, a.Item3));
        }

        if (final is not null)
        {
            // These are redactions the final applied that were later undone. Their last history
            // step is Undone, and they are taken from all marks so they still appear in the
            // final's export.
            foreach (var op in view.Ops.Where(o => o.IsRedaction
                && o.History is [.., { Transition: HistoryTransition.Undone }]
                && final.AppliedOperationIds.Contains(o.Id)))
            {
                var mark = view.Marks.FirstOrDefault(m => m.Id == op.MarkId);
                if (mark is not null && view.MarkAtFinal(mark, op, final) is { } a && PagesOf(pages, mark, op) is { Count: >= 1 } on)
                    marks.Add(new(mark, op, a.Item1, a.Item2, on, a.Item3));
            }
        }

        return marks;
    }

    /// <summary>The passages an export hides from its audience, by page. For a final, the marks frozen under its redaction sets and the pages it turned into images; otherwise the burned marks and rasterised pages of each entry.</summary>
    public static IReadOnlyList<HiddenPassageDto> Hidden(ViewMatter view, ViewBundle bundle, ExportRequestDto r, string audienceId)
    {
        var pages = OutputPageNumbers(view, bundle, NumberingOf(view, bundle, r), FinalOf(bundle, r));
        var final = FinalOf(bundle, r);

        var add = (Mark mark, ViewOp op, string setId, IReadOnlyList<PdfRect> rects, int page) => new HiddenPassageDto
        {
            MarkId = mark.Id,
            Page = page,
            Rects = op.Kind == "redactPage" ? [] : rects,
            SetName = view.SetName(view.SetOf(setId)),
            ReasonCode = view.MarkValues(mark).ReasonCode,
            WholePage = op.Kind == "redactPage" ? true : null,
        };

        // A final hides only marks frozen under one of its own redaction sets, plus the pages it
        // turned into images. A draft asks BundleMarks for each entry at its version. The Value
        // call throws when an entry has no version, so every entry must have one.
        IEnumerable<HiddenPassageDto> hidden = final is not null
            ? ExportMarks(view, bundle, r)
                .Where(m => m.FrozenSetId is { } id && final.RedactionSetIds.Contains(id))
                .SelectMany(m => m.Pages.Select(page => add(m.Mark, m.Op, m.RedactionSetId, m.Rects, page)))
                .Concat(view.Ops.Where(o => o.Kind == "redactPageAsImage" && final.AppliedOperationIds.Contains(o.Id))
                    .SelectMany(AsImage))
            : bundle.Entries
                .Select(e => BundleMarks.Burned(view, audienceId, e.DocumentId, view.VersionOf(e)!.Value))
                .SelectMany(s => s.Marks.SelectMany(x => PagesOf(pages, x.Mark, x.Op).Select(page =>
                        add(x.Mark, x.Op, view.MarkValues(x.Mark).Set, view.RectsOf(x.Mark, x.Op), page)))
                    .Concat(s.Rasterised.SelectMany(AsImage)));

        // A mark reaching the same page twice, for example through the undone-op pass, is kept
        // once. Sorting by page and then by ordinal mark id gives a fixed order.
        return [.. hidden.DistinctBy(h => (h.MarkId, h.Page)).OrderBy(h => h.Page).ThenBy(h => h.MarkId, StringComparer.Ordinal)];

        // Indexing a lookup with a missing key yields no elements, so a page image outside the
        // output adds nothing. The id reported is the operation's, and a missing version or page
        // is keyed as 0 or 1.
        IEnumerable<HiddenPassageDto> AsImage(ViewOp op) =>
            pages[$"{op.DocumentId}@{Num(op.SourceVersion ?? 0)}#{Num(op.Page ?? 1)}"].Select(page => new HiddenPassageDto
            {
                MarkId = op.Id,
                Page = page,
                Rects = [],
                PageAsImage = true,
            });
    }

    /// <summary>The export dialog's preview: files, audience, verification, hidden passages, blocks and warnings, all from the same state.</summary>
    public static ExportPreviewDto Preview(ViewMatter view, ViewBundle bundle, ExportRequestDto r, string date, VerificationDto? verification, IOutputDestinations outputs, ExportSizes sizes, bool verify = false)
    {
        var numbering = NumberingOf(view, bundle, r);
        var opts = AudienceOf(view, bundle, r);
        var files = Files(view, bundle, r, numbering, date, sizes);

        var chosen = Chosen(view, bundle, r);
        var warnings = new List<ExportPreviewWarningDto>();
        if (chosen.Count == 0)
            warnings.Add(new() { Key = ExportPreviewWarningKey.NoRecipients, Params = new Dictionary<string, object?>() });
        // This warns only when the request is for the latest final. The context is "unsent" when
        // Exported is false or unknown.
        if (r.FinalNumber is { } n && n == bundle.Latest?.Number && view.RedactedSinceFinal(bundle) is { Count: > 0 } since)
        {
            var param = new Dictionary<string, object?> { ["count"] = (double)since.Count };
            if (since.Exported != true) param["context"] = "unsent";
            warnings.Add(new() { Key = ExportPreviewWarningKey.RedactedSinceFinal, Params = param });
        }
        if (outputs.Existing(r.Destination, [.. files.Select(f => f.Name)]) is { Count: > 0 } taken)
            warnings.Add(new() { Key = ExportPreviewWarningKey.OutputsOverwrite, Params = new Dictionary<string, object?> { ["files"] = string.Join(", ", taken), ["count"] = (double)taken.Count } });
        // Indexing a lookup with a missing key yields nothing, so SetsNotApplied is empty when
        // every set applies.
        var allOff = view.RedactionSets.ToLookup(s => view.AppliesSet(opts.AudienceId, s.Id), view.SetName);
        var planned = Planned(view, bundle, numbering, opts.AudienceId);
        var final = FinalOf(bundle, r);

        // A verification passed in wins. A draft shows the plan only when verify is asked,
        // otherwise it shows it unchecked. A final shows the plan as Changed when its stored
        // verification was run, or when none is stored and verify is asked; otherwise it shows it
        // unchecked. Either way a final keeps its stored warnings. Only the first block is
        // reported, in the order groups, audience guard, pending.
        return new ExportPreviewDto
        {
            Files = files,
            Audience = new() { Id = opts.AudienceId, Name = view.AudienceName(opts.AudienceId) },
            SetsNotApplied = [.. allOff[false]],
            Verification = verification ?? (final is null
                ? verify ? planned : Unchecked(planned)
                : (final.Verification?.Status != VerificationStatus.Unchecked && (final.Verification is not null || verify)
                    ? planned with { Status = VerificationStatus.Changed }
                    : Unchecked(planned)) with { Warnings = final.Verification?.Warnings }),

            Hidden = Hidden(view, bundle, r, opts.AudienceId),
            Blocked = BlockedGroups(view, bundle, r) ?? AudienceGuard(view, bundle, r) ?? PendingForAudience(view, bundle, r),
            Warnings = warnings,
        };
    }

    public static string BaseName(ViewMatter view, ViewBundle bundle, ExportRequestDto r, string date)
    {
        // A null, zero or negative number names a draft. Empty parts are dropped so no separator
        // is doubled.
        if (r.FinalNumber is not > 0) return string.Join(" - ", new[] { view.Name, bundle.Name, Draft(view, bundle), date }.Where(s => !string.IsNullOrEmpty(s)));
        var final = FinalOf(bundle, r);

        var first = final?.Outputs.FirstOrDefault(o => o.Kind is OutputKind.RedactionExplanation)?.FileName;
        // A final reissue reuses the stem of its recorded explanation file name, then appends the
        // current date. The fixed pattern is used only when no such file was recorded.
        return first is not null && first.EndsWith(ExplanationSuffix, StringComparison.Ordinal)
            ? first[..^ExplanationSuffix.Length] + " - " + date
            : $"{view.Name} - {bundle.Name} - Final {Num(r.FinalNumber.Value)} - {date}";
    }

    /// <summary>
    /// This counts draft exports already recorded for this bundle, so the preview names the next
    /// round: with none yet it is DRAFT 1.
    /// </summary>
    public static int DraftRound(ViewMatter view, ViewBundle bundle) => view.Records.Count(r =>
        r.Kind == MatterRecordKind.Export && r.BundleId == bundle.Id && r.FinalNumber is null) + 1;

    public static string Draft(ViewMatter view, ViewBundle bundle) => "DRAFT " + Num(DraftRound(view, bundle));

    public static string Title(ViewMatter view, ViewBundle bundle, ExportRequestDto r) =>
        $"{view.Name} - {bundle.Name} - {(r.FinalNumber is > 0 ? "Final " + Num(r.FinalNumber.Value) : Draft(view, bundle))}";

    public static IReadOnlyList<ExportFileDto> Files(ViewMatter view, ViewBundle bundle, ExportRequestDto r, NumberingDto numbering, string date, ExportSizes sizes) =>
        Plan(view, bundle, r, numbering, date, sizes).Select(f => f.Dto).ToList();

    /// <summary>The files a run writes: the bundle as one file, in volumes, or one file per document by the name pattern, then the ticked outputs, the manifest and the audit report. A single named destination file takes that name; every name is made safe and every size estimated.</summary>
    public static IReadOnlyList<ExportFile> Plan(ViewMatter view, ViewBundle bundle, ExportRequestDto r, NumberingDto numbering, string date, ExportSizes sizes)
    {
        var baseName = BaseName(view, bundle, r, date);
        var reserved = numbering.CoverPages + numbering.IndexPages;
        var rows = Rows(numbering);

        List<ExportFile> main = r.Form switch
        {
            ExportFormSingle => [File(baseName + ".pdf", ExportFileKind.Document, 1, numbering.TotalPages)],
            ExportFormVolumes volumes => VolumesFitting(volumes, numbering, rows, baseName, sizes.PerPage),
            _ => DocumentSections(FileNamePattern(view, bundle, FinalOf(bundle, r)), reserved, rows),
        };

        // Like BaseName, a number that is null or not positive is treated as a draft.
        var draft = r.FinalNumber is > 0 ? "issue " + Num(r.FinalNumber.Value) : Draft(view, bundle);
        var final = FinalOf(bundle, r);

        var outputs = Ticked(r.Outputs).SelectMany(kind =>
            Wrappers.TryGetValue(kind, out var w)
                ? new[] { new ExportFile(Dto($"{view.Name} - {w.What} - {draft}.pdf", ViewJson.Enum<ExportFileKind>(ViewJson.Name(kind)), w.Pages)) }
            : kind == OutputKind.Document || PolicyOutputs.PerDocument.Contains(kind) || PolicyOutputs.Unwritable.Contains(kind)
                ? FinalisedParts(view, bundle, final, kind, draft)
            : []);

        List<ExportFile> exports = [];
        // The manifest has no pages. Estimate keeps this byte figure and only marks it estimated.
        if (r.IncludeManifest) exports.Add(new(Dto($"{baseName} - manifest.json", ExportFileKind.Manifest, 0) with { Bytes = 18_000 }));
        if (r.IncludeAudit) exports.Add(new(Dto($"{baseName} - audit report.pdf", ExportFileKind.AuditReport, 14)));

        var files = main.Concat(outputs).Concat(exports).ToList();
        // A destination file name applies only when the run writes exactly one file. It is then
        // made safe like every other name.
        if (r.Destination is ExportDestinationFileDto { FileName: { Length: > 0 } name } && files.Count == 1)
            files[0] = files[0] with { Dto = files[0].Dto with { Name = name } };

        return [.. files.Select(f => f with
        {
            Dto = Estimate(f.Dto, sizes, r.Form is ExportFormSingle) with { Name = SafeName(f.Dto.Name) },
        })];
    }

    /// <summary>
    /// A Document output always brings an Index ahead of it unless Index is already ticked, so
    /// [Document] becomes [Index, Document]. Kinds ticked twice are kept twice.
    /// </summary>
    public static IEnumerable<OutputKind> Ticked(IReadOnlyList<OutputKind> outputs) => outputs.SelectMany(o => o is not OutputKind.Document || outputs.Contains(OutputKind.Index) ? (IEnumerable<OutputKind>)[o] : [OutputKind.Index, o]);

    /// <summary>The files of a per-document output. For a final, the files it recorded, with their stored checksums and page counts from the finalised numbering; otherwise one file named for the kind.</summary>
    static IEnumerable<ExportFile> FinalisedParts(ViewMatter view, ViewBundle bundle, Final? finalised, OutputKind kind, string draft)
    {
        var fileKind = ViewJson.Enum<ExportFileKind>(ViewJson.Name(kind));
        List<FinalOutput>? outputs = finalised?.Outputs.Where(o => o.Kind == kind).ToList();
        outputs ??= [];
        // Drafts, and finals that recorded no file of this kind, get one file named for the kind
        // with 0 pages.
        if (outputs.Count == 0) return [new ExportFile(Dto($"{view.Name} - {ViewJson.Name(kind)} - {draft}.pdf", fileKind, 0))];
        var numbering = view.FinalisedNumbering(bundle, finalised!);

        // Names come from both the run's pattern and "{id}", made safe. The first wins on a clash,
        // and a recorded name matching neither gets 0 pages.
        var pages = new[] { FileNamePattern(view, bundle, finalised), "{id}" }
            .SelectMany(p => OutputParts.PerDocument(numbering.CoverPages + numbering.IndexPages, Documents(numbering), p))
            .GroupBy(p => SafeName(p.Name)).ToDictionary(g => g.Key, g => g.First().Pages);

        return outputs.Select(o => new ExportFile(Dto(o.FileName, fileKind, pages.GetValueOrDefault(o.FileName)), Stored: o.Sha256));
    }

    /// <summary>A file name with the characters file systems refuse replaced, and no trailing dots or spaces before the extension.</summary>
    public static string SafeName(string name)
    {
        var safe = new string(name.Select(c => Unsafe.Contains(c) ? '_' : c).ToArray());
        var extension = Path.GetExtension(safe);
        // Trailing dots and spaces are trimmed before the extension, and an empty stem becomes
        // "_". For example "a:b. .pdf" becomes "a_b.pdf". A name without an extension is trimmed
        // as a whole.
        var stem = safe[..^extension.Length].TrimEnd('.', ' ');

        return (stem.Length == 0 ? "_" : stem) + extension;
    }

    /// <summary>The documents with labels and pages, each with its first output page.</summary>
    static List<(NumberingRowDto Row, int Index)> Rows(NumberingDto numbering)
    {
        // Document pages start after the cover and index. With 1 cover page, 2 index pages and
        // rows of 5 and 3 pages, the rows start at 4 and 9. Rows without a label or pages neither
        // appear nor advance the count.
        var page = numbering.CoverPages + numbering.IndexPages + 1;
        var rows = new List<(NumberingRowDto Row, int Index)>();
        foreach (var row in numbering.Rows.Where(x => !string.IsNullOrEmpty(x.Label) && x.PageCount > 0))
        {
            rows.Add((row, page));
            page += row.PageCount;
        }

        return rows;
    }

    /// <summary>A file's size: the bundle's known whole size for a single-file document, otherwise an estimate from its pages; the manifest keeps its own size.</summary>
    static ExportFileDto Estimate(ExportFileDto d, ExportSizes sizes, bool whole) => whole && d.Kind is ExportFileKind.Document && sizes.Whole is { } n
        ? d with { Bytes = n }
        : d.Kind is ExportFileKind.Manifest
            ? d with { Estimated = true }
            : d with { Bytes = Math.Max(1, d.Pages) * sizes.PerPage, Estimated = true };

    /// <summary>Splits the rows into volumes within the chosen page count or size. A row larger than the limit gets a volume of its own, and the first volume also holds the cover and index.</summary>
    static List<ExportFile> VolumesFitting(ExportFormVolumes a, NumberingDto numbering, List<(NumberingRowDto Row, int Index)> rows, string baseName, long perPage)
    {
        // A size limit becomes a page count at the per-page estimate. For example, 10 MB at
        // 300,000 bytes per page gives floor(33.3), which is 33 pages.
        var ceiling = a.Limit is ExportFormVolumesLimit.Pages ? a.MaxPages : (int)Math.Floor(a.MaxMb * 1_000_000 / perPage);
        var parts = new List<List<(NumberingRowDto Row, int Index)>> { new() };
        // The count starts with the cover and index pages, which always sit in the first volume.
        var used = numbering.CoverPages + numbering.IndexPages;
        foreach (var row in rows)
        {
            var current = parts[^1];
            // A new volume starts only when the current one has rows. A row over the limit
            // therefore gets its own volume, or joins the cover and index when it is the first
            // row.
            if (current.Count > 0 && used + row.Row.PageCount > ceiling) { parts.Add([row]); used = row.Row.PageCount; }
            else { current.Add(row); used += row.Row.PageCount; }
        }
        // The only empty volume is the first one, when there are no rows; a run with no rows then
        // has no volume files.
        parts.RemoveAll(p => p.Count == 0);

        return parts.Select((part, i) =>
        {
            var first = part[0];
            var last = part[^1];
            // The first volume starts at page 1 so that it covers the cover and index pages.
            var f = i == 0 ? 1 : first.Index;
            var t = last.Index + last.Row.PageCount - 1;
            var range = new ExportFileRangeDto
            {
                From = LabelRange(first.Row.Label).From,
                To = LabelRange(last.Row.Label).To,
                FirstTitle = first.Row.Title,
                LastTitle = last.Row.Title,
            };

            return File($"{baseName} - volume {Num(i + 1)} of {Num(parts.Count)}.pdf", ExportFileKind.Document, f, t) is var file ? file with { Dto = file.Dto with { Range = range } } : file;
        }).ToList();
    }

    static List<ExportFile> DocumentSections(string pattern, int reserved, List<(NumberingRowDto Row, int Index)> rows) =>
        OutputParts.PerDocument(reserved, Documents(rows), pattern).Select(p => File(p.Name, ExportFileKind.Document, p.Runs[0].First, p.Runs[0].Last)).ToList();

    /// <summary>The numbered documents, each with its first output page.</summary>
    public static IReadOnlyList<OutputDocument> Documents(NumberingDto numbering) => Documents(Rows(numbering));

    static List<OutputDocument> Documents(List<(NumberingRowDto Row, int Index)> rows) =>
        [.. rows.Select(x => new OutputDocument(x.Row.EntryId, x.Row.Title, x.Row.Label, x.Index, x.Row.PageCount))];

    /// <summary>The first and last label of a row's label range ("3–7" or "3").</summary>
    static (string From, string To) LabelRange(string label)
    {
        // The split is on an en dash, not a hyphen. "3–7" gives ("3", "7"), and "3" gives ("3",
        // "3").
        var s = label.Split('–');
        return (s[0], s.Length > 1 ? s[1] : s[0]);
    }

    /// <summary>
    /// The page count is never negative.
    /// </summary>
    static ExportFile File(string name, ExportFileKind kind, int first, int last) =>
        new(Dto(name, kind, Math.Max(0, last - first + 1)), first, last);

    /// <summary>
    /// A file of zero pages is still sized as one page.
    /// </summary>
    static ExportFileDto Dto(string name, ExportFileKind kind, int pages) => new() { Name = name, Kind = kind, Pages = pages, Bytes = Math.Max(1, pages) * BytesPerPage };

    /// <summary>Every verification check the engine would run, with the result the materialisation would record.</summary>
    public static VerificationDto Planned(ViewMatter view, ViewBundle bundle, NumberingDto numbering, string audienceId)
    {
        var numbered = view.OutputPages(bundle, numbering);
        // A mark with OCR confidence below 0.7 is low confidence. A mark without info counts as
        // fully confident.
        var marks = view.LiveMarks()
            .Where(x => view.State(x.Op) == OperationState.Applied && view.OutputReach(bundle, x.Op) && OnPages(numbered, x.Mark, x.Op))
            .Select(x => (x.Mark.DocumentId, Title: view.Doc(x.Mark.DocumentId)?.Title ?? "", Page: ViewMatter.PageOf(x.Mark, x.Op) ?? 1,
                Applies: view.AppliesSet(audienceId, view.MarkValues(x.Mark).Set), LowConfidence: (view.InfoOf(x.Mark.Id)?.OcrConfidence ?? 1) < 0.7f))
            .ToList();
        var entriesById = bundle.Entries.ToDictionary(e => e.Id);

        // Only labelled rows that are unchanged, changed or added are verified. Rows with any
        // other status are left out.
        var documents = numbering.Rows
            .Where(row => !string.IsNullOrEmpty(row.Label)
                && row.Status is NumberingRowStatus.Unchanged or NumberingRowStatus.Changed or NumberingRowStatus.Added)
            .Select(row =>
            {
                var documentId = entriesById.GetValueOrDefault(row.EntryId)?.DocumentId;

                // MarksRemoved counts only marks whose set applies to the audience. A
                // low-confidence mark sends its document to the reading list even when its set
                // does not apply.
                return new VerificationDocumentDto
                {
                    EntryId = row.EntryId,
                    DocumentTitle = row.Title,
                    MarksRemoved = marks.Count(m => m.Applies && m.DocumentId == documentId),
                    Status = marks.Any(m => m.DocumentId == documentId && m.LowConfidence)
                        ? VerificationDocumentStatus.ChangesToReadingList
                        : VerificationDocumentStatus.Verified,
                };
            }).ToList();

        return new VerificationDto
        {
            Status = VerificationStatus.Verified,
            MarksRemoved = documents.Sum(d => d.MarksRemoved),
            CheckByEye = [.. marks.Where(m => m.LowConfidence).Select(m => new VerificationCheckByEyeDto { DocumentTitle = m.Title, Page = m.Page })],
            Failures = [],
            Documents = documents,
        };
    }

    /// <summary>The planned result marked unchecked, without per-document results.</summary>
    public static VerificationDto Unchecked(VerificationDto planned) => planned with { Status = VerificationStatus.Unchecked, Documents = null };

    /// <summary>The pack's contents, from state alone.</summary>
    public static PackPreviewDto PackPreview(ViewMatter view, PackOptionsDto o) => new()
    {
        Documents = view.Library.Count,
        Versions = view.Library.Sum(d => d.Versions.Count),
        Bytes = view.Library.Sum(d => (long)d.PageCount * d.Versions.Count) * BytesPerPage,
        Redactions = view.Marks.Count(m => m.Kind == MarkKind.Removal),
        UnlockedCopies = view.Library.SelectMany(d => d.Versions.Where(v => v.Unlocked is not null).Select(v => new PackPreviewUnlockedCopyDto { Title = d.Title, By = v.Unlocked!.By })).ToList(),
        MatterTerms = view.Terms.Count,
        PendingOperations = view.Ops.Count(op => !op.IsGroup && view.State(op) == OperationState.Pending),
        HistoryRecords = view.Ops.Sum(op => op.History.Count),
        Blocked = o.AudienceId != view.OurSide ? new PackPreviewBlockedDto { ReasonKey = PackExternal, Params = new() { Audience = view.AudienceName(o.AudienceId) } } : null,
    };

    /// <summary>The content a pack copies, from state: every library version that exists, and every sourced version a pending operation puts in. Ordered library-first.</summary>
    internal static List<PackContent> PackContents(ViewMatter view) => [
        .. view.Library.SelectMany(d => d.Versions.SelectMany(v => new[] { v.Sha256, v.Unlocked?.Sha256 }.OfType<string>().Select(sha => new PackContent(sha, d.Title, v.Version)))),
        .. view.Ops.Where(o => (o.Kind == "adoptVersion" || o.Kind == "sourceChange.newDocument") && view.State(o) == OperationState.Pending && o.PayloadString("sha256") is not null)
            .Select(o => o.Kind == "adoptVersion"
                ? new PackContent(o.PayloadString("sha256"), view.Doc(o.DocumentId)?.Title ?? "", MatterJson.Int(o.Payload, "sourceVersion") ?? 1)
                : new PackContent(o.PayloadString("sha256"), o.PayloadString("title") ?? "", 1)),
    ];

    /// <summary>
    /// Invariant digits keep page keys and file names the same under every culture.
    /// </summary>
    static string Num(int n) => n.ToString(CultureInfo.InvariantCulture);

    /// <summary>The audience an export is for.</summary>
    public sealed record OutputAudience(string AudienceId);

    /// <summary>One redaction as an export sees it: the mark, its operation, the set it is redacted under, its rectangles, the output pages it lands on, and for a final the set it was frozen under.</summary>
    public sealed record ExportMark(Mark Mark, ViewOp Op, string RedactionSetId, IReadOnlyList<PdfRect> Rects, IReadOnlyList<int> Pages, string? FrozenSetId = null);

    /// <summary>One file an export writes, with the output pages it covers and, for a file a final recorded, its stored checksum.</summary>
    public sealed record ExportFile(ExportFileDto Dto, int? FirstPage = null, int? LastPage = null, string? Stored = null);

    /// <summary>The size estimate: bytes per page, and the bundle's whole size when known.</summary>
    public sealed record ExportSizes(long PerPage, long? Whole = null)
    {
        /// <summary>Estimates at the default bytes per page.</summary>
        public static readonly ExportSizes Estimate = new(BytesPerPage);
    }
}
