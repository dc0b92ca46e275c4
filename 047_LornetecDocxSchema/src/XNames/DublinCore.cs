using Lornetec.Xml;

namespace Lornetec.Docx.Schema.XNames;

public static class DC
{
    /// <summary>
    /// Must stay above the names: static initializers run in textual order, so the names would
    /// otherwise be built before these are set. <c>created</c> and <c>modified</c> are the
    /// <c>dcterms</c> elements of the core properties part.
    /// </summary>
    private static readonly XNamespace DCNamespace = "http://purl.org/dc/elements/1.1/";
    private static readonly XNamespace DCTermsNamespace = "http://purl.org/dc/terms/";

    public static readonly XName created = DC.DCTermsNamespace + "created";
    public static readonly XName creator = DC.DCNamespace + "creator";
    public static readonly XName description = DC.DCNamespace + "description";
    public static readonly XName identifier = DC.DCNamespace + "identifier";
    public static readonly XName language = DC.DCNamespace + "language";
    public static readonly XName modified = DC.DCTermsNamespace + "modified";
    public static readonly XName subject = DC.DCNamespace + "subject";
    public static readonly XName title = DC.DCNamespace + "title";
}
