using Lornetec.Docx.Layout;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Text;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// UAX #9 bidirectional-class resolution and per-run embedding levels for a paragraph, or
/// <c>null</c> when the paragraph is unambiguously left-to-right (no RTL characters, no RTL
/// scope, no paragraph-level RTL direction) so the renderer can use its direction-neutral fast
/// path and append runs at the pen in logical order.
///
/// Lays this paragraph's text out as one logical sequence — runs in document order, each
/// non-text inline that occupies a bidi slot dispatched to its UAX #9 bidi-class sentinel via
/// <see cref="SentinelFor"/> — wrapped in the explicit embedding / override controls
/// <see cref="ScopeInitiator"/> for that inline's <see cref="BidiScope"/> chain, and runs
/// <see cref="BidiAlgorithm.ResolveLevels"/> with the paragraph's <c>w:bidi</c> as base direction. A
/// <see cref="BidiScope"/> chain is prefix-shared along a paragraph (many inlines point into the
/// same instance), so the injection emits a close controls + open controls transition only for the
/// part of the incoming chain that isn't a prefix of the previous inline's chain — see
/// <see cref="AppendScopeTransition"/>; emitting a fresh control per inline instead would over-nest the
/// shared prefix and shift every subsequent character's embedding level. Each run's level is taken
/// as the most common level among its own code points — the controls and sentinels aren't part of
/// any run's span.
/// </summary>
internal static class ParagraphBidi
{
    public static IReadOnlyDictionary<TextRun, byte>? Resolve(ParagraphModel paragraph)
    {
        // A null w:bidi counts as LTR, so only an explicit true gives base level 1. The value is
        // also the fallback level for empty runs.
        sbyte paragraphDirection = (sbyte)(paragraph.Properties.Bidi == true ? 1 : 0);

        // Anything that can make the algorithm do more than pass every run through: an explicit
        // paragraph direction, any inline with a scope, or strong RTL text. If none, skip the
        // whole algorithm.
        bool scoped = false;
        bool hasRtlText = false;
        foreach (Inline inline in paragraph.Inlines)
        {
            if (inline.BidiScope is not null)
            {
                scoped = true;
            }

            if (inline is TextRun textRun && textRun.Text is { Length: > 0 } text && HasStrongRtl(text))
            {
                hasRtlText = true;
            }
        }

        // All three checks must fail before we skip. A scoped inline with no RTL text still needs
        // levels, because an override can force LTR text to odd levels.
        if (paragraphDirection == 0 && !scoped && !hasRtlText)
        {
            return null;
        }

        var codePoints = new List<int>();
        var spans = new List<(TextRun Run, int Start, int End)>();
        IReadOnlyList<BidiScope> openScopes = Array.Empty<BidiScope>();

        foreach (Inline inline in paragraph.Inlines)
        {
            if (inline is TextRun textRun && textRun.Text is { Length: > 0 } text)
            {
                IReadOnlyList<BidiScope> inlineScopes = ScopeChain(inline.BidiScope);
                // The transition is emitted only for inlines that take a slot. A skipped inline
                // leaves openScopes alone, so its scope is never opened or closed.
                AppendScopeTransition(codePoints, openScopes, inlineScopes);
                openScopes = inlineScopes;

                // Start and end count code points, not UTF-16 units, so a surrogate pair takes one
                // slot. This keeps the spans lined up with the levels array passed to
                // ResolveLevels.
                int start = codePoints.Count;
                int i = 0;
                while (i < text.Length)
                {
                    (int codePoint, int width) = SurrogateScalar.DecodeAt(text, i);
                    codePoints.Add(codePoint);
                    i += width;
                }

                spans.Add((textRun, start, codePoints.Count));
            }
            else
            {
                int? bidiClass = SentinelFor(inline);
                if (bidiClass.HasValue)
                {
                    IReadOnlyList<BidiScope> inlineScopes = ScopeChain(inline.BidiScope);
                    AppendScopeTransition(codePoints, openScopes, inlineScopes);
                    openScopes = inlineScopes;

                    codePoints.Add(bidiClass.Value);
                }
            }
        }

        // Close whatever scope was still open at end of paragraph.
        AppendScopeTransition(codePoints, openScopes, Array.Empty<BidiScope>());

        // With no text runs there is nothing to map levels back to. Any sentinels and controls are
        // dropped, and the caller takes the fast path.
        if (spans.Count == 0)
        {
            return null;
        }

        byte[] levels = BidiAlgorithm.ResolveLevels(codePoints.ToArray(), paragraphDirection);
        // Keys are compared by reference, so two runs with equal content still get separate
        // levels.
        var resolved = new Dictionary<TextRun, byte>(ReferenceEqualityComparer.Instance);
        foreach ((TextRun run, int start, int end) in spans)
        {
            // The controls and sentinels between spans don't count toward any run's level.
            resolved[run] = MostCommonLevel(levels, start, end, (byte)paragraphDirection);
        }

        return resolved;
    }

