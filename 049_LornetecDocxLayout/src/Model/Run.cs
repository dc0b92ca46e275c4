using Lornetec.Docx.Layout.Text;

namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// A run of text with its character formatting. The init-only flags mark runs that are not plain
/// body text: numbering labels, the no-break hyphen, and cached PAGEREF results. Records compare by
/// value, so two runs with equal text, properties and flags are equal.
/// </summary>
public sealed record TextRun(
    string Text,
    RunProperties Properties)
    : Inline
{
    /// <summary>
    /// True when this run is a numbering label rather than body text.
    /// </summary>
    internal bool IsNumberingLabel { get; init; }

    /// <summary>
    /// How the numbering label is aligned.
    /// </summary>
    internal NumberAlignment LabelAlignment { get; init; }

    /// <summary>
    /// True for the no-break hyphen (<c>w:noBreakHyphen</c>).
    /// </summary>
    internal bool IsNoBreakHyphen { get; init; }

    /// <summary>
    /// Set when the run holds the cached result of a <c>PAGEREF</c> field whose
    /// value is resolved later. See <c>PageRefDeferral</c>.
    /// </summary>
    internal PageRefDeferral? PageRef { get; init; }
}

/// <summary>
/// The bookmark and field instruction of a deferred <c>PAGEREF</c> result.
/// </summary>
internal sealed record PageRefDeferral(string BookmarkName, string Instruction);

/// <summary>
/// A line, column, or page break; <see cref="Clear"/> records the optional
/// <c>w:break/@w:clear</c> attribute.
/// </summary>
public sealed record Break(BreakKind Kind = BreakKind.Line) : Inline
{
    /// <summary>The character properties of the run the break is in, or <c>null</c>.</summary>
    public RunProperties? RunProperties { get; init; }
    /// <summary>
    /// Holds the w:clear value; a default-constructed break carries the enum's default value.
    /// </summary>
    public BreakClear Clear { get; init; }
}

/// <param name="Properties">the paragraph properties that apply after the break, or <c>null</c>.</param>
internal sealed record FieldParagraphBreak(ParagraphProperties? Properties) : Inline;

/// <summary>
/// A tab character.
/// </summary>
public sealed record Tab : Inline
{
    /// <summary>
    /// The run properties of the <c>w:tab</c> element, or <c>null</c> when the
    /// tab has no <c>rPr</c> of its own.
    /// </summary>
    public RunProperties? RunProperties { get; init; }
}

/// <summary>
/// An absolutely positioned tab — a <c>w:ptab</c> element.
/// </summary>
/// <param name="RelativeTo">whether the position is a margin or an indent edge.</param>
/// <param name="Alignment">the horizontal alignment of the run that follows the tab.</param>
/// <param name="Leader">the leader drawn across the gap.</param>
public sealed record PositionalTab(
    PositionalTabBase RelativeTo,
    TabAlignment Alignment,
    TabLeader Leader)
    : Inline
{
    /// <summary>The character properties of the run the tab element sits in.</summary>
    public RunProperties? RunProperties { get; init; }
}

/// <summary>
/// A soft hyphen. It carries no properties, so any two instances compare equal.
/// </summary>
public sealed record SoftHyphen : Inline;

/// <summary>
/// Image data with its content type.
/// </summary>
internal sealed record ImageRef(byte[] Data, string ContentType)
{
    private byte[]? contentSha256;

    /// <summary>The SHA-256 of the image bytes, computed on first use.</summary>
    internal byte[] ContentSha256 => contentSha256 ??= System.Security.Cryptography.SHA256.HashData(Data);
}
