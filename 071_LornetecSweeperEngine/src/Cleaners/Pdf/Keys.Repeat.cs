namespace Lornetec.Sweeper.Engine.Cleaners.Pdf;

/// <summary>
/// The explicit list of PDF dictionary keys the cleaner reads or writes.
/// </summary>
internal static class Keys
{
    //
    // Keys shared by the whole-document dictionary and by annotations / signature fields.
    //

    /// <summary>The dictionary's type - a page, an annotation, the document root, and so on.</summary>
    public const string Type = "/Type";

    /// <summary>An annotation type, or a stream subtype.</summary>
    public const string Subtype = "/Subtype";

    /// <summary>Additional actions.</summary>
    public const string AA = "/AA";

    /// <summary>The interactive form dictionary.</summary>
    public const string AcroForm = "/AcroForm";

    /// <summary>The action performed when the document is opened.</summary>
    public const string OpenAction = "/OpenAction";

    /// <summary>The root of the page tree.</summary>
    public const string Pages = "/Pages";

    /// <summary>The document-level XMP metadata stream.</summary>
    public const string Metadata = "/Metadata";

    /// <summary>The document name directory.</summary>
    public const string Names = "/Names";

    /// <summary>The name-tree branch under <c>/Names</c> that holds embedded files.</summary>
    public const string EmbeddedFiles = "/EmbeddedFiles";

    /// <summary>The bookmark (outline) tree root.</summary>
    public const string Outlines = "/Outlines";

    /// <summary>A node's children - page-tree nodes and structure-tree nodes share the key.</summary>
    public const string Kids = "/Kids";

    /// <summary>A page's annotations.</summary>
    public const string Annots = "/Annots";

    /// <summary>A stream's filter.</summary>
    public const string Filter = "/Filter";

    /// <summary>A stream's filter parameters.</summary>
    public const string DecodeParms = "/DecodeParms";

    /// <summary>A page's XObject resources - hence form XObjects and image XObjects.</summary>
    public const string XObject = "/XObject";

    /// <summary>The dictionary type of a page node in the page tree.</summary>
    public const string Page = "/Page";

    /// <summary>The subtype of an XML metadata stream.</summary>
    public const string XML = "/XML";

    /// <summary>A node's descendant count.</summary>
    public const string Count = "/Count";

    /// <summary>An outline node's first child.</summary>
    public const string First = "/First";

    /// <summary>An outline item's next sibling.</summary>
    public const string Next = "/Next";

    //
    // Document information dictionary keys.
    //

    /// <summary>Document information dictionary - trapped flag.</summary>
    public const string Trapped = "/Trapped";

    /// <summary>Document information dictionary - document title.</summary>
    public const string Title = "/Title";

    /// <summary>Document information dictionary - document author.</summary>
    public const string Author = "/Author";

    /// <summary>Document information dictionary - document subject.</summary>
    public const string Subject = "/Subject";

    /// <summary>Document information dictionary - document keywords.</summary>
    public const string Keywords = "/Keywords";

    /// <summary>Document information dictionary - application that created the source document.</summary>
    public const string Creator = "/Creator";

    /// <summary>Document information dictionary - application that produced the PDF.</summary>
    public const string Producer = "/Producer";

    /// <summary>Document information dictionary - creation date.</summary>
    public const string CreationDate = "/CreationDate";

    /// <summary>Document information dictionary - last modification date.</summary>
    public const string ModDate = "/ModDate";

    //
    // Logical structure.
    //

    /// <summary>The structure tree root, reachable from the catalog.</summary>
    public const string StructTreeRoot = "/StructTreeRoot";

    /// <summary>A structure element's children.</summary>
    public const string K = "/K";

    /// <summary>Structure tree root - maps element IDs to the elements they label.</summary>
    public const string IDTree = "/IDTree";

    /// <summary>Structure tree root - maps page objects back to their structure content.</summary>
    public const string ParentTree = "/ParentTree";

    /// <summary>A structure element's parent.</summary>
    public const string P = "/P";

    //
    // Embedded and attached files, and links.
    //

    /// <summary>Annotation subtype - a file attachment (pushpin) annotation.</summary>
    public const string FileAttachment = "/FileAttachment";

    /// <summary>The type of a file specification dictionary.</summary>
    public const string Filespec = "/Filespec";

