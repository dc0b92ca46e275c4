/*
 * Builds the inputs for the verification exchange. Plan checks that the given redaction plan
 * hashes to the expected rewritten-plan hash, serializes it with two queries, and splits the pages
 * into fixed-size ranges. AppliedTerms builds an applied query and an exemption query from the
 * marks in a view that are Applied and whose values apply to the audience. Pattern criteria are
 * compiled to regexes and rerun over each hit's text. The strings they match are added, with
 * quoted criteria and matter terms, as literal term queries.
 */
namespace Lornetec.Bind.Engine.Redaction;

using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;
using System.Text.RegularExpressions;
using static Lornetec.Bind.Text.Criterion;

/// <summary>Assembles the verification exchange bytes, staggered ranges, and appliedness queries.</summary>
/// <see href="vrs://s3/VerificationMatrix#claim-stagger-20">20-page stagger ranges</see>
internal static class VerificationPlanner
{
    private const int PageStagger = 20;

    /// <summary>Assemble the filtered verification request, precondition-gated on rewritten_plan_hash.</summary>
    public static VerificationRequest Plan(RedactionPlan plan, string rewrittenPlanHash, CompiledQuery appliedTerms, TermExemptions exempt, int pageCount)
    {
        // The hash is taken over the plan passed in, so a different plan stops here before any
        // bytes are built.
        if (VerifyJson.Hash(plan) != rewrittenPlanHash) throw new InvalidOperationException("the verification plan is not the plan S3 was rewritten from");
        var request = new VerifyRequest(plan, appliedTerms, exempt);
        var bytes = VerifyJson.Bytes(request);
        // Ceiling division gives one inclusive, 1-based range per started block of 20 pages: 45
        // pages give 1–20, 21–40 and 41–45, and 0 pages give no ranges.
        var ranges = Enumerable.Range(0, (pageCount + PageStagger - 1) / PageStagger).Select(i => new PageRange(i * PageStagger + 1, Math.Min(pageCount, (i + 1) * PageStagger))).ToList();
        return new VerificationRequest(request, bytes, Sha256Hex.Of(bytes), ranges);
    }

    /// <summary>APPLIED-narrowed appliedness queries with their exemptions.</summary>
    public static AppliedQueries AppliedTerms(ViewMatter view, string audienceId, FindPatterns findPatterns, Func<Mark, ViewOp, string?> hitText, IReadOnlySet<string> output)
    {
        // Criteria wrapped in double quotes are literal terms; the rest are pattern ids looked up
        // in the catalogue.
        bool eligible(string c) => !c.StartsWith('"'); // TERM hits have no pattern and no enumerable text
        IEnumerable<string> criteriaOf(Mark mark) => [mark.Criterion!, .. view.CoversOf(mark.Id)];
        var applied = view.LiveMarks().Where(x => x.Item1.Criterion is not null && view.State(x.Item2) == OperationState.Applied && view.AppliesSet(audienceId, view.MarkValues(x.Item1).Item1)).ToList();
        RedactionPlanException Fail(string c, string why) => new("applied pattern " + c + " " + why, [.. applied.Where(x => criteriaOf(x.Item1).Contains(c)).Select(x => x.Item1.Id)]);
        var appliedPatterns = new List<Pattern>();
        // Each distinct pattern criterion, covers included, is compiled once in ordinal order; a
        // missing or uncompilable one fails with the ids of every applied mark using it.
        foreach (var c in applied.SelectMany(x => criteriaOf(x.Item1)).Where(eligible).Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal))
        {
            var rec = findPatterns.Catalogue.FirstOrDefault(p => p.Id == c) ?? throw Fail(c, "is not in the catalogue");
            var net = QueryCompiler.ToNet(QueryCompiler.CompilePattern(rec, QueryCompiler.UsesRegex(rec, findPatterns.AllowRegex))) ?? throw Fail(c, "does not compile");
            // A catalogue entry without a check gets ASCII_EDGE.
            appliedPatterns.Add(new Pattern(c, Origin.BIND, net, rec.Check ?? PatternCheck.ASCII_EDGE));
        }
        var compiled = appliedPatterns.ToDictionary(p => p.Id, p => new System.Text.RegularExpressions.Regex(p.Regex, RegexOptions.CultureInvariant), StringComparer.Ordinal);
        var hitFault = new List<string>();
        var recorded = new List<string>();
        foreach (var (mark, op) in applied.Where(x => !x.Item1.Criterion!.StartsWith('"')))
        {
            var text = hitText(mark, op);
            // Only the mark's own criterion is rerun, and whitespace-only matches are dropped;
            // found strings become literal terms below.
            var caught = text is null ? [] : compiled[mark.Criterion!].Matches(text).Select(mtch => mtch.Value).Where(v => !string.IsNullOrWhiteSpace(v)).ToList();
            // A hit with no matches is a fault only when its document is in the output set;
            // otherwise it is skipped.
            if (caught.Count > 0) recorded.AddRange(caught);
            else if (output.Contains(mark.DocumentId)) hitFault.Add(mark.Id);
        }
        if (hitFault.Count > 0) throw new RedactionPlanException("applied pattern hits whose text can't be read", hitFault);
        // For each criterion of every live mark, applied or not, records whether that mark's
        // values apply to the audience.
        var spaces = view.LiveMarks().Where(x => x.Item1.Criterion is not null)
            .SelectMany(x => criteriaOf(x.Item1).Select(c => (c, view.AppliesSet(audienceId, view.MarkValues(x.Item1).Item1))))
            .ToLookup(x => x.Item1, x => x.Item2, StringComparer.Ordinal);
        // Strips the quotes from quoted criteria, then adds matter terms that are not HELD_ONLY
        // and pass hidden, plus the recorded hit strings. The result is deduplicated, sorted and
        // requoted as matter terms.
        List<Criterion> queries(Func<MatterTerm, bool> hidden, Func<Mark, ViewOp, IEnumerable<string>> criteriaOfOp) =>
            applied.SelectMany(x => criteriaOfOp(x.Item1, x.Item2)).Where(c => c.StartsWith('"')).Select(c => c[1..^1])
                .Concat(view.Terms.Where(t => t.Use != MatterTermUse.HELD_ONLY && hidden(t)).Select(t => t.Text))
                .Concat(recorded)
                .Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal)
                .Select(t => (Criterion)new Term("\"" + t + "\"", Origin.MATTER, t)).ToList();
        bool exempted(MatterTerm t)
        {
            var reaches = spaces["\"" + t.Text + "\""];
            // A term reached by any mark is exempt if at least one such mark applies; an unreached
            // term falls back to its own redaction set.
            return reaches.Any() ? reaches.Any(h => h) : view.AppliesSet(audienceId, t.RedactionSetId);
        }
        var appliedQuery = new CompiledQuery([.. appliedPatterns, .. queries(t => view.AppliesSet(audienceId, t.RedactionSetId), (mark, _) => criteriaOf(mark))], false, false);
        // Uses the mark's criterion and only the covers searched for that operation, where the
        // applied query uses all of the mark's covers.
        var exempt = new CompiledQuery(queries(exempted, (mark, op) => [mark.Criterion!, .. view.SearchedCoversOf(mark, op)]), false, false);
        return new AppliedQueries(appliedQuery, exempt);
    }
}
