/*
 * Drops fully hidden paragraphs from block lists and decides whether a table row is entirely
 * hidden.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

internal static class HiddenParagraphFilter
{
    public static IReadOnlyList<DocumentBlock> Remove(
        IReadOnlyList<DocumentBlock> blocks)
    {
        var hasHidden = false;
        foreach (var b in blocks)
            if (b is ParagraphModel p && p.IsFullyHidden())
            {
                hasHidden = true;
                break;
            }

        // When nothing is hidden, the same list instance is returned without a copy.
        if (!hasHidden) return blocks;

        var filtered = new List<DocumentBlock>(blocks.Count);
        foreach (var b in blocks)
            if (b is not ParagraphModel m || !m.IsFullyHidden())
                filtered.Add(b);
        return filtered;
    }

    /// <summary>
    /// The row must be marked hidden, and every cell block must be a fully hidden paragraph. Nested
    /// tables keep the row visible, while empty cells do not stop it from counting as hidden.
    /// </summary>
    public static bool IsRowFullyHidden(TableRow row)
    {
        return row.Properties.Hidden &&
               row.Cells.All(c => c.Blocks.All(
                   b => b is ParagraphModel p && p.IsFullyHidden()));
    }
}
