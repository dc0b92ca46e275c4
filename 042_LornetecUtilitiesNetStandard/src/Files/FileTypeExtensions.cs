/*
 * Classifies files by type from their extension alone, never by reading their contents. Each
 * predicate is implemented once on FileExtension, either as an equality test or as a linear search
 * of a static array. The FileName overloads read Extension, the FilePath overloads go through
 * Name, and the string overloads convert to FilePath first, so every route ends at the same check.
 * Because enum aliases share values, FileExtension.Excel and WordDocx pass the same tests as Xlsx
 * and Docx.
 */
using System.Linq;

namespace Lornetec.Utilities.NetStandard.Files
{
    /// <summary>
    /// File-type predicates. Each one is defined on <see cref="FileExtension"/>; the
    /// <see cref="FileName"/> and <see cref="FilePath"/> overloads use their extension.
    /// </summary>
    public static class FileTypeExtensions
    {
        /// <summary>
        /// The next two arrays are built from this one by chained Concat calls, and static fields
        /// initialize in text order. This one must stay above HandledByWord, and HandledByWord
        /// above ConvertableToWord; if they were reordered, Concat would get null and the type
        /// initializer would throw.
        /// </summary>
        private static readonly FileExtension[] WordDocuments =
            { FileExtension.Docx, FileExtension.Doc, FileExtension.Docm, FileExtension.Dot, FileExtension.Dotx };

        // Formats Word opens as documents of its own.
        private static readonly FileExtension[] HandledByWord =
            WordDocuments.Concat(new[] { FileExtension.Rtf, FileExtension.Odt }).ToArray();

        // Formats Word can import and save as a Word document.
        private static readonly FileExtension[] ConvertableToWord =
            HandledByWord.Concat(new[]
            {
                FileExtension.Txt, FileExtension.Html, FileExtension.Htm, FileExtension.XHtml,
                FileExtension.Mht, FileExtension.Mhtml,
            }).ToArray();

        /// <summary>
        /// Includes Xlsb, which is left out of OoxmlFiles below, so a .xlsb name passes
        /// IsExcelWorkbook and IsOfficeFile but fails IsOoxmlFile.
        /// </summary>
        private static readonly FileExtension[] ExcelWorkbooks =
            { FileExtension.Xlsx, FileExtension.Xls, FileExtension.Xlsm, FileExtension.Xlsb, FileExtension.Xltx };

        private static readonly FileExtension[] PowerPointPresentations =
            { FileExtension.Pptx, FileExtension.Ppt, FileExtension.Pptm, FileExtension.Ppsx, FileExtension.Potx };

        /// <summary>
        /// Mht and Mhtml are not listed here, so they fail IsHtml although they pass
        /// IsConvertableToWord.
        /// </summary>
        private static readonly FileExtension[] HtmlFiles =
            { FileExtension.Html, FileExtension.Htm, FileExtension.XHtml };

        /// <summary>
        /// Only the listed values count, so legacy Doc, Xls and Ppt, the Dot template, Xlsb, Rtf
        /// and Odt all fail IsOoxmlFile.
        /// </summary>
        private static readonly FileExtension[] OoxmlFiles =
        {
            FileExtension.Docx, FileExtension.Docm, FileExtension.Dotx,
            FileExtension.Xlsx, FileExtension.Xlsm, FileExtension.Xltx,
            FileExtension.Pptx, FileExtension.Pptm, FileExtension.Ppsx, FileExtension.Potx,
        };

        /// <summary>
        /// Matches Docx alone, so a .docm or .doc name is false here while IsWordDocument is true
        /// for it.
        /// </summary>
        public static bool IsDocx(this FileExtension extension) => extension == FileExtension.Docx;

        public static bool IsPdf(this FileExtension extension) => extension == FileExtension.Pdf;

        public static bool IsHtml(this FileExtension extension) => HtmlFiles.Contains(extension);

        public static bool IsPlainText(this FileExtension extension) => extension == FileExtension.Txt;

        public static bool IsWordDocument(this FileExtension extension) => WordDocuments.Contains(extension);

        public static bool IsHandledByWord(this FileExtension extension) => HandledByWord.Contains(extension);

        public static bool IsConvertableToWord(this FileExtension extension) => ConvertableToWord.Contains(extension);

        public static bool IsExcelWorkbook(this FileExtension extension) => ExcelWorkbooks.Contains(extension);

        /// <summary>An Excel range selection is saved as SpreadsheetML (XML Spreadsheet 2003).</summary>
        public static bool HasExcelRangeSelectionExtension(this FileExtension extension) => extension == FileExtension.Xml;

        public static bool IsPowerPointPresentation(this FileExtension extension) => PowerPointPresentations.Contains(extension);

        /// <summary>
        /// Union of the three array groups only. Rtf and Odt are only in HandledByWord, and Csv and
        /// Pdf are in none of these groups, so all four fail this test.
        /// </summary>
        public static bool IsOfficeFile(this FileExtension extension)
            => extension.IsWordDocument() || extension.IsExcelWorkbook() || extension.IsPowerPointPresentation();

        public static bool IsOoxmlFile(this FileExtension extension) => OoxmlFiles.Contains(extension);

        /// <summary>
        /// The extension comes from FileName's split at the last dot. "a.b.docx" counts as Docx,
        /// while ".docx" has its only dot at index 0, so it has no extension and is false for every
        /// predicate.
        /// </summary>
        public static bool IsDocx(this FileName name) => name.Extension.IsDocx();

