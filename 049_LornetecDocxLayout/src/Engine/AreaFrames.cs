namespace Lornetec.Docx.Layout.Engine;

using System.Linq;
using System.Collections.Generic;
using Model;

/// <summary>
/// Positioned header block occurrence.
/// </summary>
/// <param name="Content">Positioned top-level content.</param>
public sealed record HeaderFrame(LayoutRect Bounds, IReadOnlyList<BlockFrame> Content) : BlockFrame(
Bounds, new LazyLineList(() => CollectLines(Content)))
{
    /// <summary>
    /// Copy constructor used by with-expressions; rebuilding the lazy line list makes a copy
    /// collect lines from its own Content rather than share the original's cached list.
    /// </summary>
    private HeaderFrame(HeaderFrame original) : base(original)
    {
        Content = original.Content;
        Lines = new LazyLineList(() => CollectLines(Content));
    }

    /// <summary>
    /// Flattens each block's lines in order; an empty Content yields an empty list.
    /// </summary>
    private static IReadOnlyList<LineFrame> CollectLines(IReadOnlyList<BlockFrame> content) =>
        content.SelectMany(block => block.Lines).ToArray();
}

/// <summary>
/// Positioned footer block occurrence.
/// </summary>
/// <param name="Content">Positioned top-level content.</param>
public sealed record FooterFrame(LayoutRect Bounds, IReadOnlyList<BlockFrame> Content) : BlockFrame(
Bounds, new LazyLineList(() => CollectLines(Content)))
{
    /// <summary>
    /// Copy constructor for with-expressions; the lazy line list is rebuilt so a copy reads lines
    /// from its own Content.
    /// </summary>
    private FooterFrame(FooterFrame original) : base(original)
    {
        Content = original.Content;
        Lines = new LazyLineList(() => CollectLines(Content));
    }

    private static IReadOnlyList<LineFrame> CollectLines(IReadOnlyList<BlockFrame> content) =>
        content.SelectMany(block => block.Lines).ToArray();
}

/// <summary>
/// Positioned footnote separator and note entries occurrence.
/// </summary>
/// <param name="Bounds">Positioned footnote-area region in page coordinates.</param>
/// <param name="SeparatorTop">Vertical position of the footnote separator rule.</param>
/// <param name="SeparatorWidthPoints">
/// Width of the footnote separator rule.
/// </param>
/// <param name="SeparatorThicknessPoints">
/// Thickness of the footnote separator rule.
/// </param>
/// <param name="Notes">Positioned footnote entries.</param>
public sealed record FootnoteAreaFrame(
    LayoutRect Bounds,
    double SeparatorTop,
    double SeparatorWidthPoints,
    double SeparatorThicknessPoints,
    IReadOnlyList<FootnoteEntryFrame> Notes) : BlockFrame(
    Bounds, new LazyLineList(() => CollectLines(Notes)))
{
    /// <summary>
    /// Copy constructor for with-expressions; separator values and Notes are carried over and the
    /// lazy line list is rebuilt against the copy's Notes.
    /// </summary>
    private FootnoteAreaFrame(FootnoteAreaFrame original) : base(original)
    {
        SeparatorTop = original.SeparatorTop;
        SeparatorWidthPoints = original.SeparatorWidthPoints;
        SeparatorThicknessPoints = original.SeparatorThicknessPoints;
        Notes = original.Notes;
        Lines = new LazyLineList(() => CollectLines(Notes));
    }

    /// <summary>
    /// Lines run note by note, then block by block within each note, so reading order follows note
    /// order.
    /// </summary>
    private static IReadOnlyList<LineFrame> CollectLines(IReadOnlyList<FootnoteEntryFrame> notes) =>
        notes.SelectMany(note => note.Blocks).SelectMany(block => block.Lines).ToArray();
}
