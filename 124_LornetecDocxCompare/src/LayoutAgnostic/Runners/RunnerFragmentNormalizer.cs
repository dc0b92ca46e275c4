using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lornetec.Docx.Format.Numbering.Ordinals;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.LayoutAgnostic.Runners;

/// <summary>
/// Collapses runs of consecutive sections whose runner references differ only by literal page numbers into one
/// shared part, whose page-number literals are replaced by page field atoms allocated through
/// <see cref="PageFieldSentinelAllocator"/>.
/// </summary>
internal sealed class RunnerFragmentNormalizer
{
    private readonly PageFieldSentinelAllocator pageFieldSentinels;

    public RunnerFragmentNormalizer(PageFieldSentinelAllocator pageFieldSentinels)
    {
        this.pageFieldSentinels = pageFieldSentinels;
    }

    /// <summary>
    /// Normalizes every runner kind, for every reference type present in the sections.
    /// </summary>
    public void Normalize(RunnerUnitStore store, IReadOnlyList<Section> sections, IReadOnlyList<XName> runnerKinds)
    {
        foreach (XName kind in runnerKinds)
        {
            foreach (string type in RunnerSectionModel.TypesPresent(sections, kind))
            {
                CollapseFragmentRuns(store, sections, kind, type);
            }
        }
    }
    /// <summary>
    /// Finds maximal runs of consecutive sections whose effective references of one kind and type exist in the store
    /// and share the same token shape, and collapses each run that holds at least two distinct parts and whose
    /// utterances agree.
    /// </summary>
    /// <param name="store">The runner part store the operation populates.</param>
    /// <param name="sections">The laid-out document's sections, in document order.</param>
    /// <param name="kind">The runner reference kind (header/footer reference element name).</param>
    /// <param name="type">The normalized section type the references must share to collapse together.</param>
    private void CollapseFragmentRuns(RunnerUnitStore store, IReadOnlyList<Section> sections, XName kind, string type)
    {
        List<string> effective = Enumerable.Range(0, sections.Count)
            .Select(s => RunnerSectionModel.EffectiveReference(sections, s, kind, type)).ToList();
        int i = 0;
        while (i < sections.Count)
        {
            string? first = effective[i];
            // A section with no effective reference, or one whose part is not in the store, cannot
            // start a run and is skipped alone.
            if (first == null || !store.Contains(first)) { i++; continue; }
            string shape = RunnerPageTokenizer.ShapeKey(store.Units(first));
            int j = i + 1;
            while (j < sections.Count)
            {
                string? id = effective[j];
                // The run ends at the first section whose part is missing or whose token shape
                // differs from the first part's.
                if (id == null || !store.Contains(id) || RunnerPageTokenizer.ShapeKey(store.Units(id)) != shape) { break; }
                j++;
            }
            // A run is collapsed only when it holds at least two distinct part ids; a run whose
            // sections all point at one part has nothing to merge.
            if (Enumerable.Range(i, j - i).Select(s => effective[s].AssertNotNull()).Distinct().ToList().Count >= 2
                && CollapseAgreesAcrossUtterances(store, sections, i, j, effective))
            {
                CollapseRun(store, sections, kind, type, i, j, effective);
            }
            // Runs never overlap: scanning resumes at the first section that broke the run, so
            // that section can start the next run.
            i = j;
        }
    }

