/*
 * Converts an uploaded file to PDF where it can, recursing into ZIP archives and rebuilding them
 * with each entry converted, while collecting the issues met along the way. The public Convert
 * starts a fresh resource root and issue list, then a depth-tracking Convert dispatches on the
 * extension: PDFs pass through, archives go to ConvertZip, supported documents to ConvertDocument
 * and the rest to UnsupportedFile. ConvertZip calls back into Convert for each entry with depth
 * plus one, so every level appends to the same list under its own resource path. Caught failures
 * hand back the original bytes and name, with an issue recorded.
 */
using Lornetec.Docx.Common;
using Lornetec.Sweeper.Engine.Cleaners;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lornetec.Sweeper.Engine
{
    public static class PdfConversionEngine
    {
        static readonly ILog log = LogManager.GetLogger(typeof(PdfConversionEngine));

        public static (Stream, FileName, List<IssueItem>) Convert(
            IDocumentToPdfConverter converter,
            IPasswordResolver passwords,
            IProgress<EngineProgress>? progress,
            FilePath path,
            Stream source
        )
        {
            // A fresh root per call keeps issue paths relative to this upload; each nested level
            // extends the path by one segment.
            var root = new ResourceRoot();
            var entries = new List<IssueItem>();

            // Convert => document may result in 0-N IssueReports
            var (converted, convertedPath) = Convert(converter, passwords, progress, root, path, source, entries);

            return (converted, convertedPath, entries);
        }

        private static (Stream, FileName) Convert(
            IDocumentToPdfConverter converter,
            IPasswordResolver passwords,
            IProgress<EngineProgress>? progress,
            ResourcePath root,
            FilePath path,
            Stream source,
            List<IssueItem> entries
        )
        {
            return Convert(converter, passwords, progress, root, path, source, entries, 0);
        }

        private static (Stream, FileName) Convert(
            IDocumentToPdfConverter converter,
            IPasswordResolver passwords,
            IProgress<EngineProgress>? progress,
            ResourcePath root,
            FilePath path,
            Stream source,
            List<IssueItem> entries,
            int depth
        )
        {
            // Any issues from converting this document will be added to the current directory's root node.
            var resource = root.Extend(ResourceId.From(path));

            // The copy outlives the source: ConvertZip disposes each entry's input stream right
            // after this returns, and the failure paths rewind the copy to 0 to hand back the
            // original bytes.
            var memory = source.ToMemoryStream();

            switch (path.Extension)
            {
                // Files can be passed through using the same path, since no converting
                // or recursion occurred there's no progress to report.
                case FileExtension.Pdf:
                    return (memory, path.Name);

                case FileExtension.Zip:
                    // Top-level files are depth 0 and each archive level adds one, so an archive
                    // nested ten levels inside the upload is returned unopened, under its own
                    // name, with an EngineFailure.
                    if (depth >= BundleOptions.DefaultMaxZipDepth)
                    {
                        entries.Add(new IssueItem(
                            resource,
                            new Issue.EngineFailure("Archive nesting exceeds the maximum depth")
                        ));

                        memory.Position = 0;

                        return (memory, path.Name);
                    }

                    try
                    {
                        return ConvertZip(
                            converter,
                            passwords,
                            progress,
                            resource,
                            path,
                            memory,
                            entries,
                            depth
                        );
                    }
                    catch (Exception e)
                    {
                        log.Error($"Archive conversion failed for {path}", e);

                        // Password failures are mapped as the zip cleaner maps them; any other
                        // failure is an engine failure.
                        Issue issue = e is ZipException zipException && ZipCleaner.TryMapZipException(zipException, out var passwordIssue)
                            ? passwordIssue
                            : new Issue.EngineFailure(e.Message);

                        entries.Add(new IssueItem(resource, issue));

                        // A corrupt or unreadable archive keeps its original bytes and name.
                        memory.Position = 0;

                        return (memory, path.Name);
                    }
                default:
                    if (converter.IsSupported(path.Extension))
                    {
                        return ConvertDocument(
                            converter,
                            passwords,
                            resource,
                            path,
                            memory,
                            entries
                        );
                    }
                    else
                    {
                        return UnsupportedFile(
                            resource,
                            path,
                            memory,
                            entries
                        );
                    }
            }
        }

        /// <summary>
        /// Records that no conversion exists for the extension and returns the copied bytes
        /// rewound, under the unchanged name.
        /// </summary>
        private static (Stream, FileName) UnsupportedFile(
            ResourcePath resource,
            FilePath path,
            Stream source,
            List<IssueItem> entries
        )
        {
            entries.Add(new IssueItem(
                resource,
                new Issue.UnsupportedFile()
            ));

            source.Position = 0;

            return (source, path.Name);
        }

        private static (Stream, FileName) ConvertDocument(
            IDocumentToPdfConverter converter,
            IPasswordResolver passwords,
            ResourceNode resource,
            FilePath path,
            Stream source,
            List<IssueItem> entries
        )
        {
            // If any conversion issues occur, they will be added directly as Report items to this resource.
            var password = passwords.GetPassword(resource);

            try
            {
                var converted = converter.Convert(path.Extension, source, password);
                // Only the extension changes, so report.docx becomes report.pdf.
                var fileName = path.Name.WithExtension(FileExtension.Pdf);

                return (converted, fileName);
            }
            catch (Exception e)
            {
                log.Error($"Conversion failed for {path}", e);

                // A missing password and a wrong one are told apart: InvalidPasswordException with
                // no password asks for one, while with a password it reports that password
                // invalid.
                Issue issue = e switch
                {
                    InvalidPasswordException when password == null
                        => new Issue.PasswordRequired(),
                    InvalidPasswordException
                        => new Issue.PasswordInvalid(),
                    _
                        => new Issue.EngineFailure(e.Message),
                };

                entries.Add(new IssueItem(resource, issue));

                // If convert fails for any reason, attempt to use the original file
                source.Position = 0;

                return (source, path.Name);
            }
        }

        private static (Stream, FileName) ConvertZip(
            IDocumentToPdfConverter converter,
            IPasswordResolver passwords,
            IProgress<EngineProgress>? progress,
            ResourceNode resource,
            FilePath path,
            Stream source,
            List<IssueItem> entries
        )
        {
            return ConvertZip(converter, passwords, progress, resource, path, source, entries, 0);
        }

        private static (Stream, FileName) ConvertZip(
            IDocumentToPdfConverter converter,
            IPasswordResolver passwords,
            IProgress<EngineProgress>? progress,
            ResourceNode resource,
            FilePath path,
            Stream source,
            List<IssueItem> entries,
            int depth
        )
        {
            byte[] buffer = new byte[4096];

            // One password per archive, used both to read its entries and to encrypt the rebuilt
            // archive.
            var password = passwords.GetPassword(resource);

            // The rebuilt archive is written here; IsStreamOwner is false so disposing the
            // ZipOutputStream leaves this stream open to be returned.
            var memory = new MemoryStream();

            using ZipOutputStream output = new(memory)
            {
                IsStreamOwner = false,
            };

            output.SetLevel(5); //https://github.com/icsharpcode/SharpZipLib/wiki/Zip-Samples#-creating-a-zip-file

            // leaveOpen keeps the copied source open when the ZipFile is disposed.
            using var zip = new ZipFile(source, leaveOpen: true);

            if (password is not null)
            {
                zip.Password = password;
                output.Password = password;
            }

            // Only file entries are rebuilt; directory entries are not written, so folders remain
            // only as path prefixes of the files inside them.
            var files = zip
                        .Entries()
                        .Where(e => e.IsFile)
                        .ToList();

            var total = files.Count;

            var conversions = new List<ExportTarget>();
            var conversionBuffers = new List<Stream>();

            foreach (var (entry, index) in files.SelectWithIndex())
            {
                var name = (FilePath) entry.Name;
                // Progress counts only this archive's files, 1-based and reported before each
                // entry converts; a nested archive reports its own 1..n sequence in between.
                progress?.Report(new(index + 1, total, (string) name));

                using var entryStream = zip.GetInputStream(entry);

                // Entries recurse through the depth-aware Convert under this archive's resource,
                // so nested issues land in the shared list beneath the archive's path.
                var (bufferStream, bufferName) = Convert(
                    converter,
                    passwords,
                    progress,
                    resource,
                    name,
                    entryStream,
                    entries,
                    depth + 1
                );

                // Converted streams are held until every entry is done, because export names are
                // resolved over the whole set.
                conversions.Add(new(name, bufferName));
                conversionBuffers.Add(bufferStream);
            }

            // Given the complete list at once, the resolver sees clashes such as report.docx and
            // report.pdf, which both yield report.pdf.
            var conversionTargets = UniqueFileNameResolver.ResolveExportDirectoryTargets(conversions);

            try
            {
                // ZipThree pairs by position, so the targets must come back in the same order and
                // count as the conversions.
                foreach (var (conversionTarget, conversionEntry, conversionBuffer) in conversionTargets.ZipThree(files, conversionBuffers))
                {
                    // Each rebuilt entry keeps the original's timestamp and encryption settings;
                    // its name is built from the entry's source path with the resolved export
                    // name.
                    output.PutNextEntry(new ZipEntry((string)conversionTarget.Source.WithFileName(conversionTarget.ExportName))
                    {
                        DateTime = conversionEntry.DateTime,
                        IsCrypted = conversionEntry.IsCrypted,
                        AESKeySize = conversionEntry.AESKeySize,
                    });

                    StreamUtils.Copy(conversionBuffer, output, buffer);
                    // Disposed as soon as copied to release memory; the finally block disposes
                    // every buffer again in case writing stopped part way.
                    conversionBuffer.Dispose();

                    output.CloseEntry();
                }
            }
            finally
            {
                // Dispose all entry streams
                foreach (var conversionBuffer in conversionBuffers)
                {
                    conversionBuffer.Dispose();
                }
            }

            // Finish writes the central directory without closing the memory stream, which is then
            // rewound and returned under the archive's own name.
            output.Finish();

            memory.Position = 0;

            return (memory, path.Name);
        }
    }
}
