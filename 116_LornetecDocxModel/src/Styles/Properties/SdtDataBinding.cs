/*
 * Reads and writes a content control's w:dataBinding property, mapping its three attributes to
 * record fields and back again.
 */
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties {
  public sealed record SdtDataBinding(
      string? PrefixMappings,
      string XPath,
      string StoreItemId
    )
    : StyleProperty(XNames.W.dataBinding) {
    /// <summary>
    /// If prefixMappings is absent, the field is null; xpath and storeItemID go through
    /// AssertNotNull, so the element is expected to carry both.
    /// </summary>
    public static SdtDataBinding From(IReadOnlyXElement element)
      => new(
        element.Attribute(XNames.W.prefixMappings)?.Value,
        element.Attribute(XNames.W.xpath).AssertNotNull().Value,
        element.Attribute(XNames.W.storeItemID).AssertNotNull().Value

      );

    /// <summary>
    /// Attributes are written in the same order they are read.
    /// </summary>
    public override XElement ToXElement()
      => new(XName,
        Conversions.ToAttributeIfNotNull(XNames.W.prefixMappings, PrefixMappings),
        Conversions.ToAttributeIfNotNull(XNames.W.xpath, XPath),
        Conversions.ToAttributeIfNotNull(XNames.W.storeItemID, StoreItemId)
      );
  }
}
