/*
 * Hides paragraph metadata in the document as a tiny pilcrow text element whose font colour
 * carries the encoded values, and later finds, reads and removes it. Adding builds the metadata
 * from the paragraph's list markers, skips default cases and replaces any earlier sentinel.
 * Extraction tries a strict match first, then a looser one for sentinels that kept only their size
 * or only a decodable colour.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Formatting;

internal static class HtmlParagraphMetadataManager
{
    private static readonly string GhostParagraphCharacter = "¶";
    private static readonly string[] WordPointSuffixes = ["px", "pt"];

    public static HtmlParagraphMetadata GetParagraphMetadata(HtmlParagraph paragraph)
    {
        return new HtmlParagraphMetadata(
            paragraph.ChangeType,
            paragraph.ListMarker.ToParagraphType(),
            paragraph.PreviousListMarker.ToParagraphType(),
            paragraph.ListMarker.Level,
            paragraph.PreviousListMarker.Level
        );
    }
    
    public static void AddParagraphMetadataSentinel(HtmlParagraph paragraph)
    {
        // Removing the old sentinel first keeps repeated calls from stacking markers, and a
        // paragraph that has become default still loses its stale one.
        paragraph.FindSentinelText()?.Remove();

        var sentinelText = CreateParagraphMetadataSentinelMarker(paragraph);
        if (sentinelText is null) return;

        // if empty, add something invisible for the metadata to be added to.
        if (paragraph.IsEmpty)
            paragraph.Add(new HtmlTextElement {Value = "&nbsp;"});
        
        // The sentinel goes at the end, and the finders take the last match, so the newest
        // sentinel wins.
        paragraph.Add(sentinelText);
    }

    public static HtmlParagraphMetadata? ExtractParagraphMetadataFromSentinel(HtmlParagraph? paragraph)
    {
        if (paragraph is null) return null;

        var sentinelText = paragraph.FindSentinelText() ?? paragraph.FindSentinelAlternative();
        if (sentinelText is null) return null;
        
        var pastelColor = sentinelText.Style.GetFontColor();
        // The sentinel is removed even when its colour is missing or fails to decode, and null is
        // returned in that case.
        sentinelText.Remove();

        return pastelColor is {} color && HtmlParagraphMetadata.TryReadFromColor(color, out var metadata) 
            ? metadata 
            : null;
    }

    private static HtmlTextElement? CreateParagraphMetadataSentinelMarker(HtmlParagraph paragraph)
    {
        var metadata = HtmlParagraphMetadataManager.GetParagraphMetadata(paragraph);
        // Default-state paragraphs don't need a sentinel.
        if (metadata.IsDefault) return null;
        
        var sentinelText = new HtmlTextElement { Value = GhostParagraphCharacter };
        sentinelText.Style.AddFontColor(metadata.ToColor());
        sentinelText.Style.AddFontSize("1px");
        return sentinelText;
    }

    private static HtmlTextElement? FindSentinelText(this HtmlParagraph paragraph) =>
        paragraph.Descendants<HtmlTextElement>()
            .LastOrDefault(text => 
                text.IsSentinelShaped() && text.Style.GetFontColor() is not null);

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, this accepts either a sentinel-shaped text, even
    /// one without a colour, or a pilcrow of any size whose colour decodes to non-default metadata.
    /// </summary>
    private static HtmlTextElement? FindSentinelAlternative(this HtmlParagraph paragraph) =>
        paragraph.Descendants<HtmlTextElement>().LastOrDefault(text =>
            text.IsSentinelShaped() || text.Value is {} value &&
                value == GhostParagraphCharacter && IsMetadataColor(text.Style.GetFontColor()));

    private static bool IsMetadataColor([NotNullWhen(true)] Color? pastelColor) => 
        pastelColor is {} color &&
        HtmlParagraphMetadata.TryReadFromColor(color, out var metadata) &&
        !metadata.IsDefault;
    
    internal static bool IsSentinelShaped(this HtmlTextElement text) =>
        text.Value == GhostParagraphCharacter && 
        text.Style.GetFontSize() is {} size && HasVeryLittleSize(size);

    /// <summary>
    /// The size must end in px or pt after trimming and lower-casing, with a value of at most 1:
    /// "1px" and "0.5PT" pass, while "2px", "1em" and a bare "1" fail.
    /// </summary>
    private static bool HasVeryLittleSize(string? size)
    {
        if (size is null) return false;

        // Strip the unit suffix then parse the magnitude.
        var span = size.Trim().ToLowerInvariant();
        foreach (var suffix in WordPointSuffixes)
        {
            if (!span.EndsWith(suffix, StringComparison.Ordinal)) continue;
            
            return 
                double.TryParse(
                span.AsSpan(0, span.Length - suffix.Length), 
                NumberStyles.Float, 
                CultureInfo.InvariantCulture,
                out var number)
                && number <= 1.0;
        }

        return false;
    }
}
