using System;
using System.Collections.Generic;

namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// Paragraph-level properties (<c>w:pPr</c>): alignment, spacing, indentation,
/// pagination, snap-to-grid, tabs, borders, shading, style, numbering and
/// tracked-change information for the paragraph mark.
/// </summary>
public sealed record ParagraphProperties
{
    /// <summary>Default paragraph properties: no spacing, no indent.</summary>
    public static ParagraphProperties Default { get; } = new();

    /// <summary>
    /// Zero-valued enum member when unset, because Default is built with new() and sets no
    /// alignment.
    /// </summary>
    public TextAlignment Alignment { get; init; }
    public double SpacingBefore { get; init; }
    public double SpacingAfter { get; init; }

    /// <summary><c>w:beforeAutospacing</c>.</summary>
    public bool BeforeAutospacing { get; init; }

    /// <summary><c>w:afterAutospacing</c>.</summary>
    public bool AfterAutospacing { get; init; }

    /// <summary>
    /// Null means no w:spacing line rule is set and line height comes from the font; a non-null
    /// value overrides it.
    /// </summary>
    public LineSpacing? LineSpacing { get; init; }

    /// <summary>
    /// Indents and spacing default to zero, matching Default's promise of no spacing and no indent.
    /// </summary>
    public double StartIndent { get; init; }
    public double EndIndent { get; init; }
    public double FirstLineIndent { get; init; }

    /// <summary><c>w:contextualSpacing</c> — suppress spacing between paragraphs of the same style.</summary>
    public bool ContextualSpacing { get; init; }

    /// <summary><c>w:pageBreakBefore</c> — force a page break before this paragraph.</summary>
    public bool PageBreakBefore { get; init; }

    /// <summary><c>w:keepNext</c> — keep this paragraph on the same page as the next.</summary>
    public bool KeepWithNext { get; init; }

    /// <summary><c>w:keepLines</c> — keep all lines of this paragraph on the same page.</summary>
    public bool KeepLinesTogether { get; init; }

    /// <summary><c>w:widowControl</c>.</summary>
    public bool WidowControl { get; init; } = true;

    /// <summary><c>w:suppressAutoHyphens</c>.</summary>
    public bool SuppressHyphenation { get; init; }

    /// <summary>
    /// Defaults to true, so a paragraph with no w:snapToGrid element still snaps to the document
    /// grid; only an explicit false turns it off.
    /// </summary>
    public bool SnapToGrid { get; init; } = true;

    /// <summary><c>w:overflowPunct</c>.</summary>
    public bool OverflowPunctuation { get; init; } = true;

    /// <summary>
    /// Both East Asian auto-spacing flags start as true, so a missing element means spacing is
    /// added between East Asian text and Latin text or digits.
    /// </summary>
    public bool AutoSpaceEastAsianLatin { get; init; } = true;
    public bool AutoSpaceEastAsianDigits { get; init; } = true;

    /// <summary><c>w:suppressLineNumbers</c>.</summary>
    public bool SuppressLineNumbers { get; init; }

    /// <summary>
    /// <c>w:textAlignment</c> — vertical placement of text on the line
    /// (top / center / baseline / bottom / auto). Internal because
    /// <see cref="VerticalTextAlignment"/> is internal.
    /// </summary>
    internal VerticalTextAlignment VerticalTextAlignment { get; init; }

    /// <summary><c>w:bidi</c>.</summary>
    public bool Bidi { get; init; }

    /// <summary>
    /// Non-null only when the paragraph carries frame properties; the layout then places it as a
    /// frame instead of in the normal flow.
    /// </summary>
    public TextFrameProperties? TextFrame { get; init; }
    /// <summary>
    /// Empty, never null, by default, so callers can enumerate tab stops without a null check.
    /// </summary>
    public IReadOnlyList<TabStop> TabStops { get; init; } = [];
    /// <summary>
    /// Fill colour kept as the hex string from the shading element; null means no paragraph
    /// shading.
    /// </summary>
    public string? ShadingFillHex { get; init; }

    /// <summary>Paragraph border box; <see langword="null"/> when <c>w:pBdr</c> is absent.</summary>
    public ParagraphBorders? Borders { get; init; }

    /// <summary>
    /// Null leaves the paragraph on the document's default paragraph style.
    /// </summary>
    public string? StyleId { get; init; }
    /// <summary>
    /// Null means the paragraph is not part of a numbered or bulleted list.
    /// </summary>
    public NumberingReference? Numbering { get; init; }

    /// <summary>Paragraph mark marked as deleted in a tracked-change revision (<c>w:del</c> on <c>w:rPr</c>).</summary>
    public bool DeletedParagraphMark { get; init; }

    /// <summary>Paragraph mark marked as inserted in a tracked-change revision (<c>w:ins</c> on <c>w:rPr</c>).</summary>
    public bool InsertedParagraphMark { get; init; }

    /// <summary>Properties of the paragraph mark before the tracked change (<c>w:pPrChange</c>).</summary>
    public ParagraphProperties? PreviousProperties { get; init; }

    /// <summary>Author of the tracked list-numbering change (<c>w:numberingChange/@w:author</c>), when present.</summary>
    internal string? NumberingChangeAuthor { get; init; }

    /// <summary>Date of the tracked list-numbering change (<c>w:numberingChange/@w:date</c>), when present.</summary>
    internal DateTimeOffset? NumberingChangeDate { get; init; }

    /// <summary>Author of the paragraph-mark-only tracked insertion (<c>w:ins/@w:author</c>).</summary>
    internal string? MarkInsertionAuthor { get; init; }

    /// <summary>Date of the paragraph-mark-only tracked insertion (<c>w:ins/@w:date</c>).</summary>
    internal DateTimeOffset? MarkInsertionDate { get; init; }

    /// <summary><c>w:runin</c> — paragraph rendered inline with the following paragraph.</summary>
    public bool RunInWithNext { get; init; }

    /// <summary><c>w:isStyleSeparator</c> — paragraph-mark style separator.</summary>
    public bool MarkIsStyleSeparator { get; init; }
}
