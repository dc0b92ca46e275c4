using System.Collections.Generic;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Text;

/// <summary>
/// <para>Represents one page's text and the evidence for every character on it.</para>
/// </summary>
public sealed record PageText(
    /// <summary>
    /// <para>The one-based page number.</para>
    /// </summary>
    int Page,
    /// <summary>
    /// <para>The page's dimensions in PDF points.</para>
    /// </summary>
    PageSize Size,
    /// <summary>
    /// <para>The declared rotation in degrees.</para>
    /// </summary>
    int Rotation,
    /// <summary>
    /// <para>Where the text came from.</para>
    /// </summary>
    TextOrigin Origin,
    /// <summary>
    /// <para>The page's classification, when one was made.</para>
    /// </summary>
    PageClass? Class,
    /// <summary>
    /// <para>The ocr engine's overall confidence rendered between 0 and 1.</para>
    /// </summary>
    float? Confidence,
    /// <summary>
    /// <para>The extracted text.</para>
    /// </summary>
    string Text,
    /// <summary>
    /// <para>Per-character evidence, parallel to the text.</para>
    /// </summary>
    IReadOnlyList<Glyph> Glyphs,
    /// <summary>
    /// <para>The indexes where source words begin.</para>
    /// </summary>
    IReadOnlyList<int> WordStarts)
{
    /// <summary>
    /// <para>The page's media box, absent when there was none.</para>
    /// </summary>
    public Quad? MediaBox { get; init; }

    /// <summary>
    /// <para>The page's crop box, absent when there was none.</para>
    /// </summary>
    public Quad? CropBox { get; init; }
}
