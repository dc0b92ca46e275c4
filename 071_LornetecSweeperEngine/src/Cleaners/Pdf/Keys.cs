/*
 * Holds PDF name strings, each with its leading slash, for use as dictionary keys and type values.
 * Top-level constants cover catalog, page tree, outline, stream, annotation, structure and
 * file-specification names. Nested classes group keys by the dictionary they belong to, so one
 * name such as /Next, /Kids or /Type can appear in more than one place.
 */
using System;

namespace Lornetec.Sweeper.Engine.Cleaners.Pdf
{
    internal static class Keys
    {
        // PDF Names
        public const string Type = "/Type";
        public const string Subtype = "/Subtype";
        /// <summary>
        /// Additional-actions dictionary, which holds event-triggered actions for the document, a
        /// page, a form field or an annotation.
        /// </summary>
        public const string AA = "/AA";
        public const string AcroForm = "/AcroForm";
        /// <summary>
        /// Action or destination that runs when the document is opened.
        /// </summary>
        public const string OpenAction = "/OpenAction";
        public const string Pages = "/Pages";
        public const string Metadata = "/Metadata";
        public const string Names = "/Names";
        public const string EmbeddedFiles = "/EmbeddedFiles";
        public const string Outlines = "/Outlines";
        public const string Kids = "/Kids";
        public const string Annots = "/Annots";
        public const string Filter = "/Filter";
        public const string DecodeParms = "/DecodeParms";
        public const string XObject = "/XObject";
        public const string Page = "/Page";
        public const string XML = "/XML";
        public const string Count = "/Count";
        public const string First = "/First";
        public const string Next = "/Next";
        /// <summary>
        /// Trapped through ModDate are document information dictionary entries; the two date keys
        /// hold PDF date strings.
        /// </summary>
        public const string Trapped = "/Trapped";
        public const string Title = "/Title";
        public const string Author = "/Author";
        public const string Subject = "/Subject";
        public const string Keywords = "/Keywords";
        public const string Creator = "/Creator";
        public const string Producer = "/Producer";
        public const string CreationDate = "/CreationDate";
        public const string ModDate = "/ModDate";

        // https://opensource.adobe.com/dc-acrobat-sdk-docs/acrobatsdk/pdfs/pdfsdk_developer_guide_acrobat.pdf
        public const string StructTreeRoot = "/StructTreeRoot";
        /// <summary>
        /// Structure-tree keys: K holds the children, IDTree maps element IDs, ParentTree maps
        /// content back to elements, and P is the parent.
        /// </summary>
        public const string K = "/K";
        public const string IDTree = "/IDTree";
        public const string ParentTree = "/ParentTree";
        public const string P = "/P";
        /// <summary>
        /// FileAttachment and Link are annotation subtypes. From FS down, the names are
        /// file-specification entries, where F and UF carry the file name and EF holds the embedded
        /// stream.
        /// </summary>
        public const string FileAttachment = "/FileAttachment";
        public const string Filespec = "/Filespec";
        public const string Link = "/Link";
        public const string M = "/M";
        public const string T = "/T";
        public const string FS = "/FS";
        public const string A = "/A";
        public const string EF = "/EF";
        public const string F = "/F";
        public const string UF = "/UF";
        public const string Dos = "/Dos";
        public const string Mac = "/Mac";
        public const string Unix = "/Unix";
        public const string Params = "/Params";

        /// <summary>
        /// S names the action type, URI holds the target of a URI action, and Next chains further
        /// actions.
        /// </summary>
        public static class ActionDictionary
        {
            public const string S = "/S";
            public const string URI = "/URI";
            public const string Next = "/Next";
        }
        public static class AppearanceDictionary
        {
            public const string N = "/N";
        }
        public static class FieldDictionary
        {
            public const string FT = "/FT";
            public const string V = "/V";
            public const string DA = "/DA";
            public const string Kids = "/Kids";
        }
        /// <summary>
        /// Fields lists the root form fields and SigFlags holds the signature flags, while DR and
        /// DA give form-wide default resources and appearance.
        /// </summary>
        public static class InteractiveFormDictionary
        {
            public const string Fields = "/Fields";
            public const string SigFlags = "/SigFlags";
            public const string DR = "/DR";
            public const string DA = "/DA";
        }
        public static class PageDictionary
        {
            public const string Parent = "/Parent";
            public const string Resources = "/Resources";
            public const string Contents = "/Contents";
        }
        public static class SignatureDictionary
        {
            public const string Type = "/Type";
            public const string Filter = "/Filter";
            public const string Name = "/Name";
            public const string M = "/M";
        }
        public static class WidgetAnnotationDictionary
        {
            public const string Rect = "/Rect";
            public const string AP = "/AP";
            public const string P = "/P";
        }
    }
}
