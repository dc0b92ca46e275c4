/*
 * Extension predicates that sort FileExtension values by the processing each supports: redline,
 * track changes, PDF conversion and DOCX conversion. Each enum predicate is a fixed switch that
 * returns false for any value not listed. The FilePath overloads forward the path's Extension to
 * the matching enum predicate.
 */
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
// ReSharper disable InconsistentNaming

namespace Lornetec.CompareTool.ComparisonInputValidation
{
    public static class RedlineFileExtensions
    {
        /// <summary>
        /// The redline set covers Word, Excel, RTF, plain text, the HTML and MHT variants, and
        /// AsciiDoc. No PowerPoint value is in it.
        /// </summary>
        public static bool IsRedlineExtension(this FileExtension ext)
        {
            switch (ext)
            {
                case FileExtension.Docx:
                case FileExtension.Doc:
                case FileExtension.Excel:
                case FileExtension.Excel_Macro_Enabled:
                case FileExtension.Excel_Legacy:
                case FileExtension.Rtf:
                case FileExtension.Txt:
                case FileExtension.Html:
                case FileExtension.HtmlFile:
                case FileExtension.XHtml:
                case FileExtension.Mht:
                case FileExtension.Mhtml:
                case FileExtension.AsciiDoc:
                    return true;
                default: return false;
            }
        }

        /// <summary>
        /// Widens the redline set with every value that IsPowerPointExtension accepts.
        /// </summary>
        public static bool IsTrackChangesExtension(this FileExtension ext)
        {
            return ext.IsRedlineExtension() || ext.IsPowerPointExtension();
        }

        /// <summary>
        /// Matches the redline set plus the three PowerPoint values.
        /// </summary>
        public static bool IsConvertibleToPdf(this FileExtension ext)
        {
            switch (ext)
            {
                case FileExtension.Docx:
                case FileExtension.Doc:
                case FileExtension.Excel:
                case FileExtension.Excel_Macro_Enabled:
                case FileExtension.Excel_Legacy:
                case FileExtension.Rtf:
                case FileExtension.Txt:
                case FileExtension.Html:
                case FileExtension.HtmlFile:
                case FileExtension.XHtml:
                case FileExtension.Mht:
                case FileExtension.Mhtml:
                case FileExtension.PowerPoint:
                case FileExtension.PowerPoint_Macro_Enabled:
                case FileExtension.PowerPoint_Legacy:
                case FileExtension.AsciiDoc:
                    return true;
                default: return false;
            }
        }

        /// <summary>
        /// A narrower set than the redline set: Excel and MHT/MHTML are left out, so an .xlsx
        /// returns false here but true for PDF conversion.
        /// </summary>
        public static bool IsConvertibleToDocx(this FileExtension ext)
        {
            switch (ext)
            {
                case FileExtension.Docx:
                case FileExtension.Doc:
                case FileExtension.Txt:
                case FileExtension.Rtf:
                case FileExtension.Html:
                case FileExtension.HtmlFile:
                case FileExtension.XHtml:
                case FileExtension.AsciiDoc:
                    return true;
                default: return false;
            }
        }

        // extension method for FilePath
        public static bool HasRedlineExtension(this FilePath filePath)
        {
            return IsRedlineExtension(filePath.Extension);
        }

        public static bool HasTrackChangesExtension(this FilePath filePath)
        {
            return IsTrackChangesExtension(filePath.Extension);
        }

        public static bool IsConvertibleToPdf(this FilePath filePath)
        {
            // The argument is a FileExtension, so overload resolution picks the enum version and
            // this method does not call itself.
            return IsConvertibleToPdf(filePath.Extension);
        }
        public static bool IsConvertibleToDocx(this FilePath filePath)
        {
            return IsConvertibleToDocx(filePath.Extension);
        }
    }
}
