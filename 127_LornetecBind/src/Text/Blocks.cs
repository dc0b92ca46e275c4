using System.Text.RegularExpressions;

namespace Lornetec.Bind.Text;

/// <summary>
/// Block index over text. A block is a run of consecutive lines bounded by blank lines; blocks are
/// returned in order.
/// </summary>
public static class Blocks
{
    /// <summary>The gap between blocks — a blank line may carry spaces or tabs.</summary>
    private static readonly Regex Gap = new(@"\n[ \t]*\n", RegexOptions.CultureInvariant);
    /// <summary>Half-open spans of the blocks in <paramref name="text"/>, gaps excluded.</summary>
    public static IReadOnlyList<Range> Of(string text)
    {
        var ranges = new List<Range>();
        var start = 0;
        foreach (Match gap in Gap.Matches(text))
        {
            // A gap at offset 0 adds an empty first block. Text with no gap gives one block
            // covering it all, and empty text gives one empty block.
            ranges.Add(start..gap.Index);
            // A gap's newlines and spaces belong to no block, so Containing returns the whole text
            // for an index inside a gap.
            start = gap.Index + gap.Length;
        }
        ranges.Add(start..text.Length);
        return ranges;
    }
    /// <summary>The block holding <paramref name="index"/>, or the whole of <paramref name="text"/> when none does.</summary>
    public static Range Containing(string text, int index) =>
        Of(text).FirstOrDefault(b => b.Start.Value <= index && index < b.End.Value, ..text.Length);
}
