/*
 * Applies a redline text style to an HTML element's style and later removes it. AddStyle adds font
 * color, bold, italic, underline and strikethrough, but only for the aspects the style sets.
 * PopStyle tests the same five conditions and calls the matching Pop method, so passing the same
 * style to both reverses exactly what was added.
 */
using Lornetec.Docx.Common.Settings;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Formatting;

internal static class FormattingExtensions
{
    /// <summary>
    /// Underline and strikethrough are added whenever their kind is not None. The specific kind is
    /// not passed on to the element style.
    /// </summary>
    public static void AddStyle(this HtmlElement element, RedlineTextStyle style)
    {
        if (style.TextColor != null)
        {
            element.Style.AddFontColor(style.TextColor.Value);
        }

        if (style.Emphasis.HasFlag(TextEmphasis.Bold))
        {
            element.Style.AddBold();
        }

        if (style.Emphasis.HasFlag(TextEmphasis.Italic))
        {
            element.Style.AddItalic();
        }

        if (style.Underline != UnderlineStyle.None)
        {
            element.Style.AddUnderline();
        }

        if (style.Strikethrough != StrikethroughStyle.None)
        {
            element.Style.AddStrikeThrough();
        }
    }

    /// <summary>
    /// Pass the same style that was given to AddStyle; otherwise a different set of aspects is
    /// popped.
    /// </summary>
    public static void PopStyle(this HtmlElement element, RedlineTextStyle style)
    {
        if (style.TextColor != null)
        {
            element.Style.PopFontColor(style.TextColor.Value);
        }

        if (style.Emphasis.HasFlag(TextEmphasis.Bold))
        {
            element.Style.PopBold();
        }

        if (style.Emphasis.HasFlag(TextEmphasis.Italic))
        {
            element.Style.PopItalic();
        }

        if (style.Underline != UnderlineStyle.None)
        {
            element.Style.PopUnderline();
        }

        if (style.Strikethrough != StrikethroughStyle.None)
        {
            element.Style.PopStrikeThrough();
        }
    }
}
