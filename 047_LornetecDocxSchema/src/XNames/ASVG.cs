using Lornetec.Xml;

namespace Lornetec.Docx.Schema.XNames;

/// <summary>
/// Names in the namespace "http://schemas.microsoft.com/office/drawing/2016/SVG/main" (prefix "asvg"). Each field's local name is its
/// identifier without the C# "@" escape; complex type references carry the "CT_" prefix.
/// </summary>
// ReSharper disable InconsistentNaming
public static class ASVG
{
    /// <summary>
    /// Declared before every name built from it: static initializers run in text order.
    /// </summary>
    public static readonly XNamespace Namespace = "http://schemas.microsoft.com/office/drawing/2016/SVG/main";

    public static readonly XName svgBlip = Namespace + "svgBlip";
}
