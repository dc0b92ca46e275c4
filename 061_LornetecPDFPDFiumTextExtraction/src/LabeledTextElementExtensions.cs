/*
 * Classifies a labeled text element by its element type and the flags on its character. This
 * decides whether it is skipped for highlights, needs a whitespace area comparison or splits a
 * highlight. A further check tests whether a sequence joins to a single space or tab.
 */
using Lornetec.Utilities.NetStandard.Diagnostics;
using System.Collections.Generic;

using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;
using static Lornetec.PDF.PDFium.PDFiumDocument;

namespace Lornetec.PDF.PDFiumTextExtraction
{
// A better spot for adding these instead of changing the underling LTE class.
public static class LabeledTextElementExtensions
{
    public static bool ShouldIgnoreForHighlights(this LabeledTextElement x)
    {
        if (x.TextElement is SeparatorFromPhantomText)
        {
            return true;
        }

        // Wrapping the element reuses the predicate check, so a word passes only if all its
        // characters are bullet points. An element that yields no characters also counts as
        // ignorable.
        if (CharComparisonChecks.Is(new[] { x }, tch => tch.IsBulletPoint))
        {
            return true;
        }

        return x.TextElement is SeparatorFromCharacter separator
               && (separator.TextCharacter.IsTrailingSpace
                   || separator.TextCharacter.IsIgnoredWhitespace);
    }

    public static bool NeedsWhitespaceAreaComparison(this LabeledTextElement x)
    {
        return x.TextElement is SeparatorFromCharacter separator
               && (separator.TextCharacter.IsBetweenLineFrags
                   || separator.TextCharacter.IsInsideLineFrag);
    }

    public static bool ShouldUseToSplitHighlight(this LabeledTextElement x)
    {
        return x.TextElement is SeparatorFromCharacter separator
               && separator.TextCharacter.IsBetweenLineFrags
               && separator.Text == "\t";
    }

    /// <summary>
    /// Texts are joined first, so " " spread over several elements with empty texts still matches,
    /// while two spaces do not.
    /// </summary>
    public static bool AreWhitespaces(IEnumerable<LabeledTextElement> elements)
    {
        var s = elements.Select(x => x.TextElement.Text).StringJoin("");
        return s == " " || s == "\t";
    }
}
}
