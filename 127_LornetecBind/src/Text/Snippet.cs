using System.Text.RegularExpressions;

namespace Lornetec.Bind.Text;

/// <summary>
/// Short context around a match: up to 30 characters either side, cut back to whole words and trimmed,
/// with the match itself marked «like this».
/// </summary>
public static class Snippet
{
    static readonly Regex LeadingPartialWord = JsRegex.Create($"^{JsRegex.NonSpace}*{JsRegex.Space}");
    static readonly Regex TrailingPartialWord = JsRegex.Create($@"{JsRegex.Space}{JsRegex.NonSpace}*\z");
    static readonly Regex Whitespace = JsRegex.Create($@"^{JsRegex.Space}+|{JsRegex.Space}+\z");

    public static string Of(string pageText, int start, int end)
    {
        // The snippet never crosses the block holding start, and end is clamped to that block.
        var span = Blocks.Containing(pageText, start);
        var block = pageText[span];
        return Around(block, start - span.Start.Value, System.Math.Min(end - span.Start.Value, block.Length));
    }

    /// <summary>
    /// Needs 0 &lt;= s &lt;= e &lt;= text.Length, or the slicing throws.
    /// </summary>
    public static string Around(string text, int s, int e)
    {
        var head = text[System.Math.Max(0, s - 30)..s];
        var tail = text[e..System.Math.Min(text.Length, e + 30)];
        // A partial word is dropped only when the head was cut; a head with no whitespace is kept
        // whole.
        var h = s > 30 ? LeadingPartialWord.Replace(head, "", 1) : head;
        var t = e + 30 < text.Length ? TrailingPartialWord.Replace(tail, "", 1) : tail;
        // Trims whitespace only at the outer ends of the whole snippet.
        return Whitespace.Replace($"{h}«{text[s..e]}»{t}", "");
    }
}
