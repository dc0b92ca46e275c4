/*
 * Packs a paragraph's change type, its current and previous list kind, and its current and
 * previous list levels into the red, green and blue channels of one colour, and reads them back.
 * ToColor encodes; TryReadFromColor decodes and rejects colours that give undefined values; the
 * marker helpers rebuild list markers from the stored values.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.Html.Compare.Formatting;

[Serializable]
internal record HtmlParagraphMetadata(
    ChangeType ParagraphChangeType,
    ParagraphType ParagraphType,
    ParagraphType PreviousParagraphType,
    int Level,
    int PreviousLevel
)
{
    /// <summary>
    /// Three bits per level hold stored values 0 to 7, so levels run from 1 to 8.
    /// </summary>
    public const int MaxLevel = 8;
    
    public static bool TryReadFromColor(Color color, [NotNullWhen(true)] out HtmlParagraphMetadata? metadata)
    {
        // Decode: R stores ~changeType, G stores ~(3 * PreviousParagraphType + ParagraphType), B stores ~(Level - 1 | (PreviousLevel - 1) << 3)
        var changeType = 255 ^ color.R;
        var paragraphTypes = 255 ^ color.G;
        var levels = 255 ^ color.B;
        // The green channel holds 3 * previous + current, so the remainder and quotient by three
        // split the two kinds apart.
        var paragraphType = (ParagraphType) (paragraphTypes % 3);
        var previousParagraphType = (ParagraphType) (paragraphTypes / 3);
        var level = (levels & 0b0000_0111) + 1;
        var previousLevel = ((levels >> 3) & 0b0000_0111) + 1;

        if (!Enum.IsDefined(typeof(ChangeType), changeType) ||
            !Enum.IsDefined(paragraphType) ||
            !Enum.IsDefined(previousParagraphType))
        {
            metadata = null;
            return false;
        }
        
        metadata = new ((ChangeType) changeType, paragraphType, previousParagraphType, level, previousLevel);
        return true;
    }

    /// <summary>
    /// Levels are ignored: an unchanged plain paragraph that was also plain before counts as
    /// default at any level.
    /// </summary>
    public bool IsDefault => 
        this.ParagraphType == ParagraphType.Paragraph &&
        this.PreviousParagraphType == ParagraphType.Paragraph &&
        this.ParagraphChangeType == ChangeType.Unchanged;

    public Color ToColor()
    {
        // Levels outside 1 to 8 are clamped to fit three bits, so a level of 10 is stored and read
        // back as 8.
        var level = Math.Clamp(this.Level, 1, MaxLevel);
        var previousLevel = Math.Clamp(this.PreviousLevel, 1, MaxLevel);
        
        int R = 255 ^ (int)this.ParagraphChangeType;
        int G = 255 ^ (3 * (int)this.PreviousParagraphType + (int)this.ParagraphType);
        // Example: Level 3 and PreviousLevel 1 give 255 ^ (2 | 0) = 253; decoding gives 255 ^ 253
        // = 2, so level 3 and previous level 1.
        int B = 255 ^ ((level - 1) | ((previousLevel - 1) << 3));

        return Color.FromArgb(1, R, G, B);
    }
    
    public ListMarker ToPreviousListMarker() => ToListMarkerFromType(this.PreviousParagraphType, this.PreviousLevel);
    
    public ListMarker ToListMarker() => ToListMarkerFromType(this.ParagraphType, this.Level);

    private static ListMarker ToListMarkerFromType(ParagraphType type, int level) => type switch {
        ParagraphType.Paragraph => new NullListMarker(),
        ParagraphType.OrderedListItem => new OrderedListMarker(level),
        ParagraphType.UnorderedListItem => new UnorderedListMarker(level),
        _ => throw new InvalidCaseException(type),
    };
}
