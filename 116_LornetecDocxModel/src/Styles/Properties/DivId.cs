using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
///     Resolved DIVID property from a style, which
///     specifies the HTML division with which the paragraph is associated
/// </summary>
public sealed record DivId(int Value) : DecimalReplacementProperty(XNames.W.divId, Value)
{
    /// <summary>
    ///     Method for converting a certain element into
    ///     a proper instance of the resolved DIVID
    ///     property instance
    /// </summary>
    /// <param name="element">
    ///     Element to be converted into the property
    /// </param>
    /// <returns>
    ///     The resolved DIVID property instance with the
    ///     corresponding values from a base element
    /// </returns>
    public static DivId From(IReadOnlyXElement element) =>
        new(element.FromCtDecimal()!.Value);
}
