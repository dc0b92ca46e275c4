using Lornetec.Xml;

namespace Lornetec.Docx.Schema.XNames;

/// <summary>
/// Names in the namespace "http://schemas.microsoft.com/office/word/2010/wordprocessingDrawing" (prefix "wp14"). Each field's local name is its
/// identifier without the C# "@" escape; complex type references carry the "CT_" prefix.
/// </summary>
// ReSharper disable InconsistentNaming
public static class WP14
{
    /// <summary>
    /// Declared before every name built from it: static initializers run in text order.
    /// </summary>
    public static readonly XNamespace Namespace = "http://schemas.microsoft.com/office/word/2010/wordprocessingDrawing";

    public static readonly XName anchorId = Namespace + "anchorId";
    public static readonly XName editId = Namespace + "editId";
}
