using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Utilities.NetStandard.Files
{
    /// <summary>
    /// Maps <see cref="FileExtension"/> values to the text that follows the dot and back.
    /// Matching is case-insensitive ("PDF", "pdf" and "Pdf" all give <see cref="FileExtension.Pdf"/>).
    /// </summary>
    public static class FileExtensionText
    {
        private static readonly Dictionary<FileExtension, string> TextByExtension = BuildTexts();

        private static readonly Dictionary<string, FileExtension> ExtensionByText =
            TextByExtension.Where(p => p.Value.Length > 0)
                .ToDictionary(p => p.Value, p => p.Key, StringComparer.OrdinalIgnoreCase);

        private static Dictionary<FileExtension, string> BuildTexts()
        {
            var texts = new Dictionary<FileExtension, string>();
            foreach (FileExtension value in Enum.GetValues(typeof(FileExtension)))
            {
                if (texts.ContainsKey(value)) { continue; }
                // Canonical names are the extension itself; aliases share the canonical value.
                texts[value] = value.ToString().ToLowerInvariant();
            }
            texts[FileExtension.None] = "";
            texts[FileExtension.Unknown] = "";
            texts[FileExtension.Docx] = "docx";
            texts[FileExtension.Doc] = "doc";
            texts[FileExtension.Pdf] = "pdf";
            texts[FileExtension.Txt] = "txt";
            texts[FileExtension.Xlsx] = "xlsx";
            texts[FileExtension.Xls] = "xls";
            texts[FileExtension.Xlsm] = "xlsm";
            texts[FileExtension.Pptx] = "pptx";
            texts[FileExtension.Ppt] = "ppt";
            texts[FileExtension.Pptm] = "pptm";
            texts[FileExtension.Html] = "html";
            texts[FileExtension.Htm] = "htm";
            texts[FileExtension.Zip] = "zip";
            texts[FileExtension.Jpeg] = "jpeg";
            texts[FileExtension.Png] = "png";
            texts[FileExtension.Gif] = "gif";
            texts[FileExtension.Bmp] = "bmp";
            texts[FileExtension.Tiff] = "tiff";
            texts[FileExtension.Tif] = "tif";
            texts[FileExtension.Webp] = "webp";
            texts[FileExtension.AsciiDoc] = "adoc";
            texts[FileExtension.LORNETEC] = "lornetec";
            texts[FileExtension.sbb] = "sbb";
            texts[FileExtension.Markdown] = "md";
            return texts;
        }

        /// <summary>The extension text without the dot, e.g. "docx"; empty for None and Unknown.</summary>
        public static string ToExtensionString(this FileExtension extension)
        {
            return TextByExtension.TryGetValue(extension, out var text) ? text : "";
        }

        /// <summary>The extension text without the dot, e.g. "pdf".</summary>
        public static string Name(this FileExtension extension) => extension.ToExtensionString();

        /// <summary>The extension as written after a file name, with the dot (".pdf"); empty for None and Unknown.</summary>
        public static string ToRepr(this FileExtension extension)
        {
            var text = extension.ToExtensionString();
            return text.Length == 0 ? "" : "." + text;
        }

        /// <summary>
        /// Parses the text after the dot (a leading dot is allowed). Empty text gives None, text
        /// that names no known extension gives Unknown.
        /// </summary>
        public static FileExtension FromText(string text)
        {
            if (string.IsNullOrEmpty(text)) { return FileExtension.None; }
            text = text.TrimStart('.');
            if (text.Length == 0) { return FileExtension.None; }
            return ExtensionByText.TryGetValue(text, out var extension) ? extension : FileExtension.Unknown;
        }
    }
}
