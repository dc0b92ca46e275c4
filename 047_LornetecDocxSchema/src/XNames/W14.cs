using Lornetec.Xml;

namespace Lornetec.Docx.Schema.XNames;

/// <summary>
/// Names in the namespace "http://schemas.microsoft.com/office/word/2010/wordml" (prefix "w14"). Each field's local name is its
/// identifier without the C# "@" escape; complex type references carry the "CT_" prefix.
/// </summary>
// ReSharper disable InconsistentNaming
public static class W14
{
    /// <summary>
    /// Declared before every name built from it: static initializers run in text order.
    /// </summary>
    public static readonly XNamespace Namespace = "http://schemas.microsoft.com/office/word/2010/wordml";

    public static readonly XName cntxtAlts = Namespace + "cntxtAlts";
    public static readonly XName contentPart = Namespace + "contentPart";
    public static readonly XName docId = Namespace + "docId";
    public static readonly XName editId = Namespace + "editId";
    public static readonly XName glow = Namespace + "glow";
    public static readonly XName ligatures = Namespace + "ligatures";
    public static readonly XName numForm = Namespace + "numForm";
    public static readonly XName numSpacing = Namespace + "numSpacing";
    public static readonly XName paraId = Namespace + "paraId";
    public static readonly XName props3d = Namespace + "props3d";
    public static readonly XName reflection = Namespace + "reflection";
    public static readonly XName scene3d = Namespace + "scene3d";
    public static readonly XName shadow = Namespace + "shadow";
    public static readonly XName stylisticSets = Namespace + "stylisticSets";
    public static readonly XName textFill = Namespace + "textFill";
    public static readonly XName textId = Namespace + "textId";
    public static readonly XName textOutline = Namespace + "textOutline";
    public static readonly XName val = Namespace + "val";

    /// <summary>
    /// Binds the "w14" prefix to this namespace; add it to a root element so its names
    /// serialize with that prefix.
    /// </summary>
    public static XAttribute GetDeclaration() => new(XNamespace.Xmlns + "w14", Namespace.NamespaceName);
}
