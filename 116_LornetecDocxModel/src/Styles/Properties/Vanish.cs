/*
 * Represents the W vanish toggle as an immutable record, created either from a flag or by parsing
 * an on/off XML element.
 */
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary><see href="http://www.datypic.com/sc/ooxml/e-w_vanish.html"/></summary>
public sealed record Vanish : ToggleProperty
{
    /// <summary>
    /// Builds the property for XNames.W.vanish.
    /// </summary>
    public Vanish(bool IsActive)
        : base(XNames.W.vanish, IsActive)
    {
    }

	/// <summary>
	/// Reads the flag from the element's on/off content.
	/// </summary>
	public static Vanish From(IReadOnlyXElement element) =>
		new(element.CtOnOffToBool().Value);
}
