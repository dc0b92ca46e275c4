using Lornetec.Bind.Types;

namespace Lornetec.Bind.Text;

/// <summary>
/// The suggest lane's detector: resolves person mentions across pages into
/// grouped suggestions.
/// </summary>
public static partial class EntityResolver
{
    // ---------------- normalise ----------------

    private static List<PiiSpan> PersonSpans(SuggestPage p) => p.Spans.Where(s => s.Label == PiiLabel.Person).OrderBy(s => s.Start).ToList();

    /// <summary>
    /// Only Address-labelled spans are passed to SuggestRun.Judge, so a page with no address spans
    /// hands it an empty sequence. The Where is lazy, so p.Spans is read only when enumerated.
    /// </summary>
    private static IEnumerable<Occurrence> Judge(SuggestPage p)
        => SuggestRun.Judge(p.Document, p.Page, p.Spans.Where(s => s.Label == PiiLabel.Address));

    // Wrap a string as a one-page document whose whole text is a single person span.
    private static SuggestPage Synthetic(string t, int i)
        => new(new DocumentVersionRef($"t{i}", 1), new PageText(1, new PageSize(0, 0), 0, TextOrigin.Own, null, null, t, [], []), [new PiiSpan(1, 0, t.Length, PiiLabel.Person, 1f)]);

    // ---------------- tag + partition ----------------

    private static string? StripPunct(string? w) => w?.Trim('.', ',');
}
