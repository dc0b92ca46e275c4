using Lornetec.Xml;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Paragraph atom for piecewise matching.
///
/// Design:
/// - Char is the primary text value for text atoms; DiffChar is used for
///   differencing (matching).
/// - RunProperties is preserved so run properties can be emitted for the
///   atom.
/// </summary>
internal abstract record ParagraphAtom(
    char Char,
    char DiffChar,
    XElement RunProperties,
    bool IsDiffable = true)
{
    /// <summary>
    /// True when this atom is treated as an atomic unit by the matcher.
    /// Only text atoms (<see cref="TextAtom"/>) are non-opaque;
    /// <see cref="EmbedAtom"/> and <see cref="ReferenceAtom"/> are opaque.
    /// </summary>
    public virtual bool IsOpaque => true;
}

/// <summary>
/// Text character atom (can be masked/merged during matching).
/// </summary>
internal sealed record TextAtom(char Char, char DiffChar, XElement RunProperties)
    : ParagraphAtom(Char, DiffChar, RunProperties, IsDiffable: true)
{
    /// <inheritdoc />
    public override bool IsOpaque => false;
}

/// <summary>
/// Embedded atom for non-text inline elements (images, objects, etc).
/// </summary>
internal sealed record EmbedAtom(
    char Char,
    char DiffChar,
    XElement RunProperties,
    XElement Embed)
    : ParagraphAtom(Char, DiffChar, RunProperties, IsDiffable: true);

/// <summary>
/// Reference atom for shared structural references (footnote/endnote
/// reference runs). IsOpaque is true so the matcher treats each reference
/// as an atomic unit.
/// </summary>
internal sealed record ReferenceAtom(
    char Char,
    char DiffChar,
    XElement RunProperties,
    XElement Reference,
    bool IsDiffable = false)
    : ParagraphAtom(Char, DiffChar, RunProperties, IsDiffable);
