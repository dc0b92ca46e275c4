/*
 * Builds string-valued metadata dictionaries keyed by MetadataKey from three sources: a loaded
 * PDFium document, the core and extended property parts of a Word package, and the file on disk.
 * The PDF and file readers catch any exception, log it and fall back to an empty or unchanged
 * dictionary, while the Word reader avoids exceptions through null-conditional lookups.
 * AppendFileMetadata is an extension method meant to be chained after either document reader,
 * combining its result with owner, size and extension read from the file system.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using Lornetec.CompareRunner.Messages;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using XNames = Lornetec.Docx.Schema.XNames;
using Lornetec.PDF.PDFium;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareRunner.PDFCompare
{
    /// <summary>
    /// Inspects a document and pulls out its metadata as a dictionary keyed by <see cref="MetadataKey"/>.
    /// </summary>
    internal static class MetadataReader
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(MetadataReader));

        /// <summary>
        /// Attempts to inspect a PDF document and pull out its metadata
        /// </summary>
        /// <param name="pdfDocument">A <see cref="PDFiumDocument"/></param>
        /// <returns>A metadata dictionary - otherwise an empty dictionary</returns>
        public static Dictionary<MetadataKey, string> GetPdfMetadata(PDFiumDocument pdfDocument)
        {
            try
            {
                // Values that are absent in the PDF, such as a null Author or Title, are stored as
                // null. A missing date becomes an empty string. Dates and page count use the
                // invariant culture, so the text does not depend on the machine's locale.
                var metadata = new Dictionary<MetadataKey, string>
                {
                    { MetadataKey.Author, pdfDocument.Metadata.Author },
                    { MetadataKey.Title, pdfDocument.Metadata.Title },
                    { MetadataKey.LastModified, pdfDocument.Metadata.LastModified?.ToString(CultureInfo.InvariantCulture) ?? string.Empty},
                    { MetadataKey.Created, pdfDocument.Metadata.Created?.ToString(CultureInfo.InvariantCulture) ?? string.Empty},
                    { MetadataKey.PageCount, pdfDocument.Pages.Count.ToString(CultureInfo.InvariantCulture) },
                    { MetadataKey.FileExtension, FileExtension.Pdf.ToString() }
                };

                return metadata;
            }
            catch (Exception e)
            {
                // A failure while reading any property discards every entry already read, and the
                // caller receives the empty dictionary below.
                Log.Error($"Something went wrong while trying to save metadata.", e);
            }

            return new Dictionary<MetadataKey, string>();
        }

        /// <summary>
        /// Pulls out metadata for a Word document
        /// </summary>
        /// <param name="document">An <see cref="IReadOnlyDocxDocument"/> instance</param>
        /// <returns>A metadata dictionary</returns>
        public static Dictionary<MetadataKey, string> GetDocxMetadata(IReadOnlyDocxDocument document)
        {
            // Either property part, or its XML root, may be missing. The null-conditional chain
            // then yields null for that value instead of throwing.
            var coreProperties = document.CoreProperties;
            // Descendants searches the whole part, so only the first matching element counts and
            // any duplicates are ignored.
            var author = coreProperties?.XRoot?.Descendants(XNames.DC.creator).FirstOrDefault()?.Value;
            var lastAuthor = coreProperties?.XRoot?.Descendants(XNames.CP.lastModifiedBy).FirstOrDefault()?.Value;
            var docProperties = document.ExtendedProperties;
            var numberOfWords = docProperties?.XRoot?.Descendants(XNames.EP.Words).FirstOrDefault()?.Value;
            // Page and word counts are the values stored in the package's extended properties, not
            // counts computed from the content.
            var numberOfPages = docProperties?.XRoot?.Descendants(XNames.EP.Pages).FirstOrDefault()?.Value;
            return new Dictionary<MetadataKey, string>
            {
                { MetadataKey.Author, author },
                { MetadataKey.LastAuthor, lastAuthor },
                { MetadataKey.NumberOfWords, numberOfWords },
                { MetadataKey.PageCount, numberOfPages },
                { MetadataKey.FileExtension, FileExtension.Docx.ToString() }
            };
        }

        /// <summary>
        /// Merges the provided file metadata into the metadata dictionary
        /// </summary>
        /// <param name="metadata">The existing metadata dictionary to append to</param>
        /// <param name="filePath">The path to the file on disk</param>
        /// <returns>A merged metadata dictionary containing both the input metadata and the file metadata</returns>
        public static Dictionary<MetadataKey, string> AppendFileMetadata(this Dictionary<MetadataKey, string> metadata,
            FilePath filePath)
        {
            try
            {
                // Author and LastAuthor both receive the file owner, because the file system
                // records no separate last editor.
                var fileMetaData = new Dictionary<MetadataKey, string>
                {
                    { MetadataKey.Author, GetFileOwner(filePath) },
                    { MetadataKey.LastAuthor, GetFileOwner(filePath) },
                    { MetadataKey.FileSize, GetFileSizeInBytes(filePath).ToString(CultureInfo.InvariantCulture) },
                    { MetadataKey.FileExtension, filePath.Extension.ToString() }
                };

                // How conflicting keys from the two dictionaries are resolved is decided by Merge.
                return metadata.Merge(fileMetaData);
            }
            catch (Exception e)
            {
                Log.Error("Unable to read file metadata", e);
            }

            // On any failure the input dictionary is returned as it was, without file entries.
            return metadata;
        }

        /// <summary>
        /// A missing file yields 0 rather than an exception.
        /// </summary>
        private static long GetFileSizeInBytes(FilePath path)
        {
            long size = 0;
            if (File.Exists(path))
            {
                size = new FileInfo(path).Length;
            }

            return size;
        }

        /// <summary>
        /// Returns null when the file is missing, the owner cannot be mapped, or reading the access
        /// control fails.
        /// </summary>
        private static string GetFileOwner(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return null;
                }

                // Asking for an NTAccount translates the owner's security identifier into a
                // readable account name.
                var findNTAccountResult = new FileInfo(path).GetAccessControl()
                    .GetOwner(typeof(NTAccount));

                if (findNTAccountResult == null)
                {
                    return null;
                }

                var name = findNTAccountResult.Value;

                return name
                    .Split('\\')
                    .Last();
            }
            catch (Exception e)
            {
                Log.Error($"Failed to get file owner", e);
            }

            return null;
        }
    }
}
