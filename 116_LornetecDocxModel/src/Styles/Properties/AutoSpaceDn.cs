using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
///     Resolved AUTOSPACEDN property from a style, which
///     specifies whether the spacing between East Asian
///     text and numbers is adjusted automatically
/// </summary>
public sealed record AutoSpaceDn(bool Value) : OnOffReplacementProperty(XNames.W.autoSpaceDN, Value)
{
    /// <summary>
    ///     Method for converting a certain element into
    ///     a proper instance of the resolved AUTOSPACEDN
    ///     property instance
    /// </summary>
    /// <param name="element">
    ///     Element to be converted into the property
    /// </param>
    /// <returns>
    ///     The resolved AUTOSPACEDN property instance with the
    ///     corresponding values from a base element
    /// </returns>
    public static AutoSpaceDn From(IReadOnlyXElement element) =>
        new(element.CtOnOffToBool()!.Value);
}
