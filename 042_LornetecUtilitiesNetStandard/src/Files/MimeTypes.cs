/*
 * Maps a file name to a MIME type through a fixed table keyed by extension, falling back to the
 * generic binary type. ForFileName takes the extension with Path.GetExtension, which keeps the
 * leading dot, so every key in the table carries the dot as well.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Lornetec.Utilities.NetStandard.Files
{
    /// <summary>
    /// MIME types of common document files, looked up by file extension.
    /// </summary>
    public static class MimeTypes
    {
        /// <summary>
        /// The type given to files whose extension is not known.
        /// </summary>
        public const string Default = "application/octet-stream";

        /// <summary>
        /// OrdinalIgnoreCase makes ".PDF" and ".Pdf" find the ".pdf" entry. The index-initializer
        /// form assigns through the indexer, so a key listed twice does not throw; the later value
        /// silently wins.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> ByExtension =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                [".pdf"] = "application/pdf",
                [".txt"] = "text/plain",
                [".csv"] = "text/csv",
                [".htm"] = "text/html",
                [".html"] = "text/html",
                [".xml"] = "application/xml",
                [".json"] = "application/json",
                [".rtf"] = "application/rtf",
                [".zip"] = "application/zip",
                [".doc"] = "application/msword",
                [".dot"] = "application/msword",
                [".docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
                [".docm"] = "application/vnd.ms-word.document.macroEnabled.12",
                [".dotx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.template",
                [".xls"] = "application/vnd.ms-excel",
                [".xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                [".xlsm"] = "application/vnd.ms-excel.sheet.macroEnabled.12",
                [".ppt"] = "application/vnd.ms-powerpoint",
                [".pptx"] = "application/vnd.openxmlformats-officedocument.presentationml.presentation",
                [".msg"] = "application/vnd.ms-outlook",
                [".eml"] = "message/rfc822",
                [".png"] = "image/png",
                [".jpg"] = "image/jpeg",
                [".jpeg"] = "image/jpeg",
                [".gif"] = "image/gif",
                [".bmp"] = "image/bmp",
                [".tif"] = "image/tiff",
                [".tiff"] = "image/tiff",
            };

        /// <summary>
        /// The MIME type for the file name's extension, or <see cref="Default"/> when the extension
        /// is missing or unknown.
        /// </summary>
        public static string ForFileName(string fileName)
        {
            // GetExtension returns the text from the last dot, so "Report.Final.DOCX" gives
            // ".DOCX", which maps to the Word document type. A name with no dot gives an empty
            // string, and a null name gives null.
            var extension = Path.GetExtension(fileName);
            // The null-or-empty check runs before the lookup because TryGetValue throws on a null
            // key. For example, "notes" gives "" and "a.xyz" gives an unlisted ".xyz", and both
            // return Default.
            return !string.IsNullOrEmpty(extension) && ByExtension.TryGetValue(extension, out var mime)
                ? mime
                : Default;
        }
    }
}
