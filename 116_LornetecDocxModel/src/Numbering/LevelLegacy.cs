/*
 * Holds a level's legacy numbering settings as unparsed strings, with units as given in the
 * parameter docs. It writes them as the attributes of a single w:legacy element through the shared
 * conversion helpers.
 */
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Numbering;

/// <param name="Legacy">CT_OnOff</param>
/// <param name="LegacySpace">ST_DecimalNumber (twips)</param>
/// <param name="LegacyIndent">ST_SignedTwipsMeasure</param>
public record LevelLegacy(
    string? Legacy,
    string? LegacySpace,
    string? LegacyIndent)
{
    public XElement ToXElement() => new(
        XNames.W.legacy,
        Conversions.ToAttributeIfNotNull(XNames.W.legacy, Legacy),
        Conversions.ToAttributeIfNotNull(XNames.W.legacySpace, LegacySpace),
        Conversions.ToAttributeIfNotNull(XNames.W.legacyIndent, LegacyIndent)
    );
}
