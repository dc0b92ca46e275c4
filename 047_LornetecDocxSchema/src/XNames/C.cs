using Lornetec.Xml;

namespace Lornetec.Docx.Schema.XNames;

/// <summary>
/// Names in the namespace "http://schemas.openxmlformats.org/drawingml/2006/chart" (prefix "c"). Each field's local name is its
/// identifier without the C# "@" escape; complex type references carry the "CT_" prefix.
/// </summary>
// ReSharper disable InconsistentNaming
public static class C
{
    /// <summary>
    /// Declared before every name built from it: static initializers run in text order.
    /// </summary>
    public static readonly XNamespace Namespace = "http://schemas.openxmlformats.org/drawingml/2006/chart";

    public static readonly XName chart = Namespace + "chart";
    public static readonly XName v = Namespace + "v";
}