    /// <summary>
    /// True when the run's tokenized parts have the same token count and differ in at most one position, and that
    /// position holds either page fields or decodable page numbers whose deltas between consecutive sections are
    /// expected by the pagination.
    /// </summary>
    /// <param name="store">The populated runner part store.</param>
    /// <param name="sections">The laid-out document's sections, in document order.</param>
    /// <param name="start">Index of the first section of the run.</param>
    /// <param name="end">Exclusive end index of the run.</param>
    /// <param name="effective">The per-section effective reference, parallel to <paramref name="sections"/>.</param>
    private static bool CollapseAgreesAcrossUtterances(RunnerUnitStore store, IReadOnlyList<Section> sections, int start, int end, IReadOnlyList<string> effective)
    {
        List<List<RunnerPageTokenizer.Token>> tokens = Enumerable.Range(start, end - start)
            .Select(s => RunnerPageTokenizer.Tokenize(store.Units(effective[s]))).ToList();
        if (tokens.Select(t => t.Count).Distinct().Count() != 1) { return false; }
        int length = tokens[0].Count;
        List<int> varying = Enumerable.Range(0, length)
            .Where(t => tokens.Select(ts => ts[t].Text).Distinct().Count() > 1).ToList();
        // Identical copies are kept as agreeing, although CollapseFragmentRuns only calls this
        // when the run holds at least two distinct ids.
        if (varying.Count == 0) { return true; }// identical copies: corroborating, no ambiguity
        // More than one varying position means the run's parts differ by more than a page number,
        // so they are not collapsed.
        if (varying.Count > 1) { return false; }// positions may disagree independently
        List<RunnerPageTokenizer.Token> column = tokens.Select(ts => ts[varying[0]]).ToList();
        if (!column.All(token => token.IsPageField || RunnerPageTokenizer.IsPageNumberValue(token.Text))) { return false; }
        // Once any part already holds a page field at the varying position, the literal values are
        // not compared against the pagination.
        if (column.Any(token => token.IsPageField)) { return true; }
        List<int?> values = column.Select(token => RunnerPageTokenizer.Decode(token.Text)).ToList();
        if (values.Any(v => v == null)) { return false; }
        for (int t = 1; t < values.Count; t++)
        {
            int delta = values[t]!.Value - values[t - 1]!.Value;
            // A delta equal to the current value means that section restarts its numbering at that
            // value, which is always accepted; any other delta must be one the pagination predicts
            // for the section at start + t. Example: values 3 then 7 give delta 4, accepted only
            // if 4 is expected there.
            if (delta != values[t]!.Value && !RunnerSectionModel.ExpectedPageDeltas(sections, start + t).Contains(delta)) { return false; }
        }
        return true;
    }
    /// <summary>
    /// Picks the shared part (the first one already holding a page field, else the first id), rewrites its units with
    /// page field atoms, re-points the run's references of the given kind and type to it and drops the parts that are
    /// no longer referenced.
    /// </summary>
    /// <param name="store">The populated runner part store.</param>
    /// <param name="sections">The laid-out document's sections, in document order.</param>
    /// <param name="kind">The runner reference kind.</param>
    /// <param name="type">The collapsible run's normalized section type.</param>
    /// <param name="start">Index of the first section of the collapsible run.</param>
    /// <param name="end">Exclusive end index of the collapsible run.</param>
    /// <param name="effective">The per-section effective reference, parallel to <paramref name="sections"/>.</param>
    private void CollapseRun(RunnerUnitStore store, IReadOnlyList<Section> sections, XName kind, string type, int start, int end, IReadOnlyList<string> effective)
    {
        List<string> ids = Enumerable.Range(start, end - start).Select(s => effective[s].AssertNotNull()).Distinct().ToList();
        // A part that already holds a page field is preferred as the shared part, so its existing
        // field is kept as it is rather than rebuilt from a literal.
        string sharedId = ids.FirstOrDefault(id => RunnerPageTokenizer.Tokenize(store.Units(id)).Any(token => token.IsPageField)) ?? ids[0];
        // The page-number format comes from the run's first section only and is applied to every
        // page field synthesized for the run.
        store.Set(sharedId, SynthesizeShared(store, sharedId, ids, SectionContextMap.PageNumberFormat(sections[start].SectPr)));
        for (int s = start; s < end; s++)
        {
            XElement? sectPr = sections[s].SectPr;
            if (sectPr == null) { continue; }
            foreach (XElement child in sectPr.Elements(kind))
            {
                string? childType = child.Attribute(Lornetec.Docx.Schema.XNames.W.type)?.Value;
                // A reference with no type attribute is compared as the default type, which keeps
                // matching in line with the type the run was built for.
                if ((childType ?? RunnerSectionModel.DefaultType) != type) { continue; }
                string? childId = child.Attribute(Lornetec.Docx.Schema.XNames.R.id)?.Value;
                // Only references to the run's own parts are repointed; references of the same
                // kind and type to other parts are left alone.
                if (childId != null && ids.Contains(childId) && childId != sharedId)
                {
                    child.SetAttributeValue(Lornetec.Docx.Schema.XNames.R.id, sharedId);
                }
            }
        }
        // Dropping comes after repointing so the referenced set already reflects the new
        // references; a replaced part still used by a section outside the run stays.
        DropOrphanedParts(store, sections, ids.Where(id => id != sharedId));
    }
    /// <summary>Synthesizes the shared part's units: every page-number literal of the shared part at a position where the run's parts differ becomes a page field.</summary>
    /// <param name="store">The populated runner part store.</param>
    /// <param name="sharedId">The id of the shared part.</param>
    /// <param name="ids">The distinct ids of the run.</param>
    /// <param name="format">The section's page-number format, or null.</param>
    private IReadOnlyList<ParagraphUnit> SynthesizeShared(RunnerUnitStore store, string sharedId, IReadOnlyCollection<string> ids, OrdinalFormat? format)
    {
        Dictionary<string, List<RunnerPageTokenizer.Token>> tokens = ids.ToDictionary(id => id, id => RunnerPageTokenizer.Tokenize(store.Units(id)));
        // All parts in the run share one token count, which CollapseAgreesAcrossUtterances checks,
        // so indexing every part's token list by the shared part's positions stays in range.
        int count = tokens[sharedId].Count;
        // Only positions where the parts differ and the shared part holds a literal page number
        // become fields; matching text and existing page fields stay unchanged.
        IEnumerable<RunnerPageTokenizer.Token> changed = Enumerable.Range(0, count)
            .Where(t => tokens.Values.Select(ts => ts[t].Text).Distinct().Count() > 1
                && !tokens[sharedId][t].IsPageField
                && RunnerPageTokenizer.IsPageNumberValue(tokens[sharedId][t].Text))
            .Select(t => tokens[sharedId][t]);
        return Synthesized(store.Units(sharedId), changed, format);
    }
    /// <summary>Replaces each changed token's atoms with one page field atom carrying the token's original text.</summary>
    /// <param name="original">The occurrence's original units.</param>
    /// <param name="changed">The tokens to replace.</param>
    /// <param name="format">The page-number format for the field's \* switch; classified from the token text when null.</param>
    private IReadOnlyList<ParagraphUnit> Synthesized(IReadOnlyList<ParagraphUnit> original, IEnumerable<RunnerPageTokenizer.Token> changed, OrdinalFormat? format)
    {
        List<ParagraphUnit> units = new List<ParagraphUnit>(original);
        // Tokens are grouped by the paragraph of their first atom, so the atoms of one token are
        // all replaced within that paragraph.
        foreach (IGrouping<int, RunnerPageTokenizer.Token> sentinel in changed.Where(token => !token.IsPageField && token.Positions.Count > 0).GroupBy(token => token.Positions[0].Unit))
        {
            List<ParagraphAtom> atoms = units[sentinel.Key].Atoms.ToList();
            // Replacing from the highest index down means each removal and insertion leaves the
            // indices of tokens earlier in the paragraph unchanged.
            foreach (RunnerPageTokenizer.Token token in sentinel.OrderByDescending(t => t.Positions[0].Atom))// last-to-first: earlier indices stay valid
            {
                // A format from the section takes precedence; otherwise each token's own text
                // decides, so tokens in one part may get different formats.
                OrdinalFormat? tokenFormat = format ?? RunnerPageTokenizer.ClassifyNumberFormat(token.Text);
                char c = pageFieldSentinels.SentinelFor(" PAGE ", tokenFormat);
                int index = token.Positions[0].Atom;
                XElement runProperties = atoms[index].RunProperties;
                // A token's atoms are taken to be contiguous starting at its first position, so
                // its whole span is replaced by one field atom that keeps the first atom's run
                // properties.
                atoms.RemoveRange(index, token.Positions.Count);
                string? switchFormat = PageInstructionFormat(tokenFormat);
                string instruction = switchFormat != null ? " PAGE \\* " + switchFormat + " " : " PAGE ";
                atoms.Insert(index, new PageFieldAtom(c, c, runProperties, new PageFieldValue(instruction, token.Text)));
            }
            // The paragraph's diff text is rebuilt from the diffable atoms so that it matches the
            // new atom list.
            string text = atoms.Where(atom => atom.IsDiffable).Select(atom => atom.DiffChar).StringConcat();
            units[sentinel.Key] = units[sentinel.Key] with { Text = text, Atoms = atoms };
        }
        return units;
    }
    /// <summary>Maps the page-number format to the PAGE field's format switch literal. Null for decimal and unknown formats.</summary>
    /// <param name="format">The page-number format to map.</param>
    private static string? PageInstructionFormat(OrdinalFormat? format) => format switch
    {
        OrdinalFormat.UpperRoman => "ROMAN",
        OrdinalFormat.LowerRoman => "roman",
        OrdinalFormat.UpperLetter => "ALPHABETIC",
        OrdinalFormat.LowerLetter => "alphabetic",
        _ => null
    };
    /// <summary>
    /// Drops the given parts that no section references any more.
    /// </summary>
    /// <param name="store">The runner part store to prune.</param>
    /// <param name="sections">The laid-out document's sections, in document order.</param>
    /// <param name="ids">The candidate part ids to drop.</param>
    private static void DropOrphanedParts(RunnerUnitStore store, IReadOnlyList<Section> sections, IEnumerable<string> ids)
    {
        // The referenced set is taken across all sections, not only the collapsed run.
        HashSet<string> referenced = RunnerSectionModel.PartKinds(sections).Keys.ToHashSet();
        foreach (string id in ids.Where(id => !referenced.Contains(id)))
        {
            store.DropPart(id);
        }
    }
}