    /// <summary>
    /// The most common bidi embedding level among <c>levels[start..end]</c>; <paramref name="fallback"/>
    /// (the paragraph's own base level) when the range is empty.
    /// </summary>
    private static byte MostCommonLevel(byte[] levels, int start, int end, byte fallback)
    {
        // The 127 slots cover levels 0 to 126, which is above the UAX #9 depth limit of 125. A
        // level outside this range would throw here.
        Span<int> counts = stackalloc int[127];
        counts.Clear();
        for (int i = start; i < end; i++)
        {
            counts[levels[i]]++;
        }

        // The fallback survives only when the range is empty, since any counted level beats a
        // count of 0.
        byte best = fallback;
        int bestCount = 0;
        for (int level = 0; level < counts.Length; level++)
        {
            // The strict greater-than means a tie goes to the lower level, since levels are
            // scanned in ascending order. For example, two chars at level 1 and two at level 2
            // give 1.
            if (counts[level] > bestCount)
            {
                bestCount = counts[level];
                best = (byte)level;
            }
        }

        return best;
    }

    /// <summary>
    /// The ordered scope chain rooted at <paramref name="scope"/> — outermost ancestor first —
    /// or empty when there is none.
    /// </summary>
    private static IReadOnlyList<BidiScope> ScopeChain(BidiScope? scope)
    {
        if (scope is null)
        {
            return Array.Empty<BidiScope>();
        }

        var reversed = new List<BidiScope>();
        for (BidiScope? current = scope; current is not null; current = current.Parent)
        {
            reversed.Add(current);
        }

        // The parent walk yields innermost first. Reversing it puts the outermost scope at index
        // 0, which the prefix comparison depends on.
        reversed.Reverse();
        return reversed;
    }

    /// <summary>
    /// Appends, between the two inlines whose chains are <paramref name="previous"/> /
    /// <paramref name="incoming"/>, only the controls needed to go from one to the other: close
    /// every scope still open beyond their common prefix (innermost first), then open every scope
    /// in the incoming chain that isn't already covered by that prefix (outermost first).
    /// Scope chains are prefix-shared along a paragraph, so comparing the two ordered lists
    /// element-by-element recovers exactly where one branch ends and the next begins. Unchanged
    /// scopes contribute nothing — re-emitting them would over-nest the shared prefix and shift
    /// every later character's embedding level.
    /// </summary>
    private static void AppendScopeTransition(List<int> codePoints, IReadOnlyList<BidiScope> previous, IReadOnlyList<BidiScope> incoming)
    {
        int common = 0;
        // Scopes are matched by reference, not by value. Two equal but separate instances count as
        // different scopes and cause a close and reopen.
        while (common < previous.Count && common < incoming.Count && ReferenceEquals(previous[common], incoming[common]))
        {
            common++;
        }

        // Each close is a PDF, added innermost first to undo the nesting. With previous = [A, B,
        // C] and incoming = [A, D], common is 1, so we emit PDF, PDF, then the initiator for D.
        for (int i = previous.Count - 1; i >= common; i--)
        {
            codePoints.Add(0x202C); // PDF (Pop Directional Formatting)
        }

        for (int i = common; i < incoming.Count; i++)
        {
            codePoints.Add(ScopeInitiator(incoming[i]));
        }
    }

    /// <summary>Maps a scope's direction / override pair to its UAX #9 embedding or override initiator.</summary>
    private static int ScopeInitiator(BidiScope scope) => (scope.Override, scope.Rtl) switch
    {
        (true, true) => 0x202E,   // RLO
        (true, false) => 0x202D,  // LRO
        (false, true) => 0x202B,  // RLE
        (false, false) => 0x202A, // LRE
    };

    private static bool HasStrongRtl(string text)
    {
        int i = 0;
        while (i < text.Length)
        {
            (int codePoint, int width) = SurrogateScalar.DecodeAt(text, i);
            // The 0x0590 check skips IsStrongRtl for all code points below the Hebrew block, where
            // Latin and other common text lives.
            if (codePoint >= 0x0590 && ComplexScript.IsStrongRtl(codePoint))
            {
                return true;
            }

            i += width;
        }

        return false;
    }

    /// <summary>
    /// The UAX #9 bidi-class sentinel code point for an inline that isn't ordinary source
    /// text but still occupies a slot in the logical bidi sequence: a <see cref="Tab"/>, a
    /// <see cref="PositionalTab"/>, a <see cref="Break"/>, a note reference, or an inline
    /// image, shape, text box or horizontal rule. Anything else returns <c>null</c> and is
    /// simply skipped.
    /// </summary>
    private static int? SentinelFor(Inline inline) => inline switch
    {
        Tab or PositionalTab => 0x0009, // class S (Segment_Separator)
        Break => 0x2028,                // LINE SEPARATOR
        NoteReferenceModel or ImageRunModel or InlineShapeModel or InlineTextBoxModel or HorizontalRuleModel => 0xFFFC, // OBJECT REPLACEMENT CHARACTER, class ON
        _ => null,
    };
}
