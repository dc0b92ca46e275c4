/*
 * Holds a content control's w:placeholder property as the values of its w:docPart children,
 * converted both ways through Conversions.
 */
using System.Linq;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties {
  public sealed record SdtPlaceholder(ImmutableList<string> DocParts) : StyleProperty(XNames.W.placeholder) {
    public static SdtPlaceholder From(IReadOnlyXElement element) => new(
      element.Elements(XNames.W.docPart).Select(Conversions.FromCtString).ToImmutableList()
    );

    /// <summary>
    /// Writes one w:docPart child per entry in list order; an empty list gives an element with no
    /// children.
    /// </summary>
    public override XElement ToXElement()
      => new(XName, DocParts.Select(d => Conversions.ToCtString(XNames.W.docPart, d)).ToArray());
  }
}
