using System.Runtime.CompilerServices;
using Lornetec.Docx.Layout.Engine;
using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Model;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Fitting;

/// <summary>
/// Measures a paragraph into its laid-out lines.
/// </summary>
public sealed class ParagraphMeasurer
{
    private const double Epsilon = 1e-6;

    /// <summary>
    /// May be null, since the constructor's argument is optional.
    /// </summary>
    private readonly IFontEnvironment? fonts;

    public ParagraphMeasurer(IFontEnvironment? fonts = null)
    {
        this.fonts = fonts;
    }

    public MeasuredParagraph? Measure(ParagraphModel paragraph, ParagraphMeasure context)
    {
        return null;
    }

    private static MeasuredLine? BuildMeasuredLine(int lineIndex, ParagraphFrameBuilder.LineLayout line, double top, ParagraphFrameBuilder.LineBox box)
    {
        return null;
    }

    /// <summary>
    /// Counts expansion gaps across runs. The count becomes MeasuredLine.ExpandableSpaces. A
    /// justified line shares its extra width evenly across the gaps, so 12 points over 4 gaps gives
    /// a SpaceExpansion of 3.
    /// </summary>
    private static int ExpandableSpaceCount(IEnumerable<ParagraphFrameBuilder.RunLayout> runs)
    {
        return 0;
    }

    /// <summary>
    /// Same gap count as the run overload, but over plain text.
    /// </summary>
    private static int ExpandableSpaceCount(string text)
    {
        return 0;
    }

    /// <summary>
    /// Counts expandable spaces at the end of a line's runs, taken separately from the line's total
    /// gap count.
    /// </summary>
    private static int TrailingExpandableSpaceCount(IReadOnlyList<ParagraphFrameBuilder.RunLayout> runs)
    {
        return 0;
    }
}

/// <summary>
/// Paragraph context: the content width plus the paragraph-level settings the
/// line break service consults.
/// </summary>
public sealed record ParagraphMeasure
{
    /// <summary>The content width in points.</summary>
    public required double Width { get; init; }

    /// <summary>
    /// <c>&lt;w:compat&gt;/&lt;w:compatSetting w:name="compatibilityMode"&gt;</c>. Default 15.
    /// </summary>
    public int CompatibilityMode { get; init; } = 15;

    /// <summary>
    /// <c>w:doNotExpandShiftReturn</c>: a line broken by an explicit <c>&lt;w:br&gt;</c>
    /// is not expanded, even if the paragraph is justified.
    /// </summary>
    public bool DoNotExpandShiftReturn { get; init; } = true;

    /// <summary>
    /// WordPerfect justification mode: inter-character expansion instead of inter-word.
    /// </summary>
    public bool WordPerfectJustification { get; init; } = false;

    /// <summary>
    /// <c>w:doNotUseHTMLParagraphAutoSpacing</c> — suppresses default contextual
    /// spacing between paragraphs.
    /// </summary>
    public bool DoNotUseHtmlParagraphAutoSpacing { get; init; } = true;

    /// <summary>
    /// Per-section auto-hyphenation policy.
    /// </summary>
    public HyphenationOptions Hyphenation { get; init; } = HyphenationOptions.Disabled;

    /// <summary>
    /// The document's default tab stop (w:defaultTabStop, 720 twips by default).
    /// </summary>
    public double DefaultTabStop { get; init; } = 36.0;

    /// <summary>
    /// The section's document grid (<c>w:docGrid</c>).
    /// </summary>
    public DocGrid Grid { get; init; } = DocGrid.None;
}
