using Lornetec.Xml;

namespace Lornetec.Docx.Schema.XNames;

public static class DublinCore
{
    /// <summary>
    /// Must stay above the names: static initializers run in textual order, so the names would
    /// otherwise be built before this is set.
    /// </summary>
    private static readonly XNamespace DCNamespace = "http://purl.org/dc/elements/1.1/";

    public static readonly XName created = DublinCore.DCNamespace + "created";
    public static readonly XName creator = DublinCore.DCNamespace + "creator";
    public static readonly XName description = DublinCore.DCNamespace + "description";
    public static readonly XName identifier = DublinCore.DCNamespace + "identifier";
    public static readonly XName language = DublinCore.DCNamespace + "language";
    public static readonly XName modified = DublinCore.DCNamespace + "modified";
    public static readonly XName subject = DublinCore.DCNamespace + "subject";
    public static readonly XName title = DublinCore.DCNamespace + "title";
}
