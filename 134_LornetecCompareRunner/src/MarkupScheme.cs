using Lornetec.Docx.Common.Settings;
using System.Drawing;

namespace Lornetec.CompareRunner;

/// <summary>
/// Styles left null fall back to the given defaults when converted to redline settings.
/// </summary>
public class MarkupScheme
{
    public MarkupSchemeTextStyle? TextDeletion { get; set; }
    public MarkupSchemeTextStyle? TextInsertion { get; set; }
    public MarkupSchemeTextStyle? TextMoveTo { get; set; }
    public MarkupSchemeTextStyle? TextMoveFrom { get; set; }
}

/// <summary>
/// Schema for a yaml file to set formatting for redlined text.
/// </summary>
public class MarkupSchemeTextStyle
{
    /// <summary>
    /// Determines the underline style for text, such as underline, double underline, or no underline.
    /// </summary>
    public UnderlineStyle? Underline { get; set; }
    /// <summary>
    /// Determines the strikethrough style for text.
    /// </summary>
    public StrikethroughStyle? Strikethrough { get; set; }
    /// <summary>
    /// Defines the color for highlighting the text.
    /// </summary>
    public Color? HighlightColour { get; set; }
    /// <summary>
    /// Specifies the color of the text.
    /// </summary>
    public Color? TextColor { get; set; }

    /// <summary>
    /// This is only used for the WordApi powered redlining handler.
    /// </summary>
    public SimpleTextDecoration? WordApiTextDecoration { get; set; }
    
    /// <summary>
    /// This is only used for the WordApi powered redlining handler.
    /// </summary>
    public TextColorPalette? WordApiTextColor { get; set; }
}
