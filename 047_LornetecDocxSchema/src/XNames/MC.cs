using Lornetec.Xml;

namespace Lornetec.Docx.Schema.XNames;

/// <summary>
/// Names in the namespace "http://schemas.openxmlformats.org/markup-compatibility/2006" (prefix "mc"). Each field's local name is its
/// identifier without the C# "@" escape; complex type references carry the "CT_" prefix.
/// </summary>
// ReSharper disable InconsistentNaming
public static class MC
{
    /// <summary>
    /// Declared before every name built from it: static initializers run in text order.
    /// </summary>
    public static readonly XNamespace Namespace = "http://schemas.openxmlformats.org/markup-compatibility/2006";

    public static readonly XName AlternateContent = Namespace + "AlternateContent";
    public static readonly XName Choice = Namespace + "Choice";
    public static readonly XName Fallback = Namespace + "Fallback";
    public static readonly XName Ignorable = Namespace + "Ignorable";
    public static readonly XName MustUnderstand = Namespace + "MustUnderstand";
    public static readonly XName ProcessContent = Namespace + "ProcessContent";
}
