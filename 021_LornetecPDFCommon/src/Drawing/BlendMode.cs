/*
 * Names sixteen ways of blending colors; Normal comes first, so a BlendMode left at its zero
 * default means Normal.
 */
namespace Lornetec.PDF.Common.Drawing;

/// <summary>
/// Based on:
/// https://github.com/AngleSharp/AngleSharp.Css/blob/83ae8bc961bcfc42af6f8bc55ef84cbbf960dbb3/src/AngleSharp.Css/Values/BlendModeKeywords.cs
/// </summary>
public enum BlendMode
{
    Normal,
    Multiply,
    Screen,
    Overlay,
    Darken,
    Lighten,
    Hue,
    Saturation,
    Luminosity,
    Color,
    Difference,
    Exclusion,
    ColorBurn,
    ColorDodge,
    HardLight,
    SoftLight,
}
