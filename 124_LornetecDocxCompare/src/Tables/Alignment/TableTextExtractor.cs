using Lornetec.Xml;

using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Compare.Tables.Alignment;

/// <summary>
/// Turns w:t text into lowercase strings with whitespace collapsed, so alignment can compare
/// tables, rows and inline content by text alone.
/// </summary>
internal static class TableTextExtractor
{
    /// <summary>
    /// Extracts the table text, converted to lowercase and normalized for whitespace.
    /// </summary>
    public static string ExtractTableText(IReadOnlyXElement table)
    {
        // Each w:t element is normalized on its own, and elements that end up empty are dropped,
        // so whitespace-only runs add no separators.
        var text =
            table.Descendants(W.t)
                .Select(text => NormalizeWhitespace(text.Value).ToLowerInvariant())
                .Where(text => text.Length > 0);

        // Joining with newlines keeps text from separate runs apart. For example, runs "A" and " b
        // " give "a\nb".
        return string.Join("\n", text);
    }

    /// <summary>
    /// Extracts the row text, converted to lowercase and normalized for whitespace.
    /// </summary>
    public static string ExtractRowText(IReadOnlyXElement row)
    {
        var text =
            row.Descendants(W.t)
                .Select(text => NormalizeWhitespace(text.Value).ToLowerInvariant())
                .Where(text => text.Length > 0);

        // The " | " separator keeps cell boundaries visible, so "ab" + "c" and "a" + "bc" don't
        // both become "abc".
        return string.Join(" | ", text);
    }

    /// <summary>
    /// Extracts text content from inline elements such as hyperlinks, normalized for whitespace
    /// and converted to lowercase. Includes text from nested elements.
    /// </summary>
    public static string ExtractInlineText(IEnumerable<IReadOnlyXElement> elements)
    {
        var text =
            elements
                .SelectMany(element => element.Descendants(W.t))
                .Select(text => NormalizeWhitespace(text.Value).ToLowerInvariant())
                .Where(text => text.Length > 0);

        // A single space joins text across elements. An empty input, or one with no w:t text,
        // gives an empty string.
        return string.Join(" ", text);
    }

    /// <summary>
    /// Collapses each run of whitespace characters into a single space and trims the result.
    /// This ensures consistent text comparison across different XML variations.
    /// </summary>
    private static string NormalizeWhitespace(string text)
    {
        // Output is never longer than the input, so the input length is enough capacity.
        var result = new System.Text.StringBuilder(text.Length);
        var lastSpace = false;

        foreach (var c in text)
        {
            if (char.IsWhiteSpace(c))
            {
                if (!lastSpace)
                {
                    result.Append(' ');
                    lastSpace = true;
                }
            }
            else
            {
                result.Append(c);
                lastSpace = false;
            }
        }

        // Leading or trailing whitespace leaves at most one space at each end, and Trim removes
        // it. For example, "  a \t b " becomes "a b".
        return result.ToString().Trim();
    }
}
