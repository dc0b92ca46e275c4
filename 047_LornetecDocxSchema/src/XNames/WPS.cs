using Lornetec.Xml;

namespace Lornetec.Docx.Schema.XNames;

/// <summary>
/// Names in the namespace "http://schemas.microsoft.com/office/word/2010/wordprocessingShape" (prefix "wps"). Each field's local name is its
/// identifier without the C# "@" escape; complex type references carry the "CT_" prefix.
/// </summary>
// ReSharper disable InconsistentNaming
public static class WPS
{
    /// <summary>
    /// Declared before every name built from it: static initializers run in text order.
    /// </summary>
    public static readonly XNamespace Namespace = "http://schemas.microsoft.com/office/word/2010/wordprocessingShape";

    public static readonly XName bodyPr = Namespace + "bodyPr";
    public static readonly XName spPr = Namespace + "spPr";
    public static readonly XName txbx = Namespace + "txbx";
    public static readonly XName wsp = Namespace + "wsp";

    public static readonly ComplexTypeReference CT_WordprocessingShape = (ComplexTypeReference)(Namespace + "CT_WordprocessingShape");
}
