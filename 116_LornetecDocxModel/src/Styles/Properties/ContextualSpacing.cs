using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
///     Resolved CONTEXTUALSPACING property from a style, which
///     specifies whether to ignore the spacing between paragraphs
///     of the same paragraph style
/// </summary>
public sealed record ContextualSpacing(bool Value) : OnOffReplacementProperty(XNames.W.contextualSpacing, Value)
{
    /// <summary>
    ///     Method for converting a certain element into
    ///     a proper instance of the resolved CONTEXTUALSPACING
    ///     property instance
    /// </summary>
    /// <param name="element">
    ///     Element to be converted into the property
    /// </param>
    /// <returns>
    ///     The resolved CONTEXTUALSPACING property instance with the
    ///     corresponding values from a base element
    /// </returns>
    public static ContextualSpacing From(IReadOnlyXElement element) =>
        new(element.CtOnOffToBool()!.Value);
}
