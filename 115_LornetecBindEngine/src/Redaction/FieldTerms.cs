using System.Text.RegularExpressions;
using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Redaction;

/// <summary>The out-of-body substitutions a bundle carries beside the output itself, and the audience's
/// do-not-write policy applied to them.</summary>
internal sealed record FieldTerms(
    IReadOnlyList<ValidationIssueDto> Warnings,
    IReadOnlySet<string> Held)
{
    /// <summary>A search criterion whose query reaches the court title.</summary>
    public const string InTitle = "termInTitle";

    /// <summary>A search criterion whose query reaches a cover-page element.</summary>
    public const string InDetails = "termInDetails";

    public static readonly FieldTerms None = new([], new HashSet<string>());

    internal const string FieldMark = " field";

    private static readonly Regex FrameworkPath = new("\\{[^{}]*\\}", RegexOptions.CultureInvariant);

    /// <summary>Whether the issue is one of this ledger's.</summary>
    public static bool Is(ValidationIssueDto issue) => issue.Key is InTitle or InDetails;

    /// <summary>Whether the issue is this ledger's <b>whole-name</b> warning — the bundle name or the
    /// matter name it reached.</summary>
    public static bool IsName(ValidationIssueDto issue) =>
        issue.Key == InDetails
        && issue.Params?.GetValueOrDefault("field")?.ToString() is "bundleName" or "matterName";

    /// <summary>The terms written into the view's out-of-body output. Counted against
    /// <paramref name="written"/>; <paramref name="audience"/> is named on each warning so the reader
    /// can say which audience the document was generated for.</summary>
    public static FieldTerms Of(ViewMatter view, ViewBundle bundle, CompiledQuery written, string? audience)
    {
        var warnings = new List<ValidationIssueDto>();
        var held = new HashSet<string>(StringComparer.Ordinal);

        foreach (var child in bundle.Root.Children) WalkTitles(child);

        var shown = DetailsView.ShownOf(view, bundle, null);

        if (view.PackOf(bundle).Templates.Cover.Enabled)
        {
            detail(shown.Court, "court");
            detail(shown.ClaimNumber, "caseNumber");
            detail(shown.CaseTitle, "caseTitle");
            // A party's name and role are checked separately under the same field, so hits in
            // either merge into a single "parties" warning.
            foreach (var party in shown.Parties.SelectMany(p => new[] { p.Name, p.Role }))
                detail(party, "parties");
            // The hearing's type and date, joined with a space and the empty ones dropped.
            detail(string.Join(' ', new[] { shown.Hearing.Type, shown.Hearing.Date }.Where(x => !string.IsNullOrEmpty(x))), "hearing");
            detail(shown.BundleTitle, "bundleTitle");
            detail(shown.PreparedBy, "preparedBy");
        }

        // The bundle title is checked here whatever the cover setting. When the cover block has
        // already checked it, the same key, null entry and field value refresh that warning rather
        // than add a second.
        detail(shown.BundleTitle, "bundleTitle");
        detail(bundle.Name, "bundleName");
        detail(view.Name, "matterName");

        return new FieldTerms(warnings, held);

        void detail(string? text, string name) => cover(text, InDetails, "field", name, null);

        void cover(string? text, string key, string paramName, string? paramValue, string? entryId)
        {
            if (string.IsNullOrEmpty(text)) return;
            var matched = PolicyOutputs.Hits(text, written);
            // Text with no hits adds no warning and holds nothing.
            if (matched is null || matched.Count == 0) return;
            held.UnionWith(matched);
            // Added or refreshed in place.
            var i = warnings.FindIndex(w =>
                w.Key == key && w.EntryId == entryId
                && Equals(w.Params[paramName], paramValue));
            var terms = matched.Select(TermOf);
            // A refresh merges the terms already on the warning with the new ones, so each key,
            // entry and field value keeps one warning whose term list only grows.
            if (i >= 0) terms = terms.Concat((IEnumerable<string>)warnings[i].Params["terms"]!);
            var issue = new ValidationIssueDto
            {
                Severity = ValidationIssueSeverity.Warning,
                Key = key,
                EntryId = entryId,
                Params = new Dictionary<string, object?>
                {
                    [paramName] = paramValue,
                    // Sorted and distinct, ascending ordinal.
                    ["terms"] = terms.Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal).ToList(),
                    ["audience"] = audience,
                },
            };
            if (i >= 0) warnings[i] = issue;
            else warnings.Add(issue);
        }

        void WalkTitles(TreeNode node)
        {
            if (node is TreeSection section)
            {
                // The entry id keeps two sections with the same title on separate warnings.
                cover(section.Title, InTitle, "title", section.Title, section.Id);
                foreach (var child in section.Children) WalkTitles(child);
            }
            else if (((TreeEntry)node).Entry is { State: EntryState.Live } entry)
            {
                var title = view.EntryTitle(entry);
                cover(title, InTitle, "title", title, entry.Id);
            }
        }
    }

    /// <summary><see cref="Of"/> under the query the audience writes. Empty when that query cannot
    /// be planned.</summary>
    public static FieldTerms ForAudience(ViewMatter view, ViewBundle bundle, string? audienceId,
        FindPatterns patterns, Func<string, int, DocumentText> textOf) =>
        WrittenFor(view, bundle, audienceId, patterns, textOf) is { } written
            ? Of(view, bundle, written, view.AudienceName(audienceId))
            : None;

    /// <summary>The query the audience's terms write — <see cref="Of"/>'s <c>written</c>. Null when
    /// planning raises a <see cref="RedactionPlanException"/>.</summary>
    public static CompiledQuery? WrittenFor(ViewMatter view, ViewBundle bundle, string? audienceId,
        FindPatterns patterns, Func<string, int, DocumentText> textOf)
    {
        // Entries without a document id are dropped.
        var cleared = bundle.Entries.Where(e => e.State == EntryState.Live)
            .Select(e => e.DocumentId)
            .OfType<string>().ToHashSet(StringComparer.Ordinal);
        try
        {
            return VerificationPlanner.AppliedTerms(view, audienceId, patterns,
                (mark, op) => BundleMarks.HitText(view, mark, op, textOf(mark.DocumentId, mark.SourceVersion)),
                cleared).Written;
        }
        catch (RedactionPlanException)
        {
            // A planning failure means no warnings and no held terms for this audience.
            return null;
        }
    }

    /// <summary>The matched literals of the do-not-write policy in <paramref name="text"/>. Framework
    /// path segments ({…}) are stripped first.</summary>
    public static IReadOnlyList<string> PackHits(string text, CompiledQuery written) =>
        string.IsNullOrEmpty(text) ? [] : PolicyOutputs.Hits(FrameworkPath.Replace(text, "\u0001"), written);

    /// <summary>Whether a <c>termInOutput</c> finding on a name head names a held term.</summary>
    public bool Covers(CheckFinding finding)
    {
        if (finding.Kind != "termInOutput") return false;
        var (_, term, nameHead) = Parse(finding.Detail);
        return nameHead && Held.Contains(term);
    }

    /// <summary>Per output, the document ids not held together with every pinned id.</summary>
    public IEnumerable<(OutputKind Kind, string Id)> Unheld(
        IEnumerable<(OutputKind Kind, IReadOnlyList<string> Document, IReadOnlyList<string> Pinned)> outputs) =>
        outputs.SelectMany(a => a.Document.Where(id => !Held.Contains(id)).Union(a.Pinned, StringComparer.Ordinal)
            .Select(id => (a.Kind, id)));

    /// <summary>Splits a <c>termInOutput</c> detail at its first space into key and term, and tells
    /// whether it ended in the field mark.</summary>
    public static (string Key, string Term, bool NameHead) Parse(string? detail)
    {
        var nameHead = detail?.EndsWith(FieldMark, StringComparison.Ordinal) is true;
        // For example, "k some term field" gives key "k", term "some term" and a name head. Text
        // with no space comes back whole as the key, with an empty term.
        var rest = nameHead ? detail![..^FieldMark.Length] : detail ?? "";
        string term, name;

        var split = rest.Split(' ', 2);
        if (split is [var head, var tail]) { name = head; term = tail; }
        else return (rest, "", nameHead);

        return (name, term, nameHead);
    }

    /// <summary>A quoted criterion token's inner term.</summary>
    public static string TermOf(string criterionId) =>
        criterionId is ['"', .., '"'] ? criterionId[1..^1] : criterionId;

    /// <summary>Whether a result may be delivered: it has been verified, and every warning of this
    /// ledger on it has been acknowledged.</summary>
    public static bool Exportable(GenerateResultDto result, IReadOnlyList<ValidationIssueDto> acknowledged)
    {
        var acked = acknowledged.Select(FinaliseHandlers.WarningKey).ToHashSet(StringComparer.Ordinal);
        // Any status other than NotVerified passes. A result with none of this ledger's warnings
        // needs no acknowledgement.
        return result.Verification.Status != VerificationStatus.NotVerified
            && result.Validation.Issues.Where(Is).All(w => acked.Contains(FinaliseHandlers.WarningKey(w)));
    }
}
