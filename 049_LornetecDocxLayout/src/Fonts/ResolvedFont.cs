using SkiaSharp;

namespace Lornetec.Docx.Layout.Fonts;

/// <summary>
/// The requested family and style are kept apart from the typeface, so a substitution can be found
/// by comparing them.
/// </summary>
public sealed record ResolvedFont
{
    internal ResolvedFont(SKTypeface typeface, string requestedFamily, bool bold, bool italic)
    {
        Typeface = typeface;
        RequestedFamily = requestedFamily;
        Bold = bold;
        Italic = italic;
    }

    internal SKTypeface Typeface { get; init; }
    public string RequestedFamily { get; init; }
    public bool Bold { get; init; }
    public bool Italic { get; init; }

    /// <summary>
    /// This is set only through its initializer. The constructor leaves it false.
    /// </summary>
    public bool SynthesizeBold { get; init; }

    // Identity of the face that actually resolved, as opposed to RequestedFamily
    // (what the document asked for) or SynthesizeBold (whether a fake-bold step is
    // applied).
    internal string ResolvedFaceName => Typeface.FamilyName;
    /// <summary>
    /// This is the face's own weight, not the request's. A Light face serving a bold request
    /// reports its light weight here.
    /// </summary>
    internal int ResolvedWeight => Typeface.FontWeight;

    // Axis components besides weight: a Condensed or Italic resolution is a
    // substitution even when its weight happens to match the request.
    internal int ResolvedWidthSlot => Typeface.FontWidth;
    internal bool ResolvedItalicFace => Typeface.FontSlant != SKFontStyleSlant.Upright;
}
