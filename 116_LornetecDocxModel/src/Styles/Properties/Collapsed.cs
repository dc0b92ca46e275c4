/*
 * Represents the W15 collapsed toggle as an immutable record, created either from a flag or by
 * parsing an on/off XML element.
 */
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary><see href="http://www.datypic.com/sc/ooxml/e-w_collapsed.html"/></summary>
public sealed record Collapsed : ToggleProperty
{
    /// <summary>
    /// Builds the property for XNames.W15.collapsed.
    /// </summary>
    public Collapsed(bool IsActive)
        : base(XNames.W15.collapsed, IsActive)
    {
    }

	/// <summary>
	/// Reads the flag from the element's on/off content.
	/// </summary>
	public static Collapsed From(IReadOnlyXElement element) =>
		new(element.CtOnOffToBool().Value);
}
