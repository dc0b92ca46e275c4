/*
 * Holds the attributes of a logical GDI font, plus two shared default instances for the stock
 * system font and the default GUI font.
 */
using SkiaSharp;

namespace Lornetec.Metafile.Playback;

/// <summary>A logical GDI font.</summary>
internal sealed class GdiFont : GdiObject
{
    public int Height { get; init; }
    public int Width { get; init; }
    public int Escapement { get; init; }
    public int Orientation { get; init; }
    public int Weight { get; init; }
    public bool Italic { get; init; }
    public bool Underline { get; init; }
    public bool StrikeOut { get; init; }
    public Abstractions.MetafileCharset Charset { get; init; }
    public string Face { get; init; } = "";

    public static readonly GdiFont System = new() { Height = 16, Weight = 700, Face = "System" };
    /// <summary>
    /// Under the LOGFONT convention, a negative Height such as -11 asks for the character height,
    /// while System's positive 16 is a cell height.
    /// </summary>
    public static readonly GdiFont DefaultGui = new() { Height = -11, Weight = 400, Face = "MS Shell Dlg" };
}
