/*
 * Translates OOXML positioning keywords for floating tables and text frames into the layout
 * model's enums. The two alignment maps return null for absent or unknown text, so a caller can
 * tell no alignment apart from a set one. The anchor map hands back the caller's fallback, and the
 * frame-wrap and drop-cap maps default to Auto and None.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

internal static class OoxmlPositionKeywords
{
    public static TablePositionAlignment? MapXAlign(string? value) => value switch
    {
        "left" => TablePositionAlignment.Left,
        "center" => TablePositionAlignment.Center,
        "right" => TablePositionAlignment.Right,
        "inside" => TablePositionAlignment.Inside,
        "outside" => TablePositionAlignment.Outside,
        _ => null,
    };

    /// <summary>
    /// Only the vertical map accepts "inline", "top" and "bottom"; a horizontal keyword such as
    /// "left" reads null here.
    /// </summary>
    public static TablePositionAlignment? MapYAlign(string? value) => value switch
    {
        "inline" => TablePositionAlignment.Inline,
        "top" => TablePositionAlignment.Top,
        "center" => TablePositionAlignment.Center,
        "bottom" => TablePositionAlignment.Bottom,
        "inside" => TablePositionAlignment.Inside,
        "outside" => TablePositionAlignment.Outside,
        _ => null,
    };

    public static TableAnchor MapAnchor(string? value, TableAnchor fallback)
        => value switch
        {
            "text" => TableAnchor.Text,
            "margin" => TableAnchor.Margin,
            "page" => TableAnchor.Page,
            _ => fallback,
        };

    public static TextFrameWrap MapFrameWrap(string? value) => value switch
    {
        "around" => TextFrameWrap.Around,
        "tight" => TextFrameWrap.Tight,
        "through" => TextFrameWrap.Through,
        "notBeside" => TextFrameWrap.NotBeside,
        "none" => TextFrameWrap.None,
        _ => TextFrameWrap.Auto,
    };

    public static TextFrameDropCap MapDropCap(string? value) => value switch
    {
        "drop" => TextFrameDropCap.Drop,
        "margin" => TextFrameDropCap.Margin,
        _ => TextFrameDropCap.None,
    };
}
