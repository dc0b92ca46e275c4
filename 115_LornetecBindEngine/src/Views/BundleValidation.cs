using Lornetec.Bind.Text;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views;

/// <summary>What a bundle is missing and what's wrong with it, per the rule pack.
/// Every text is a key with its values — the reader renders.</summary>
internal static class BundleValidation
{
    /// <summary>Used when the pack names no required details.</summary>
    private static readonly RequiredDetail[] Always =
        [RequiredDetail.BundleTitle, RequiredDetail.CaseTitle, RequiredDetail.Court];

    public static ValidationReportDto Of(ViewMatter view, ViewBundle bundle,
        ValidationInputs? inputs = null)
    {
        // With no inputs, every lookup on them finds nothing, and the page limit and free-standing
        // issues are absent.
        inputs ??= new ValidationInputs();
        var pack = view.PackOf(bundle);
        // Once prepared, the checks on details, names, index columns and documents are skipped.
        var prepared = bundle.State == BundleState.Prepared;  // its details are locked
        var issues = new List<ValidationIssueDto>();

        // A rule pack that asks for a note on anything it changed — and this
        // revision has none, neither when it was started nor now.
        if (bundle.State == BundleState.Draft && bundle.RevisionKind == RevisionKind.Revision
            && pack.ChangePolicy.NoteRequired
            && string.IsNullOrWhiteSpace(view.Ops
                .LastOrDefault(o => o.Kind == "startRevision"
                    && o.BundleId == bundle.Id && view.State(o) == OperationState.Committed)?.Row.Note)
            && string.IsNullOrWhiteSpace(inputs.FinalNote))
            issues.Add(new ValidationIssueDto
            {
                Severity = ValidationIssueSeverity.Error, Key = "noteRequired",
            });

        if (!prepared)
        {
            // The details the rule pack requires, and the cover fields it asks for.
            var shown = DetailsView.ShownOf(view, bundle);
            issues.AddRange(Incomplete(shown, pack).Select(f => Error("required",
                new Dictionary<string, object?> { ["field"] = ViewJson.Name(f) })));
            issues.AddRange(IncompleteFields(shown, pack).Select(label =>
                Error("requiredField", new Dictionary<string, object?> { ["label"] = label })));
        }

        // Entry ids must be unique, or ToDictionary throws. Every id PartyMissing returns must be
        // one of them.
        var entries = bundle.Entries.ToDictionary(e => e.Id);
        // This includes document ids of excluded entries, so their pending source changes are
        // counted too.
        var here = bundle.Entries.Select(e => e.DocumentId).OfType<string>().ToHashSet(StringComparer.Ordinal);

        // A party the panel says is missing, reported on the entry it belongs to.
        issues.AddRange(view.PartyMissing(bundle).Select(id => Error("partyMissing",
            new Dictionary<string, object?> { ["title"] = view.EntryTitle(entries[id]) }, id)));

        // Documents that need a password or could not be prepared.
        issues.AddRange(PreparationIssues(view, bundle, inputs));

        // Changes a source check found in this bundle's documents and that are still pending.
        var sourceChanges = view.Ops.Count(o => o.Row.Origin == "sourceCheck"
            && view.State(o) == OperationState.Pending
            && o.DocumentId is { } documentId && here.Contains(documentId));
        if (sourceChanges > 0 && !prepared)
            issues.Add(Warning("sourceChanges",
                new Dictionary<string, object?> { ["count"] = sourceChanges }));

        if (!prepared)
            issues.AddRange(NamesNotScanned(view, bundle));

        // A template the library has withdrawn. Once per bundle: this is a
        // statement about the rule pack, not about any one entry of it.
        if (bundle.State is BundleState.Draft or BundleState.Review)
            if (inputs.NoteOf(pack) is { Withdrawn: true } note)
                issues.Add(TemplateWithdrawn(view, bundle, pack, note,
                    inputs.AllowUpdateInMatter));

        if (!prepared)
            issues.AddRange(view.EmptyIndexColumns(bundle).Select(c => IndexColumnEmpty(view, bundle, c)));

        if (!prepared)
            issues.AddRange(DocumentIssues(view, bundle, inputs));

        // These issues are passed through as given.
        if (!prepared)
            issues.AddRange(inputs.FieldTerms);

        // A page ceiling someone else set for us, and we are past it.
        if (inputs.PageLimit is > 0 and var limit)
        {
            // A null or zero limit skips this check. It applies even once the bundle is prepared,
            // and a count equal to the limit passes.
            var pages = view.NumberingOf(bundle).TotalPages;
            if (pages > limit) issues.Add(Error("pageLimit",
                new Dictionary<string, object?> { ["pages"] = pages, ["limit"] = limit }));
        }

        return new ValidationReportDto { Issues = issues };
    }

