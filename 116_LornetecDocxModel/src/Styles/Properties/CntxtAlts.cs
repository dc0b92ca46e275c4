/*
 * Represents the W14 cntxtAlts toggle as an immutable record, created either from a flag or by
 * parsing an on/off XML element.
 */
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary><see href="http://www.datypic.com/sc/ooxml/e-w_cntxtAlts.html"/></summary>
public sealed record CntxtAlts : ToggleProperty
{
    /// <summary>
    /// Builds the property for XNames.W14.cntxtAlts.
    /// </summary>
    public CntxtAlts(bool IsActive)
        : base(XNames.W14.cntxtAlts, IsActive)
    {
    }

	/// <summary>
	/// Reads the flag from the element's on/off content.
	/// </summary>
	public static CntxtAlts From(IReadOnlyXElement element) =>
		new(element.CtOnOffToBool().Value);
}
