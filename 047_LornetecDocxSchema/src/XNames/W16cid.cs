using Lornetec.Xml;

namespace Lornetec.Docx.Schema.XNames;

/// <summary>
/// Names in the namespace "http://schemas.microsoft.com/office/word/2016/wordml/cid" (prefix "w16cid"). Each field's local name is its
/// identifier without the C# "@" escape; complex type references carry the "CT_" prefix.
/// </summary>
// ReSharper disable InconsistentNaming
public static class W16cid
{
    /// <summary>
    /// Declared before every name built from it: static initializers run in text order.
    /// </summary>
    public static readonly XNamespace Namespace = "http://schemas.microsoft.com/office/word/2016/wordml/cid";

    public static readonly XName commentId = Namespace + "commentId";
    public static readonly XName commentsIds = Namespace + "commentsIds";
    public static readonly XName durableId = Namespace + "durableId";
    public static readonly XName paraId = Namespace + "paraId";
}