    /// <summary>The required details still blank.</summary>
    public static IEnumerable<RequiredDetail> Incomplete(DetailsShown shown,
        RulePack pack) =>
        Required(pack).Where(f => f switch
        {
            RequiredDetail.BundleTitle => string.IsNullOrWhiteSpace(shown.BundleTitle),
            RequiredDetail.PreparedBy => string.IsNullOrWhiteSpace(shown.PreparedBy),
            RequiredDetail.CaseTitle => string.IsNullOrWhiteSpace(shown.CaseTitle),
            RequiredDetail.ClaimNumber => string.IsNullOrWhiteSpace(shown.ClaimNumber),
            RequiredDetail.Court => string.IsNullOrWhiteSpace(shown.Court),
            RequiredDetail.Parties => shown.Parties.Count == 0,
            RequiredDetail.Hearing => string.IsNullOrWhiteSpace(shown.Hearing.Type)
                || string.IsNullOrWhiteSpace(shown.Hearing.Date),
            _ => false,
        });

    /// <summary>The pack's required details, in the pack's own order, that its
    /// cover can show — the bundle title always can.</summary>
    private static IEnumerable<RequiredDetail> Required(RulePack pack)
    {
        // Only details some cover field maps to can be required, plus the bundle title. With the
        // cover disabled, the set is just BundleTitle. Cover fields that map to no detail are
        // dropped by OfType.
        var shown = (pack.Templates.Cover.Enabled
                ? CoverFields.Of(pack.Templates).Select(f => CoverFields.Detail(f.Field)).OfType<RequiredDetail>()
                : Enumerable.Empty<RequiredDetail>())
            .Append(RequiredDetail.BundleTitle)
            .ToHashSet();
        // A null list falls back to Always. An empty list requires nothing.
        return (pack.RequiredDetails ?? Always).Where(shown.Contains);
    }

    /// <summary>Cover fields the pack requires that are still blank. Empty if the
    /// pack's cover is not enabled — required fields have meaning only there.</summary>
    public static IEnumerable<string> IncompleteFields(DetailsShown shown, RulePack pack)
    {
        var tpl = pack.Templates;
        // With the cover disabled, there are no required fields to report.
        if (!tpl.Cover.Enabled) return [];
        // A null Fields map counts every required label as blank.
        return CoverFields.RequiredLabels(tpl).Where(label =>
            string.IsNullOrWhiteSpace(shown.Fields?.GetValueOrDefault(label)));
    }

    /// <summary>One issue per included document that needs a password, or whose
    /// preparation failed, with the reason and page where known.</summary>
    private static IEnumerable<ValidationIssueDto> PreparationIssues(ViewMatter view,
        ViewBundle bundle, ValidationInputs inputs)
    {
        foreach (var entry in bundle.Entries.Where(e => e.State == EntryState.Included
                     && e.DocumentId != null))
        {
            var version = view.VersionOf(entry);
            // With no version, no preparation is looked up and the entry yields no issue.
            var prepared = version is null ? null : inputs.PreparationOf(entry.DocumentId!, version.Value);
            var title = view.EntryTitle(entry);
            // Needing a password is reported instead of a failure, so each entry yields at most
            // one preparation issue.
            if (prepared is PrepareChangedEvent { State: PreparationState.NeedsPassword })
            {
                yield return Error("documentNeedsPassword",
                    new Dictionary<string, object?> { ["title"] = title }, entry.Id);
                continue;
            }
            if (prepared is not { State: PreparationState.Failed } changed) continue;
            yield return Error("documentFailed", new Dictionary<string, object?>
            {
                ["title"] = title,
                ["reasonKey"] = changed.Reason is { } reason ? ViewJson.Name(reason) : "internal",
                ["page"] = changed.Page ?? (object?)"",
            }, entry.Id);
        }
    }

