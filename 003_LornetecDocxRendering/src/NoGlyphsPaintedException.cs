using System;
using System.Diagnostics.CodeAnalysis;

namespace Lornetec.Docx.Rendering;

/// <summary>
/// Thrown when text occupies its layout space but no glyphs
/// were painted to the page surface.
/// </summary>
public sealed class NoGlyphsPaintedException : InvalidOperationException
{
    /// <summary>
    /// The page number the invisible text was detected on.
    /// </summary>
    public int PageNumber { get; }
    /// <summary>
    /// The number of visible text runs.
    /// </summary>
    public int VisibleTextRuns { get; }
    /// <summary>
    /// The font family of the invisible text.
    /// </summary>
    public string FontFamily { get; }
}
