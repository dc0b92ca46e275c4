using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Text;

/// <summary>
/// <para>Finds one term in pages and titles through the matcher.</para>
/// </summary>
public static class TermFind
{
    /// <summary>
    /// <para>The engine's input for one quoted exact phrase.</para>
    /// </summary>
    public static CompiledQuery Query(string term, bool wholeWord, bool matchCase) =>
        new CompiledQuery(
            string.IsNullOrWhiteSpace(term)
                ? Array.Empty<Criterion>()
                : [new Criterion.Term($"\"{term}\"", Origin.Manual, term)],
            wholeWord,
            matchCase);

    /// <summary>
    /// <para>One document's pages as the readings the matcher tests, with the page furniture
    /// lines marked out.</para>
    /// </summary>
    public static Matcher.Readings Pages(IReadOnlyList<PageText> pages)
    {
        // Furniture comes from the pages alone; the wrapper carries no hash, version or fonts.
        var furniture = Text.Furniture.Lines(new DocumentText("", "", pages, []));
        var slots = new List<string>();
        slots.AddRange(pages.Select(p => p.Text));
        // A line counts as furniture only when its (page, line) pair is in that set.
        return Matcher.Read([.. slots], (p, line) => furniture.Contains((p, line)));
    }

    /// <summary>
    /// <para>The number of matches of one query over the given <see cref="Matcher.Readings"/>.</para>
    /// </summary>
    public static int Count(Matcher.Readings pages, CompiledQuery query)
    {
        return Matcher.Count(pages, query);
    }

    /// <summary>
    /// <para>The titles the query occurs in, or null when the query is empty or no title
    /// matches.</para>
    /// </summary>
    public static IReadOnlyList<TitleHitDto>? InTitles(IReadOnlyList<TitleHitDto> titles, string term, bool wholeWord, bool matchCase)
    {
        var query = Query(term, wholeWord, matchCase);
        // A blank or whitespace term compiles to no criteria, so null comes back untested.
        if (query.Criteria.Count == 0)
        {
            return null;
        }

        // Each title is read alone with nothing marked furniture, so every line can match.
        var hits = titles
            .Where(t => Count(Matcher.Read([t.Title], static (_, _) => false), query) > 0)
            .ToList();
        return hits.Count > 0 ? hits : null;
    }
}
