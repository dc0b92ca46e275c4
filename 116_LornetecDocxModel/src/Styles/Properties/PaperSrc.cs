using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// Paper bin for the selected printer
/// </summary>
/// <param name="First">
/// Specifies the printer first tray by identifier (the id number of the tray). The id number of
/// the printer default tray is 15.
/// </param>
/// <param name="Other">
/// Specifies the printer default tray by identifier.
/// </param>
// CT_PaperSrc
public sealed record PaperSrc(int? First, int? Other) : ReplacementProperty(XNames.W.paperSrc)
{
    /// <summary><inheritdoc cref="Types.XmlElement.From"/></summary>
    public new static PaperSrc From(IReadOnlyXElement element) => new(
        element.Attribute(XNames.W.first).ParseIntOrNull(),
        element.Attribute(XNames.W.other).ParseIntOrNull());

    /// <inheritdoc/>
    public override XElement ToXElement() => new(XName,
        XNames.W.first.ToAttributeIfNotNull(First),
        XNames.W.other.ToAttributeIfNotNull(Other));
}