    /// <summary>Per included document: links to pages the bundle leaves out, links
    /// that cannot be resolved, bookmarks to pages left out, pages without a text
    /// layer and documents missing at their source. Then, once per source, a source
    /// whose last check failed.</summary>
    private static IEnumerable<ValidationIssueDto> DocumentIssues(ViewMatter view,
        ViewBundle bundle, ValidationInputs inputs)
    {
        var withDocuments = EntriesWithDocuments(view, bundle);
        var notSearchable = NotSearchableOf(view, bundle, inputs).ToLookup(p => p.EntryId);
        // Both sources are merged on (entry, page, target). DistinctBy keeps the first, so a
        // reason from BundleLinks wins over a LinkWarning for the same link.
        var unresolved = BundleLinks.Unresolved(view, bundle)
            .Select(u => (EntryId: u.Item1.Id, Page: u.Item2, Target: u.Item3, Reason: u.Item4))
            .Concat(inputs.LinkWarnings.Select(w => (EntryId: w.EntryId, Page: w.Page,
                Target: w.TargetDocumentId,
                Reason: w.Reason == LinkWarningReason.InRedaction ? "inRedaction" : "targetNotOutput")))
            .DistinctBy(u => (u.EntryId, u.Page, u.Target))
            .ToLookup(u => u.EntryId);

        foreach (var (entry, doc, pages) in withDocuments)
        {
            var title = view.EntryTitle(entry);
            var text = view.VersionOf(entry) is { } version ? inputs.TextOf(doc.Id, version) : null;

            // Only links from a printed page are checked. A link counts as broken when it targets
            // a page of the same document that the bundle leaves out.
            foreach (var link in (text?.Links ?? []).Where(l => pages.Contains(l.Page) && !pages.Contains(l.Target)))
                yield return Warning("linkBroken", new Dictionary<string, object?>
                {
                    ["title"] = title, ["page"] = link.Page, ["target"] = link.Target,
                }, entry.Id);

            foreach (var u in unresolved[entry.Id])
            {
                var p = new Dictionary<string, object?>
                {
                    ["title"] = title, ["page"] = u.Page, ["target"] = view.Doc(u.Target)?.Title ?? u.Target,
                };
                if (u.Reason == "inRedaction") p["context"] = "inRedaction";
                yield return Warning("linkUnresolved", p, entry.Id);
            }

            foreach (var bookmark in (text?.Bookmarks ?? []).Where(b => !pages.Contains(b.Page)))
                yield return Warning("bookmarkTargetMissing", new Dictionary<string, object?>
                {
                    ["title"] = title, ["bookmark"] = bookmark.Title, ["target"] = bookmark.Page,
                }, entry.Id);

            var notText = notSearchable[entry.Id].ToList();
            // Withheld pages get their own key, so one entry can yield two warnings. An empty
            // group is skipped.
            foreach (var (key, group) in new[]
                     {
                         ("notSearchable", notText.Where(p => p.Reason != TextLayerNotSearchableReason.Withheld)),
                         ("textLayerWithheld", notText.Where(p => p.Reason == TextLayerNotSearchableReason.Withheld)),
                     })
            {
                var numbers = group.Select(p => p.Page).ToList();
                if (numbers.Count == 0) continue;
                // For example, pages 3, 7 and 12 give "3, 7, 12" with a count of 3.
                yield return Warning(key, new Dictionary<string, object?>
                {
                    ["title"] = title, ["pages"] = string.Join(", ", numbers), ["count"] = numbers.Count,
                }, entry.Id);
            }

            // Null means not known to be missing, so no warning is given.
            if (doc.MissingAtSource == true)
                yield return Warning("missingAtSource",
                    new Dictionary<string, object?> { ["title"] = title }, entry.Id);
        }

        var checks = CatalogViews.SourceChanges(view);
        // One warning per distinct source, compared ordinally. Only the last check listed for that
        // source counts.
        foreach (var sourceId in withDocuments.Select(o => o.Doc.SourceId).Distinct(StringComparer.Ordinal))
        {
            var check = checks.LastOrDefault(c => c.SourceId == sourceId);
            // No check, or a check without an error key, means the source was reached.
            if (check?.ErrorKey is null) continue;
            // There is no entry id, because a source can serve many entries. The source name is
            // used when known; otherwise the context is "files".
            yield return Warning("sourceUnreachable", check.SourceName is { } name
                ? new Dictionary<string, object?> { ["source"] = name }
                : new Dictionary<string, object?> { ["context"] = "files" });
        }
    }

