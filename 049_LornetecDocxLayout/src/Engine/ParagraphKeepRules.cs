using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Word <c>w:keepLines</c> / <c>w:widowControl</c> keep rules that the paragraph placement
/// loop consults when a paragraph is split across pages.
/// </summary>
internal sealed class ParagraphKeepRules
{
    private readonly ParagraphProperties _properties;
    private readonly LayoutOptions _options;
    private readonly ParagraphLineSupply _lines;

    public ParagraphKeepRules(ParagraphProperties properties, LayoutOptions options, ParagraphLineSupply lines)
    {
        _properties = properties;
        _options = options;
        _lines = lines;
    }

    private bool KeepLinesApplies => _options.ApplyKeepRules && _properties.KeepLinesTogether;
    private bool WidowControlApplies => _options.ApplyKeepRules && _properties.WidowControl;

    /// <summary>
    /// Whether a chunk-broken placement should be deferred whole to the next page rather than
    /// split there. On deferral the chosen lines are refunded to the reserver and pushed back to
    /// the line supply; otherwise <paramref name="chosen"/> may only lose a trailing widow line.
    /// </summary>
    internal bool ApplyKeepDeferral(
        List<ParagraphBlockLayout.PlacedLine> chosen,
        bool pageHasContent,
        FootnoteReserver? reserver,
        bool balancedFragmentsKeepTwoLines = false)
    {
        // Keep lines together: defer the whole paragraph when the page already holds content.
        if (KeepLinesApplies && pageHasContent)
        {
            UnplaceChosenLines(chosen, reserver);
            return true;
        }

        if (!WidowControlApplies)
        {
            return false;
        }

        // A single line on a page that already holds content would be an orphan.
        if (chosen.Count == 1 && pageHasContent)
        {
            UnplaceChosenLines(chosen, reserver);
            return true;
        }

        // With exactly one line left in the supply, placing all chosen lines would strand it alone
        // on the next page.
        if (_lines.OneLineRemains && chosen.Count >= 2)
        {
            // Move one line to the next page so the remainder is not a widow, unless that would
            // leave fewer than two lines on this page.
            const int minLinesPerPagePortion = 2;
            // Two chosen lines would leave one here after the retreat, so the paragraph moves
            // whole instead; on an empty page the single line stays, since deferring would not
            // help.
            if (chosen.Count - 1 < minLinesPerPagePortion && pageHasContent)
            {
                UnplaceChosenLines(chosen, reserver);
                return true;
            }

            // Retreat undoes only the last line: its footnote reservation is refunded before its
            // unit returns to the supply.
            var retreat = chosen[^1];
            chosen.RemoveAt(chosen.Count - 1);
            reserver?.Uncommit(retreat.NewRefs, retreat.Delta);
            _lines.PushBack(retreat.Unit);
        }

        // Balanced fragments checked after the widow retreat, so a retreat that leaves one line
        // also defers the paragraph.
        if (balancedFragmentsKeepTwoLines && chosen.Count == 1)
        {
            UnplaceChosenLines(chosen, reserver);
            return true;
        }

        return false;
    }

    private void UnplaceChosenLines(List<ParagraphBlockLayout.PlacedLine> chosen, FootnoteReserver? reserver)
    {
        // Refunds footnote reservations from the last line to the first, the reverse of the order
        // they were committed.
        for (int index = chosen.Count - 1; index >= 0; index--)
        {
            reserver?.Uncommit(chosen[index].NewRefs, chosen[index].Delta);
        }

        _lines.PushBackRange(chosen.Select(placed => placed.Unit));
        chosen.Clear();
    }

    /// <summary>
    /// Moves already-placed lines back to the line supply while the buffered remainder is shorter
    /// than the placement's keep-retreat tail. At least two lines stay on the page under widow
    /// control, otherwise at least one. Nothing is moved after a forced break or while the
    /// paragraph's lines are not all broken.
    /// </summary>
    internal void ApplyBreakRetreat(
        List<ParagraphBlockLayout.PlacedLine> chosen,
        BlockPlacement placement,
        BreakKind? forcedBreak,
        FootnoteReserver? reserver)
    {
        // A forced break fixes the split point, and an unfinished line supply cannot report a
        // reliable buffered count, so no retreat is attempted.
        if (placement.KeepRetreatTailLines <= 0
            || forcedBreak.HasValue
            || !_lines.AllLinesBroken)
        {
            return;
        }

        int minTailLines = WidowControlApplies ? 2 : 1;

        // Stops as soon as the buffer reaches the tail or the floor is reached; for example a tail
        // of 3 with 1 buffered line moves back up to 2 lines, keeping at least 2 placed under
        // widow control.
        while (_lines.BufferedLineCount < placement.KeepRetreatTailLines
               && chosen.Count > minTailLines)
        {
            var retreat = chosen[^1];
            chosen.RemoveAt(chosen.Count - 1);
            reserver?.Uncommit(retreat.NewRefs, retreat.Delta);
            _lines.PushBack(retreat.Unit);
        }
    }
}
