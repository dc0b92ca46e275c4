using Lornetec.Xml;

namespace Lornetec.Docx.Schema.XNames;

/// <summary>
/// Names in the namespace "urn:schemas-microsoft-com:office:office" (prefix "o"). Each field's local name is its
/// identifier without the C# "@" escape; complex type references carry the "CT_" prefix.
/// </summary>
// ReSharper disable InconsistentNaming
public static class O
{
    /// <summary>
    /// Declared before every name built from it: static initializers run in text order.
    /// </summary>
    public static readonly XNamespace Namespace = "urn:schemas-microsoft-com:office:office";

    public static readonly XName gfxdata = Namespace + "gfxdata";
    public static readonly XName href = Namespace + "href";
    public static readonly XName OLEObject = Namespace + "OLEObject";
    public static readonly XName suggestedsigner = Namespace + "suggestedsigner";
    public static readonly XName suggestedsigner2 = Namespace + "suggestedsigner2";
    public static readonly XName suggestedsigneremail = Namespace + "suggestedsigneremail";
    public static readonly XName title = Namespace + "title";
}