    /// <summary>
    /// Every printed PDF page that will not carry a text layer, and why.
    /// </summary>
    public static IReadOnlyList<TextLayerNotSearchableDto> NotSearchableOf(
        ViewMatter view, ViewBundle bundle, ValidationInputs inputs)
    {
        // True when the pack turns the OCR text layer off, and null otherwise. When null,
        // recognised pages are judged by the 0.7 confidence threshold alone.
        var everRecognised = view.PackOf(bundle).OcrTextLayer == TextLayerPolicy.Off ? true : (bool?)null;
        return [.. (from o in EntriesWithDocuments(view, bundle)
                    let text = view.VersionOf(o.Entry) is { } v ? inputs.TextOf(o.Doc.Id, v) : null
                    from p in text?.Pages ?? []
                    where o.Pages.Contains(p.Page)
                    let reason = NotSearchableReason(p, everRecognised)
                    where reason != null
                    select new TextLayerNotSearchableDto
                    {
                        // The reason strings must parse to TextLayerNotSearchableReason.
                        // DocumentIssues relies on "withheld" becoming Withheld.
                        EntryId = o.Entry.Id, DocumentId = o.Doc.Id,
                        DocumentTitle = view.EntryTitle(o.Entry),
                        Page = p.Page, Reason = ViewJson.Enum<TextLayerNotSearchableReason>(reason),
                    })];
    }

    /// <summary>The included entries whose document we have, with the pages of it
    /// the bundle prints.</summary>
    private static List<(Entry Entry, LibraryDocument Doc, HashSet<int> Pages)> EntriesWithDocuments(
        ViewMatter view, ViewBundle bundle) =>
        bundle.Entries
            .Where(e => e.State == EntryState.Included && view.Doc(e.DocumentId!) != null)
            .Select(e => (e, view.Doc(e.DocumentId!)!, view.PagesOf(e).ToHashSet()))
            .ToList();

    /// <summary>Entries whose document a group run reported as having names not
    /// scanned, and that no later run over the people or address patterns reached.</summary>
    private static IEnumerable<ValidationIssueDto> NamesNotScanned(ViewMatter view, ViewBundle bundle)
    {
        var scanned = new Dictionary<string, int>(StringComparer.Ordinal);
        var withheld = new Dictionary<string, int>(StringComparer.Ordinal);
        for (var i = 0; i < view.Ops.Count; i++)
        {
            var op = view.Ops[i];
            if (op.Kind != "group") continue;
            var ran = op.Payload["namesNotScanned"] as System.Text.Json.Nodes.JsonArray ?? [];
            // Later group ops overwrite earlier ones, so each document keeps the index of its
            // latest report.
            foreach (var at in ran) scanned[(string)at!["documentId"]!] = i;
            if (op.Payload["run"]?["request"] is not System.Text.Json.Nodes.JsonObject request
                || request["patternIds"] is not System.Text.Json.Nodes.JsonArray ids) continue;
            // Aliased pattern ids are unaliased before matching. A null id becomes "", which never
            // matches.
            if (!SuggestCoverage.Unalias(ids.Select(id => (string?)id ?? ""))
                    .Any(id => id is "people" or "addresses")) continue;
            var reach = System.Text.Json.JsonSerializer.Deserialize<Reach>(
                request["reach"]!.ToJsonString(), BindJson.Options)!;
            foreach (var doc in view.DocumentsIn(reach)) withheld[doc.Id] = i;
        }

        // Compares op positions, with -1 meaning never. Reported at op 4 and reached by a people
        // run at op 7 gives no warning; reported again at op 9 warns. Excluded entries are
        // skipped, but any other state is checked.
        return from entry in bundle.Entries
               where entry.DocumentId is { } at && entry.State != EntryState.Excluded
                   && scanned.GetValueOrDefault(at, -1) > withheld.GetValueOrDefault(at, -1)
               select Warning("namesNotScanned", new Dictionary<string, object?>
               {
                   ["title"] = view.EntryTitle(entry),
               }, entry.Id);
    }

