using Lornetec.Xml;

namespace Lornetec.Docx.Schema.XNames;

/// <summary>
/// Names in the namespace "urn:schemas-microsoft-com:vml" (prefix "v"). Each field's local name is its
/// identifier without the C# "@" escape; complex type references carry the "CT_" prefix.
/// </summary>
// ReSharper disable InconsistentNaming
public static class VML
{
    /// <summary>
    /// Declared before every name built from it: static initializers run in text order.
    /// </summary>
    public static readonly XNamespace _vml = "urn:schemas-microsoft-com:vml";

    public static XNamespace Namespace => _vml;

    public static readonly XName group = _vml + "group";
    public static readonly XName imagedata = _vml + "imagedata";
    public static readonly XName oval = _vml + "oval";
    public static readonly XName rect = _vml + "rect";
    public static readonly XName roundrect = _vml + "roundrect";
    public static readonly XName shape = _vml + "shape";
    public static readonly XName shapetype = _vml + "shapetype";
    public static readonly XName stroke = _vml + "stroke";
    public static readonly XName textpath = _vml + "textpath";
}