        public static bool IsPdf(this FileName name) => name.Extension.IsPdf();

        public static bool IsHtml(this FileName name) => name.Extension.IsHtml();

        public static bool IsPlainText(this FileName name) => name.Extension.IsPlainText();

        public static bool IsWordDocument(this FileName name) => name.Extension.IsWordDocument();

        public static bool IsHandledByWord(this FileName name) => name.Extension.IsHandledByWord();

        public static bool IsConvertableToWord(this FileName name) => name.Extension.IsConvertableToWord();

        public static bool IsExcelWorkbook(this FileName name) => name.Extension.IsExcelWorkbook();

        public static bool HasExcelRangeSelectionExtension(this FileName name) => name.Extension.HasExcelRangeSelectionExtension();

        public static bool IsPowerPointPresentation(this FileName name) => name.Extension.IsPowerPointPresentation();

        public static bool IsOfficeFile(this FileName name) => name.Extension.IsOfficeFile();

        public static bool IsOoxmlFile(this FileName name) => name.Extension.IsOoxmlFile();

        /// <summary>
        /// FilePath.Extension parses only the name after the last separator and matches it ignoring
        /// case: "out/Report.PDF" gives "PDF", which maps to Pdf, so IsPdf is true.
        /// </summary>
        public static bool IsDocx(this FilePath path) => path.Extension.IsDocx();

        public static bool IsPdf(this FilePath path) => path.Extension.IsPdf();

        public static bool IsHtml(this FilePath path) => path.Extension.IsHtml();

        public static bool IsPlainText(this FilePath path) => path.Extension.IsPlainText();

        public static bool IsWordDocument(this FilePath path) => path.Extension.IsWordDocument();

        public static bool IsHandledByWord(this FilePath path) => path.Extension.IsHandledByWord();

        public static bool IsConvertableToWord(this FilePath path) => path.Extension.IsConvertableToWord();

        public static bool IsExcelWorkbook(this FilePath path) => path.Extension.IsExcelWorkbook();

        public static bool HasExcelRangeSelectionExtension(this FilePath path) => path.Extension.HasExcelRangeSelectionExtension();

        public static bool IsPowerPointPresentation(this FilePath path) => path.Extension.IsPowerPointPresentation();

        public static bool IsOfficeFile(this FilePath path) => path.Extension.IsOfficeFile();

        public static bool IsOoxmlFile(this FilePath path) => path.Extension.IsOoxmlFile();

        /// <summary>
        /// The cast uses FilePath's implicit conversion. A null string becomes a null FilePath, and
        /// reading its Extension then throws NullReferenceException. An empty string gives
        /// extension None, so every predicate returns false.
        /// </summary>
        public static bool IsDocx(this string path) => ((FilePath)path).IsDocx();

        public static bool IsPdf(this string path) => ((FilePath)path).IsPdf();

        public static bool IsHtml(this string path) => ((FilePath)path).IsHtml();

        public static bool IsPlainText(this string path) => ((FilePath)path).IsPlainText();

        public static bool IsWordDocument(this string path) => ((FilePath)path).IsWordDocument();

        public static bool IsHandledByWord(this string path) => ((FilePath)path).IsHandledByWord();

        public static bool IsConvertableToWord(this string path) => ((FilePath)path).IsConvertableToWord();

        public static bool IsExcelWorkbook(this string path) => ((FilePath)path).IsExcelWorkbook();

        public static bool HasExcelRangeSelectionExtension(this string path) => ((FilePath)path).HasExcelRangeSelectionExtension();

        public static bool IsPowerPointPresentation(this string path) => ((FilePath)path).IsPowerPointPresentation();

        public static bool IsOfficeFile(this string path) => ((FilePath)path).IsOfficeFile();

        public static bool IsOoxmlFile(this string path) => ((FilePath)path).IsOoxmlFile();

        /// <summary>
        /// Like IsDocx, these test one exact value, so IsXlsx is false for the .xls and .xlsm names
        /// that IsExcelWorkbook accepts.
        /// </summary>
        public static bool IsXlsx(this FileExtension extension) => extension == FileExtension.Xlsx;

        public static bool IsOdt(this FileExtension extension) => extension == FileExtension.Odt;

        public static bool IsXlsx(this FilePath path) => path.Extension.IsXlsx();

        public static bool IsOdt(this FilePath path) => path.Extension.IsOdt();

        /// <summary>
        /// These three names only forward to the predicates above, so they always agree with them.
        /// </summary>
        public static bool IsExcelWorkbookExtension(this FileExtension extension) => extension.IsExcelWorkbook();

        public static bool IsPowerPointExtension(this FileExtension extension) => extension.IsPowerPointPresentation();

        /// <summary>
        /// Any .xml name passes this, whatever the file holds, since only the extension is
        /// compared.
        /// </summary>
        public static bool IsExcelRangeSelectionExtension(this FileExtension extension) => extension.HasExcelRangeSelectionExtension();

        /// <summary>Types that can be compared: anything Word can open or import, workbooks (and range selections), presentations and PDF.</summary>
        public static bool IsSupportedExtension(this FileExtension extension)
            => extension.IsConvertableToWord()
               || extension.IsExcelWorkbook()
               || extension.HasExcelRangeSelectionExtension()
               || extension.IsPowerPointPresentation()
               || extension.IsPdf();
    }
}