    /// <summary>A withdrawn template: the version on offer where this bundle alone
    /// uses the pack and may take it, otherwise why it can't.</summary>
    private static ValidationIssueDto TemplateWithdrawn(ViewMatter view, ViewBundle bundle, RulePack pack,
        RulePackLibraryNoteDto note, bool allowUpdate)
    {
        // Any other bundle in the matter with the same pack id makes the pack shared.
        var shared = view.Bundles.Any(s => s.Id != bundle.Id && s.Row.RulePackId == pack.Id);
        // A version is offered only when no other bundle uses the pack, updating is allowed, and
        // the note names one. Otherwise the context is "shared" whenever the pack is shared, and
        // "noneOffered" in every other case, including when updating is not allowed.
        return !shared && allowUpdate && note.OfferedVersion is { } offered
            ? Warning("templateWithdrawn",
                new Dictionary<string, object?> { ["pack"] = pack.Name, ["version"] = offered })
            : Warning("templateWithdrawn",
                new Dictionary<string, object?> { ["pack"] = pack.Name, ["context"] = shared ? "shared" : "noneOffered" });
    }

    /// <summary>Why a page will carry no text layer; null when it will.</summary>
    private static string? NotSearchableReason(PageText? p, bool? everRecognised)
    {
        // Arms are tried in order. A photo or handwritten page is reported by its class whatever
        // its origin, and a blank page never is. Only recognised pages that carry a confidence
        // reach the last three arms.
        return p switch
        {
            { Class: PageClass.Photo } => "photo",
            { Class: PageClass.Handwriting } => "handwriting",
            { Class: PageClass.Blank } => null,
            { Origin: TextOrigin.OcrFailed } => "ocrFailed",
            { Origin: TextOrigin.Extracted } => null,
            { Confidence: null } => null,
            _ when everRecognised is { } recognised => recognised ? "withheld" : null,
            { Confidence: < 0.7f } => "lowConfidence",
            _ => null,
        };
    }

    private static ValidationIssueDto Error(string key,
        Dictionary<string, object?> p, string? entryId = null) => new()
    {
        Severity = ValidationIssueSeverity.Error,
        Key = key,
        Params = p,
        EntryId = entryId,
    };

    /// <summary>An index column that has no text. For the description and e-mail
    /// columns, the first included document locates it.</summary>
    private static ValidationIssueDto IndexColumnEmpty(ViewMatter view, ViewBundle b, IndexColumn column)
    {
        var p = new Dictionary<string, object?> { ["column"] = ViewJson.Name(column) };
        // Only the description and e-mail columns are located on an entry, and only if some
        // included entry has a document. Otherwise the issue belongs to the whole bundle.
        if (column is IndexColumn.Description or IndexColumn.Emails
            && b.Entries.FirstOrDefault(e => e.State == EntryState.Included && e.DocumentId is not null) is { } entry)
        {
            p["context"] = "document";
            p["title"] = view.EntryTitle(entry);
            return Warning("indexColumnEmpty", p, entry.Id);
        }
        return Warning("indexColumnEmpty", p);
    }

    private static ValidationIssueDto Warning(string key,
        Dictionary<string, object?> p, string? entryId = null) => new()
    {
        Severity = ValidationIssueSeverity.Warning,
        Key = key,
        Params = p,
        EntryId = entryId,
    };
}
