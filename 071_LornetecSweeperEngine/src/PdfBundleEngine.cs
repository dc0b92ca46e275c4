/*
 * Merges a list of input files into one PDF, returned as a rewound stream with the given name and
 * a list of per-input issues. Bundle walks the inputs in order and hands each to ProcessInput,
 * which dispatches by extension. PDFs are appended directly, and zips are opened so their file
 * entries recurse back into ProcessInput. Formats the converter accepts are converted and then
 * take the PDF path, and anything else becomes a placeholder page. All paths share one output
 * document, one outline builder reached through BundleContainer, the open-source collection and
 * the issue list, where per-input failures are recorded instead of thrown. After every input is
 * appended, the index, page numbers and bookmark removal are applied in that order, and then the
 * document is saved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;
using Lornetec.Sweeper.Engine.Bundle;
using Lornetec.Sweeper.Engine.Cleaners;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using ICSharpCode.SharpZipLib.Zip;
using log4net;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.Files;
using IssueItem = Lornetec.Sweeper.Engine.Reports.IssueItem;
using FileName = Lornetec.Utilities.NetStandard.Files.FileName;

namespace Lornetec.Sweeper.Engine
{
    public static class PdfBundleEngine
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(PdfBundleEngine));

        /// <summary>
        /// Progress is reported once per top-level input, before it is processed, with a 1-based
        /// position: three inputs report 1/3, 2/3 and 3/3 no matter how many entries a zip holds.
        /// </summary>
        public static (Stream Stream, FileName Name, List<IssueItem> Issues) Bundle(
            IDocumentToPdfConverter converter,
            IPasswordResolver passwords,
            IProgress<EngineProgress>? progress,
            FileName outputName,
            IReadOnlyList<(FilePath Path, Stream Stream)> inputs,
            BundleOptions? options = null)
        {
            var issues = new List<IssueItem>();
            // A top-level input is depth 0 and each zip level adds one, so with the default 10 a
            // zip reached at depth 10 is refused.
            var maxZipDepth = options?.MaxZipDepth ?? 10;

            // Loaded sources are disposed only when Bundle exits, which is after output.Save has
            // run.
            using var openSources = new DisposableCollection<QPdfDoc>();
            using var output = QPdfDoc.CreateEmpty();

            var outlineBuilder = QPdfOutlineBuilder.ForDocument(output);
            outlineBuilder.SetOpenByDefault();
            // Both dedupers are created once and shared by every input's container, so whatever
            // they track carries across inputs instead of resetting per file.
            var topLevelDeduper = new TitleDeduper();
            var rootDeduper = new TitleDeduper();
            var resourceRoot = new ResourceRoot();

            // One landmark per top-level input that added pages, with a zero-based first page:
            // inputs adding 3, 0 and 2 pages give (a,0,3) and (c,3,2).
            var landmarks = new List<(string Title, int FirstOutputPage, int PageCount)>();

            for (int i = 0; i < inputs.Count; i++)
            {
                var (path, stream) = inputs[i];
                progress?.Report(new EngineProgress(i + 1, inputs.Count, path.Name.ToString()));
                var pagesBefore = output.PageCount;
                var container = new BundleContainer(outlineBuilder, topLevelDeduper, rootDeduper);
                // The input's position, formatted with the invariant culture, becomes the top of
                // its resource path, giving "0", "1" and so on.
                var resourceNode = resourceRoot.Extend(
                    new ResourceId(i.ToString(CultureInfo.InvariantCulture)));
                ProcessInput(container, output, openSources, converter, passwords,
                    resourceNode, path, stream, issues, 0, maxZipDepth);
                var pagesAfter = output.PageCount;
                // This counts every page the input produced, including pages from zip entries,
                // conversions and placeholders.
                var added = pagesAfter - pagesBefore;
                if (added > 0)
                    landmarks.Add((path.Name.ToString(), pagesBefore, added));
            }

            // Holds the number of index pages placed in front, used to offset page numbering; it
            // stays 0 when no index is made.
            int shift = 0;
            if (options?.IncludeIndex == true && landmarks.Count > 0)
            {
                // Page objects are captured before the index is prepended, so each entry keeps
                // pointing at its page even after those pages move back.
                var allPages = output.EnumeratePages().ToList();
                var entries = new List<BundleIndexEntry>(landmarks.Count);
                foreach (var (title, first, count) in landmarks)
                    entries.Add(new BundleIndexEntry(title, allPages[first], count));
                var generator = options?.IndexGenerator
                    ?? new QpdfCourierBundleIndexGenerator();
                // The Index bookmark is added at page 0 only when the generator reports that it
                // actually added pages.
                shift = generator.PrependIndex(output, entries);
                if (shift > 0)
                    outlineBuilder.PrependChild(
                        "Index", pageIndex: 0);
            }

            if (options is not null && options.IncludePageNumbers)
            {
                // Page numbers are stamped after the index exists, and the index page count is
                // passed along with the options' format and alignment.
                PageNumberStamp.Apply(
                    output, shift, options.PageNumberFormat, options.PageNumberAlignment);
            }

            // Bookmarks are kept when options is null; they are removed only when options
            // explicitly turn them off, together with /PageMode.
            if (options is not null && !options.IncludeBookmarks)
            {
                output.Root.RemoveKey("/Outlines");
                output.Root.RemoveKey("/PageMode");
            }

            // Return a MemoryStream; the caller disposes it.
            var resultStream = new MemoryStream();
            output.Save(resultStream);
            // The stream is rewound so the caller reads the saved PDF from the start.
            resultStream.Position = 0;
            return (resultStream, outputName, issues);
        }

        /// <summary>
        /// Shared entry for both top-level inputs and zip entries; depth counts zip nesting and is
        /// only checked in ProcessZipInput.
        /// </summary>
        private static void ProcessInput(
            BundleContainer c,
            QPdfDoc output,
            DisposableCollection<QPdfDoc> openSources,
            IDocumentToPdfConverter converter,
            IPasswordResolver passwords,
            ResourcePath resourcePath,
            FilePath path,
            Stream stream,
            List<IssueItem> issues,
            int depth,
            int maxDepth)
        {
            // The node extends the given path with this file's id, so a zip entry's node sits
            // beneath its archive's node.
            var node = resourcePath.Extend(ResourceId.From(path));

            // Normalise to a seekable MemoryStream so every downstream caller
            // can reset Position before reading, regardless of input type.
            var seekable = NormaliseToMemoryStream(stream);

            switch (path.Extension)
            {
                case FileExtension.PDF:
                    ProcessPdfInput(c, output, openSources, passwords,
                        node, path, seekable, issues);
                    break;

                case FileExtension.Zip:
                    ProcessZipInput(c, output, openSources, converter, passwords,
                        node, path, seekable, issues, depth, maxDepth);
                    break;

                default:
                    if (converter.IsSupported(path.Extension))
                        ProcessConvertibleInput(c, output, openSources, converter, passwords,
                            node, path, seekable, issues);
                    else
                        ProcessUnsupportedInput(c, output, node, path, seekable, issues);
                    break;
            }
        }

        private static void ProcessPdfInput(
            BundleContainer c,
            QPdfDoc output,
            DisposableCollection<QPdfDoc> openSources,
            IPasswordResolver passwords,
            ResourceNode node,
            FilePath path,
            Stream stream,
            List<IssueItem> issues)
        {
            // The password is looked up by resource node and may be null; MapLoadError uses that
            // null to tell a missing password from a wrong one.
            var password = passwords.GetPassword(node);
            QPdfDoc source;

            try
            {
                source = QPdfDoc.Load(stream, password, path.Name.ToString());
            }
            catch (Exception ex)
            {
                Log.Error($"PDF load failed for {path}", ex);
                issues.Add(new IssueItem(node, MapLoadError(ex, password)));
                return;
            }

            // Only sources that loaded are tracked; a failed load returns before this point.
            openSources.Add(source);

            // Record offset BEFORE append so we can map indices afterwards.
            var offset = output.PageCount;

            // Map each source page id to the index its copy gets in the output.
            var sourceToOutput = new Dictionary<QPdfObjectId, int>();
            // The map is built before appending: with 5 pages already in the output and a 3-page
            // source, the source pages map to 5, 6 and 7.
            var sourcePages = source.EnumeratePages().ToList();
            for (int i = 0; i < sourcePages.Count; i++)
            {
                sourceToOutput[sourcePages[i].GetHandle().GetId()] = offset + i;
            }

            try
            {
                output.AppendPagesFrom(source);
            }
            catch (Exception ex)
            {
                Log.Error($"Page append failed for {path}", ex);
                // On append failure the source stays in openSources, and no outline entry or
                // attachments are added for it.
                issues.Add(new IssueItem(node,
                    new Issue.EngineFailure(ex.Message)));
                return;
            }

            var appendedCount = sourcePages.Count;
            // An empty source gets an outline entry with no target, and its bookmarks and
            // attachments are not copied.
            if (appendedCount == 0)
            {
                // Keep the file in the outline, without a target page.
                c.AddChild(path.Name.ToString(), pageIndex: null);
                return;
            }

            var fileEntry = c.AddChild(path.Name.ToString(), pageIndex: offset);

            var unresolved = new List<string>();
            // Source bookmarks are placed beneath the file's entry using the page map; titles
            // whose target page cannot be mapped land in unresolved and are only logged.
            QPdfOutlineCopier.CopySourceOutlinesUnder(
                fileEntry, source, sourceToOutput, unresolved);

            foreach (var title in unresolved)
            {
                Log.Info($"Bookmark dropped (destination not preserved) in {path}: {title}");
            }

            CopyEmbeddedSourceAttachments(c, output, source, node, issues);
        }

        // Forward the source's embedded files to the output, skipping those
        // whose stream is already referenced by a page's file attachment.
        private static void CopyEmbeddedSourceAttachments(
            BundleContainer c,
            QPdfDoc output,
            QPdfDoc source,
            ResourceNode node,
            List<IssueItem> issues)
        {
            var forwarded = new HashSet<QPdfObjectId>(
                source.EnumeratePages().SelectMany(p => p.FileAttachmentStreamIds()));

            foreach (var (name, bytes, streamId) in source.EnumerateEmbeddedFiles())
            {
                if (forwarded.Contains(streamId)) continue;
                try
                {
                    // Names pass through the container so repeats across inputs get distinct
                    // names; a failure is logged and the loop moves on to the next file.
                    output.EmbedFile(c.UniqueAttachmentName(name), bytes);
                }
                catch (Exception ex)
                {
                    Log.Error(
                        $"Failed to forward source attachment '{name}'", ex);
                }
            }
        }

        private static void ProcessConvertibleInput(
            BundleContainer c,
            QPdfDoc output,
            DisposableCollection<QPdfDoc> openSources,
            IDocumentToPdfConverter converter,
            IPasswordResolver passwords,
            ResourceNode node,
            FilePath path,
            Stream stream,
            List<IssueItem> issues)
        {
            var password = passwords.GetPassword(node);
            Stream pdf;

            try
            {
                pdf = converter.Convert(path.Extension, stream, password);
            }
            catch (Exception ex)
            {
                Log.Error($"Conversion failed for {path}", ex);
                // A password exception becomes PasswordRequired when no password was supplied,
                // otherwise PasswordInvalid; any other error becomes EngineFailure.
                Issue issue = ex is Docx.Common.InvalidPasswordException
                    ? (password == null ? new Issue.PasswordRequired() : new Issue.PasswordInvalid())
                    : new Issue.EngineFailure(ex.Message);
                issues.Add(new IssueItem(node, issue));
                return;
            }

            try
            {
                // The converted stream may not be seekable; normalise again so
                // ProcessPdfInput can Load() from position 0.
                var pdfSeekable = NormaliseToMemoryStream(pdf);
                // The same node and path are reused, so the outline shows the original file name
                // and the password lookup hits the same node again.
                ProcessPdfInput(c, output, openSources, passwords, node, path, pdfSeekable, issues);
            }
            finally
            {
                // If the converter returned a MemoryStream, pdfSeekable is that same object and is
                // disposed here too, after ProcessPdfInput has finished with it.
                pdf.Dispose();
            }
        }

        private static void ProcessZipInput(
            BundleContainer c,
            QPdfDoc output,
            DisposableCollection<QPdfDoc> openSources,
            IDocumentToPdfConverter converter,
            IPasswordResolver passwords,
            ResourceNode node,
            FilePath path,
            Stream stream,
            List<IssueItem> issues,
            int depth,
            int maxDepth)
        {
            if (depth >= maxDepth)
            {
                issues.Add(new IssueItem(node,
                    new Issue.EngineFailure(
                        $"nested zip depth exceeded (max {maxDepth})")));
                return;
            }

            // The page count before any entry is read lets the folder entry target the archive's
            // first page afterwards.
            var folderStart = output.PageCount;
            // The folder entry starts without a target; child gives every entry an outline entry
            // nested beneath it.
            var folderNode = c.AddChild(path.Name.ToString(), pageIndex: null);
            var child = c.WithParent(folderNode);
            var password = passwords.GetPassword(node);
            ZipFile? zip = null;
            try
            {
                // The true argument is SharpZipLib's leaveOpen flag, so disposing the archive
                // leaves the normalised stream open.
                zip = new ZipFile(stream, true);

                if (password is not null) zip.Password = password;

                // Directory entries are dropped; only file entries are processed, in archive
                // order.
                var entries = zip.Entries()
                    .Where(e => e.IsFile)
                    .ToList();

                for (int i = 0; i < entries.Count; i++)
                {
                    var entry = entries[i];
                    // The entry name becomes the path, so the entry's own extension decides how it
                    // is handled, nested zips included.
                    var entryPath = (FilePath)entry.Name;
                    using var entryStream = zip.GetInputStream(entry);
                    // The zip's node is passed as the parent path, and depth rises by one for
                    // everything inside this archive.
                    ProcessInput(child, output, openSources, converter, passwords,
                        node, entryPath, entryStream, issues, depth + 1, maxDepth);
                }
            }
            catch (Exception ex)
            {
                // An archive that cannot be opened or read is reported; the pages of entries read
                // before the failure stay.
                Log.Error($"Zip read failed for {path}", ex);
                issues.Add(new IssueItem(node,
                    new Issue.EngineFailure(ex.Message)));
            }
            finally
            {
                (zip as IDisposable)?.Dispose();
            }

            // This runs even after a read failure: with folderStart 5 and four pages added, the
            // folder targets page 5; if no pages were added it stays untargeted.
            if (output.PageCount > folderStart)
                folderNode.SetTarget(folderStart);
        }

        private static void ProcessUnsupportedInput(
            BundleContainer c,
            QPdfDoc output,
            ResourceNode node,
            FilePath path,
            Stream stream,
            List<IssueItem> issues)
        {
            byte[] bytes;
            try
            {
                // The whole content is read from position 0 so it can be carried by the
                // placeholder page as an attachment.
                stream.Position = 0;
                using var ms = new MemoryStream();
                stream.CopyTo(ms);
                bytes = ms.ToArray();
            }
            catch (Exception ex)
            {
                Log.Error($"Read failed for placeholder {path}", ex);
                issues.Add(new IssueItem(node,
                    new Issue.EngineFailure(ex.Message)));
                return;
            }

            int pageIndex;
            try
            {
                // Append returns the index of the new placeholder page, and the outline entry
                // targets that index.
                pageIndex = PlaceholderPage.Append(
                    output, path.Name.ToString(), c.UniqueAttachmentName(path.Name.ToString()), bytes);
            }
            catch (Exception ex)
            {
                Log.Error($"Placeholder page failed for {path}", ex);
                issues.Add(new IssueItem(node,
                    new Issue.EngineFailure(ex.Message)));
                return;
            }

            c.AddChild(path.Name.ToString(), pageIndex: pageIndex);
            // UnsupportedFile is reported even though the placeholder page was added successfully.
            issues.Add(new IssueItem(node,
                new Issue.UnsupportedFile()));
        }

        /// <summary>
        /// Arms are tested in order: a password exception comes first, a QPdfException is a
        /// LoadFailure, and anything else is an EngineFailure.
        /// </summary>
        private static Issue MapLoadError(Exception ex, string? password) => ex switch
        {
            Docx.Common.InvalidPasswordException =>
                password == null
                    ? new Issue.PasswordRequired()
                    : new Issue.PasswordInvalid(),
            QPdfException =>
                new Issue.LoadFailure(ex.Message),
            _ =>
                new Issue.EngineFailure(ex.Message),
        };

        private static Stream NormaliseToMemoryStream(Stream source)
        {
            // An existing MemoryStream is reused and rewound rather than copied; any other stream
            // goes through ToMemoryStream.
            if (source is MemoryStream ms)
            {
                ms.Position = 0;
                return ms;
            }
            return source.ToMemoryStream();
        }
    }
}
