using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Schema.Xmp
{
    // XMP namespaces and property names, per the XMP specification (parts 1 and 2) and PDF/A (ISO 19005).
    // Each namespace field stays above its names: static initializers run in textual order.

    /// <summary>The adobe:ns:meta/ wrapper around an XMP packet.</summary>
    public static class X
    {
        public static readonly XNamespace Ns = "adobe:ns:meta/";

        public static readonly XName xmpmeta = Ns + "xmpmeta";
    }

    /// <summary>RDF syntax names.</summary>
    public static class RDF
    {
        public static readonly XNamespace Ns = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";

        /// <summary>The rdf:RDF element (trailing underscore: a member cannot share its class's name).</summary>
        public static readonly XName RDF_ = Ns + "RDF";
        public static readonly XName Description = Ns + "Description";
        public static readonly XName about = Ns + "about";
        public static readonly XName Alt = Ns + "Alt";
        public static readonly XName Seq = Ns + "Seq";
        public static readonly XName Bag = Ns + "Bag";
        public static readonly XName li = Ns + "li";
    }

    /// <summary>RDF attributes written without a prefix, as some producers do.</summary>
    public static class RDFUnprefixed
    {
        public static readonly XName about = "about";
    }

    /// <summary>Dublin Core (dc:).</summary>
    public static class DC
    {
        public static readonly XNamespace Ns = "http://purl.org/dc/elements/1.1/";

        public static readonly XName creator = Ns + "creator";
        public static readonly XName title = Ns + "title";
        public static readonly XName description = Ns + "description";
        public static readonly XName subject = Ns + "subject";
        public static readonly XName identifier = Ns + "identifier";
        public static readonly XName language = Ns + "language";
        public static readonly XName date = Ns + "date";
    }

    /// <summary>Adobe PDF schema (pdf:).</summary>
    public static class PDF
    {
        public static readonly XNamespace Ns = "http://ns.adobe.com/pdf/1.3/";

        public static readonly XName Title = Ns + "Title";
        public static readonly XName Author = Ns + "Author";
        public static readonly XName Producer = Ns + "Producer";
        public static readonly XName Keywords = Ns + "Keywords";
        public static readonly XName Subject = Ns + "Subject";
        public static readonly XName Creator = Ns + "Creator";
        public static readonly XName CreationDate = Ns + "CreationDate";
        public static readonly XName Trapped = Ns + "Trapped";
        public static readonly XName PDFVersion = Ns + "PDFVersion";
    }

    /// <summary>XMP basic schema (xmp:).</summary>
    public static class XMP
    {
        public static readonly XNamespace Ns = "http://ns.adobe.com/xap/1.0/";

        public static readonly XName CreateDate = Ns + "CreateDate";
        public static readonly XName ModifyDate = Ns + "ModifyDate";
        public static readonly XName CreatorTool = Ns + "CreatorTool";
        public static readonly XName MetadataDate = Ns + "MetadataDate";
        public static readonly XName Title = Ns + "Title";
        public static readonly XName Author = Ns + "Author";
        public static readonly XName Description = Ns + "Description";
    }

    /// <summary>XMP media management schema (xmpMM:).</summary>
    public static class XmpMM
    {
        public static readonly XNamespace Ns = "http://ns.adobe.com/xap/1.0/mm/";

        public static readonly XName DocumentID = Ns + "DocumentID";
        public static readonly XName InstanceID = Ns + "InstanceID";
        public static readonly XName OriginalDocumentID = Ns + "OriginalDocumentID";
        public static readonly XName Manager = Ns + "Manager";
        public static readonly XName VersionID = Ns + "VersionID";
        public static readonly XName Versions = Ns + "Versions";
        public static readonly XName History = Ns + "History";
    }

    /// <summary>PDF/A identification schema (pdfaid:).</summary>
    public static class PdfAId
    {
        public static readonly XNamespace Ns = "http://www.aiim.org/pdfa/ns/id/";
    }
}
