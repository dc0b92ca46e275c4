using Lornetec.Opc;

namespace Lornetec.Docx.Format;

/// <summary>
/// Glossary document part (root element <c>w:glossaryDocument</c>), giving access to
/// the endnote and footnote parts it references.
/// </summary>
public sealed class GlossaryPart : DocxPart, IReadOnlyGlossaryPart
{
    private GlossaryPart(OpcPackage package, OpcPartName partName, bool isEditable)
        : base(package, partName, isEditable)
    {
    }

    /// <summary>
    /// Hides the base factory so glossary parts are always created with the derived type and never
    /// as alt-chunks.
    /// </summary>
    internal static new GlossaryPart From(OpcPackage package, OpcPartName partName, bool isEditable) =>
        new(package, partName, isEditable);

    /// <summary>
    /// Endnotes part (<c>w:endnotes</c>) related to the glossary part.
    /// </summary>
    public DocxPart? EndnotesPart => GetPartByRelationshipType("http://schemas.openxmlformats.org/officeDocument/2006/relationships/endnotes");

    /// <summary>
    /// Footnotes part (<c>w:footnotes</c>) related to the glossary part.
    /// </summary>
    public DocxPart? FootnotesPart => GetPartByRelationshipType("http://schemas.openxmlformats.org/officeDocument/2006/relationships/footnotes");
}