    /// <summary>Annotation subtype - a hyperlink annotation.</summary>
    public const string Link = "/Link";

    /// <summary>A modification date.</summary>
    public const string M = "/M";

    /// <summary>An annotation's or field's title.</summary>
    public const string T = "/T";

    /// <summary>A file attachment annotation's file specification.</summary>
    public const string FS = "/FS";

    /// <summary>An annotation's action.</summary>
    public const string A = "/A";

    /// <summary>A file-spec dictionary's embedded-file streams.</summary>
    public const string EF = "/EF";

    /// <summary>A file-spec dictionary's platform-neutral file path.</summary>
    public const string F = "/F";

    /// <summary>A file-spec dictionary's DOS file path.</summary>
    public const string Dos = "/Dos";

    /// <summary>A file-spec dictionary's Mac file path.</summary>
    public const string Mac = "/Mac";

    /// <summary>A file-spec dictionary's Unix file path.</summary>
    public const string Unix = "/Unix";

    /// <summary>An embedded file stream's own parameters.</summary>
    public const string Params = "/Params";

    /// <summary>A file-spec dictionary's Unicode file path.</summary>
    public const string UF = "/UF";

    /// <summary>
    /// Keys of an action dictionary (PDF 32000-1 section 12.6.4).
    /// </summary>
    public static class ActionDictionary
    {
        /// <summary>The action type, eg /JavaScript or /Launch.</summary>
        public const string S = "/S";

        /// <summary>The URI of a /URI action.</summary>
        public const string URI = "/URI";

        /// <summary>The chained next action.</summary>
        public const string Next = "/Next";
    }

    /// <summary>
    /// Keys of an annotation's appearance dictionary (PDF 32000-1 section 12.5.5).
    /// </summary>
    public static class AppearanceDictionary
    {
        /// <summary>The normal appearance stream dictionary.</summary>
        public const string N = "/N";
    }

    /// <summary>
    /// Keys of a form field dictionary.
    /// </summary>
    public static class FieldDictionary
    {
        /// <summary>Field type, eg /Tx for text.</summary>
        public const string FT = "/FT";

        /// <summary>Field value.</summary>
        public const string V = "/V";

        /// <summary>Default appearance string - the /Tf font directive.</summary>
        public const string DA = "/DA";

        /// <summary>Child fields and/or child widgets.</summary>
        public const string Kids = "/Kids";
    }

    /// <summary>
    /// Keys of the interactive form (AcroForm) dictionary.
    /// </summary>
    public static class InteractiveFormDictionary
    {
        /// <summary>The root field array.</summary>
        public const string Fields = "/Fields";

        /// <summary>Signature flags.</summary>
        public const string SigFlags = "/SigFlags";

        /// <summary>Default resources, which may hold fonts used by /DA strings.</summary>
        public const string DR = "/DR";

        /// <summary>Default appearance string.</summary>
        public const string DA = "/DA";
    }

    /// <summary>
    /// Keys of a page dictionary and its inheritable entries.
    /// </summary>
    public static class PageDictionary
    {
        /// <summary>The page-tree parent.</summary>
        public const string Parent = "/Parent";

        /// <summary>Inheritable. Holds fonts referenced by content streams.</summary>
        public const string Resources = "/Resources";

        /// <summary>The page's content stream, or an array of streams.</summary>
        public const string Contents = "/Contents";
    }

    /// <summary>
    /// Keys of a widget annotation dictionary, including the signature-specific ones.
    /// </summary>
    public static class WidgetAnnotationDictionary
    {
        /// <summary>The widget's bounding box in page space.</summary>
        public const string Rect = "/Rect";

        /// <summary>Appearance dictionary.</summary>
        public const string AP = "/AP";

        /// <summary>The page the widget sits on.</summary>
        public const string P = "/P";
    }

    /// <summary>
    /// Keys of a signature dictionary.
    /// </summary>
    public static class SignatureDictionary
    {
        /// <summary>Dictionary type, always /Sig for a signature.</summary>
        public const string Type = "/Type";

        /// <summary>Signature filter, eg /Adobe.PPKLite.</summary>
        public const string Filter = "/Filter";

        /// <summary>The signer's name.</summary>
        public const string Name = "/Name";

        /// <summary>Signing date.</summary>
        public const string M = "/M";
    }
}
