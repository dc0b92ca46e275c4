using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
///     Resolved BIDI property from a style, which
///     specifies whether the paragraph/run is right-to-left, paragraph progression
///     is right-to-left
/// </summary>
public sealed record Bidi(bool Value) : OnOffReplacementProperty(XNames.W.bidi, Value)
{
    /// <summary>
    ///     Method for converting a certain element into
    ///     a proper instance of the resolved BIDI
    ///     property instance
    /// </summary>
    /// <param name="element">
    ///     Element to be converted into the property
    /// </param>
    /// <returns>
    ///     The resolved BIDI property instance with the
    ///     corresponding values from a base element
    /// </returns>
    public static Bidi From(IReadOnlyXElement element) =>
        new(element.CtOnOffToBool()!.Value);
}
