/*
 * Builds a text fingerprint of a container's content while leaving nested tables out. Text values
 * are joined with no separator, a space goes before each paragraph after the first, and each image
 * adds at most the last five characters of its source. The joined result is trimmed.
 */
using System;
using System.Linq;
using System.Text;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Comparison.Tables.Nested;

internal static class TableSignatureBuilder
{
    public static string GetSignature(HtmlContainer container)
    {
        var hasPrecedingContent = false;
        var builder = new StringBuilder();

        foreach (var node in container
                     .Descendants(t => t is not HtmlTable)
                     .Where(n => n is not HtmlTable))
        {
            switch (node)
            {
                case HtmlParagraph:
                    if (hasPrecedingContent)
                        builder.Append(' ');
                    hasPrecedingContent = true;
                    continue;
                case HtmlTextElement t:
                    builder.Append(t.Value);
                    continue;
                case HtmlImage i:
                    var src = i.Src ?? string.Empty;
                    // For example, with src "a/b/photo.png" (13 characters) from is 8 and "o.png"
                    // is appended. A src of five characters or fewer is appended whole.
                    var from = Math.Max(0, src.Length - 5);
                    builder.Append(src.AsSpan(from));
                    continue;
            }
        }

        return builder.ToString().Trim();
    }
}
