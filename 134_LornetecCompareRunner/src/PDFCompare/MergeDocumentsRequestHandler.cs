/*
 * Merges several documents into one output file. When every input is DOCX and the requested output
 * is not PDF, it copies the main document and embeds each other input as an altChunk part, placed
 * before or after the main body according to its position in the list. Otherwise it gives other
 * DOCX inputs the main document's first page size, converts Word inputs to PDF through the
 * conversion handler, merges the PDFs and, for HTML output, converts the merged PDF once more. The
 * merged file's name comes from the requested output name, shortened to fit within a path-length
 * budget.
 */
using System.IO.Compression;
using System.Text;
using System.Xml;
using Lornetec.CompareRunner.Messages;
using Lornetec.Docx.Processor;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Xml;
using Lornetec.Docx.Schema;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.CompareRunner.PDFCompare
{
    public class MergeDocumentsRequestHandler
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(MergeDocumentsRequestHandler));

        /// <summary>
        /// Combines the PDF inputs in the non-DOCX route.
        /// </summary>
        readonly ExportComparisonAsPdf.MergePdfService _mergePdfService;
        /// <summary>
        /// Used both for Word-to-PDF conversion of each input and for the final PDF-to-HTML step.
        /// </summary>
        readonly ConversionRequestHandler _conversionRequestHandler;
        /// <summary>
        /// Supplies temp paths for results and normalized copies, and estimates their directory
        /// length for name trimming.
        /// </summary>
        readonly ITempFileFactory _tempFileFactory;

        public MergeDocumentsRequestHandler(
            ExportComparisonAsPdf.MergePdfService mergePdfService,
            ConversionRequestHandler conversionRequestHandler,
            ITempFileFactory tempFileFactory)
        {
            _mergePdfService = mergePdfService;
            _conversionRequestHandler = conversionRequestHandler;
            _tempFileFactory = tempFileFactory;
        }

        public MergeResponse HandleDocumentMerge(MergeDocumentsRequest mergeRequest, CancellationToken? cancellationToken = null)
        {
            // This extension picks both the route (DOCX or PDF) and whether a final HTML
            // conversion runs.
            var fileExtension = mergeRequest.OutputFileName.Extension;

            // Every input must exist before any work starts; one missing file fails the whole
            // request.
            if (mergeRequest.FilePaths.All(f => f.Exists) == false)
            {
                var message = "Unable to merge documents, could not access one or more documents.";
                Logger.Error(message);
                throw new MergeDocumentException(message);
            }

            // The name is computed once and reused by both the DOCX and the PDF route.
            var resultFileName = ChooseResultPath(mergeRequest.OutputFileName);

            // Only a PDF output forces the conversion route when all inputs are DOCX; any other
            // extension takes the DOCX merge here.
            if (mergeRequest.FilePaths.All(p => p.IsDocx()) && fileExtension != FileExtension.PDF)
            {
                var destination = _tempFileFactory.FromFileName($"{resultFileName}.docx").FilePath;
                MergeDocxDocuments(destination, mergeRequest.FilePaths, mergeRequest.MainDocumentIndex);

                return new MergeResponse(mergeRequest) { ResultFilePath = destination };
            }

            // The list keeps the request's order and count, so MainDocumentIndex still points at
            // the same document.
            var fileNames = NormalizeMergeInputs(mergeRequest);
            var filesForMerge = new List<FilePath>();

            foreach (var file in fileNames)
            {
                // Checked before each file, so a cancelled request stops between conversions.
                cancellationToken?.ThrowIfCancellationRequested();

                if (file.IsPdf())
                {
                    filesForMerge.Add(file);
                    continue;
                }

                if (file.IsWordDocument())
                {
                    try
                    {
                        // The converted PDF path, not the source, is what gets merged.
                        var response = _conversionRequestHandler.HandleConversion(new ConversionRequest(mergeRequest.ContextId) {
                            OriginalFilePath = file,
                            TargetExtension = FileExtension.PDF,
                        }, cancellationToken);
                        filesForMerge.Add(response.OutputFilePath);
                    }
                    catch (OperationCanceledException)
                    {
                        // Rethrown so cancellation is not swallowed by the general catch below.
                        throw;
                    }
                    catch (Exception exception)
                    {
                        // A failed conversion only drops this file; the merge continues with the
                        // rest and the count check below decides the outcome.
                        Logger.Error("Unable to convert file. ", exception);
                    }

                    continue;
                }

                // Files that are neither PDF nor Word documents are logged and dropped.
                Logger.Info("Merge of " + file.Extension + " documents is not supported.");
            }

            // Counted after skips, e.g. one PDF, one DOCX whose conversion fails and one text file
            // leave a count of 1 and throw.
            if (filesForMerge.Count < 2)
            {
                throw new MergeDocumentException($"Unable to merge given documents. Please review files and try again. {filesForMerge}, ");
            }

            cancellationToken?.ThrowIfCancellationRequested();

            var resultPdfFile = _mergePdfService.MergeDocuments(filesForMerge.ToArray(), resultFileName);
            // Every extension except HTML returns the merged PDF itself.
            if (fileExtension != FileExtension.HTML)
            {
                return new MergeResponse(mergeRequest) { ResultFilePath = resultPdfFile };
            }
            
            var response2 = _conversionRequestHandler.HandleConversion(new ConversionRequest(mergeRequest.ContextId)
                                                                          {OriginalFilePath = resultPdfFile, TargetExtension = FileExtension.HTML},
                                                                      cancellationToken);

            return new MergeResponse(mergeRequest) { ResultFilePath = response2.OutputFilePath };
        }

        /// <summary>
        /// Resizes every DOCX except the main one to the main document's first page size so merged
        /// pages match.
        /// </summary>
        private IList<FilePath> NormalizeMergeInputs(MergeDocumentsRequest mergeRequest)
        {
            var mainPath = mergeRequest.FilePaths[mergeRequest.MainDocumentIndex];
            var target = PageSizeResolver.GetFirstPageSize(mainPath);

            // With no readable page size on the main document, inputs pass through unchanged.
            if (target == null)
            {
                return mergeRequest.FilePaths;
            }

            return mergeRequest.FilePaths
                .Select((path, idx) =>
                {
                    // The main document and non-DOCX files are returned as they are, keeping their
                    // positions.
                    if (idx == mergeRequest.MainDocumentIndex) return path;
                    if (!path.IsDocx()) return path;

                    // The copy goes to a temp file with the same name, so the source file is never
                    // modified.
                    var normalized = _tempFileFactory.FromFileName(path.Name).FilePath;
                    try
                    {
                        return DocxPageSizeNormalizer.WriteNormalizedCopy(path, normalized, target);
                    }
                    catch (Exception ex)
                    {
                        // A failed normalization falls back to the original file instead of
                        // failing the merge.
                        Logger.Warn($"Page size normalization failed for {path}; using original.", ex);
                        return path;
                    }
                })
                .ToList();
        }

        /// <summary>
        /// Derives the merged file's name from the requested one, cut at a '[' suffix, trimmed to
        /// the path budget and never blank.
        /// </summary>
        private FileName ChooseResultPath(FileName sourceFile)
        {
            var baseName = sourceFile.WithoutExt;
            var index = baseName.IndexOf('[');

            // Cuts only when '[' is not the first character, e.g. "Contract [v2]" becomes
            // "Contract", while "[v2]" is left whole.
            if (index > 0) baseName = baseName.Substring(0, index).TrimEnd();

            var directoryLength = _tempFileFactory.GetApproxDirectoryLength();
            var pathMax = 260;
            var randomFilenameMaxLength = 20;

            // Leaves room under 260 characters for the directory and a 20-character random part; a
            // directory of 200 gives 40, one of 230 gives -10, raised to the floor of 30 below.
            var maxLength = pathMax - directoryLength - randomFilenameMaxLength;
            maxLength = Math.Max(30, maxLength);

            var fileName = FileName.Create(baseName, sourceFile.Extension).TrimToLength(maxLength);
            // If trimming or stripping leaves an empty base name, "merged" is used with the
            // original extension.
            return string.IsNullOrWhiteSpace(fileName.WithoutExt)
                ? FileName.Create("merged", sourceFile.Extension)
                : fileName;
        }

        /// <summary>
        /// Builds the merged DOCX in place: the main document is copied to the result, then other
        /// inputs become zip parts that its body references as altChunks.
        /// </summary>
        static void MergeDocxDocuments(FilePath resultFile, IEnumerable<FilePath> fileNames, int mainDocumentIndex)
        {
            var fileList = fileNames.ToList();
            fileList[mainDocumentIndex].CopyTo(resultFile);
            using var fs = new FileStream(resultFile, FileMode.Open);
            using var archive = new ZipArchive(fs, ZipArchiveMode.Update);

            // The embedded parts are .docx entries, so the package must declare a content type for
            // that extension.
            AddContentTypeIfNeeded(archive);

            // One binding per non-main input; bindings skip the main index, so with three files
            // and main index 1, file 0 uses bindings[0] and file 2 uses bindings[1].
            var bindings = AssignChunkPaths(archive, fileList.Count - 1);

            // The leading '/' is dropped because zip entry names are relative while relationship
            // targets are absolute.
            Enumerable.Range(0, mainDocumentIndex).ForEach(i => archive.CreateEntryFromFile(fileList[i], bindings[i].Path[1..]));
            // Documents before the main one put the altChunk before its page break, so the main
            // content starts on a new page.
            var pre = Enumerable.Range(0, mainDocumentIndex).SelectMany(i => CreateChunkContents2(bindings[i].Id));

            Enumerable.Range(mainDocumentIndex + 1, fileList.Count - mainDocumentIndex - 1)
                .ForEach(i => archive.CreateEntryFromFile(fileList[i], bindings[i - 1].Path[1..]));
            // Documents after the main one put the page break first. Both sequences are lazy and
            // only built when UpdateStreamAsync enumerates them.
            var post = Enumerable.Range(mainDocumentIndex + 1, fileList.Count - mainDocumentIndex - 1).SelectMany(i => CreateChunkContents(bindings[i - 1].Id));

            // Overwrite main document with prepended and appended content.
            using var stream = archive.GetEntry("word/document.xml").AssertNotNull().Open();
            // The whole new document.xml is built in memory before the entry is truncated, because
            // the same stream is read and then overwritten.
            var buffer = UpdateStreamAsync(stream, pre, post).GetAwaiter().GetResult();
            // Truncation is needed because the new content may be shorter than the old, which
            // would otherwise leave trailing bytes.
            stream.SetLength(0);

            var writer = new BinaryWriter(stream, Encoding.UTF8);
            // GetBuffer can be larger than the data, so only buffer.Length bytes are written.
            writer.Write(buffer.GetBuffer(), 0, (int)buffer.Length);
            writer.Flush();
        }

        /// <summary>
        /// Rewrites document.xml as a stream, putting pre and post elements around the body's
        /// original inner XML; elements are matched by local name only.
        /// </summary>
        private static async Task<MemoryStream> UpdateStreamAsync(
            Stream stream,
            IEnumerable<XElement> pre,
            IEnumerable<XElement> post)
        {
            var output = new MemoryStream();

            var nt = new NameTable();
            var nsm = new XmlNamespaceManager(nt);
            XNamespace ns = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
            nsm.AddNamespace("w", ns.NamespaceName);
            // Names are added to the reader's shared name table so the local names read below can
            // be compared against them.
            var documentName = nt.Add("document");
            var bodyName = nt.Add("body");

            var reader = XmlReader.Create(stream, new XmlReaderSettings() {
                NameTable = nt,
                Async = true,
            });

            using var writer = XmlWriter.Create(output, new XmlWriterSettings() {
                Encoding = Encoding.UTF8,
                Async = true,
            });

            // Writes an XML declaration with standalone="yes".
            await writer.WriteStartDocumentAsync(true);
            var readNext = true;
            // readNext is false after ReadInnerXml or ReadOuterXml, which already move the reader
            // to the next node, so ReadAsync must not skip it.
            while (!readNext || await reader.ReadAsync())
            {
                readNext = true;
                var name = reader.LocalName;

                switch (reader.NodeType)
                {
                    case XmlNodeType.Element when name == documentName:
                        // The root is rewritten in the WordprocessingML namespace with its
                        // original prefix; its attributes, namespace declarations included, are
                        // copied so the raw inner XML written later keeps its prefixes.
                        await writer.WriteStartElementAsync(reader.Prefix, "document", ns.NamespaceName);
                        if (reader.HasAttributes)
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                await writer.WriteAttributeStringAsync(
                                    reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
                            }

                            // Returns the reader from the last attribute to the element before the
                            // next read.
                            reader.MoveToElement();
                        }

                        continue;
                    case XmlNodeType.EndElement when name == documentName:
                        await writer.WriteEndElementAsync();
                        continue;
                    case XmlNodeType.Element when name == bodyName:
                        await writer.WriteStartElementAsync(reader.Prefix, "body", ns.NamespaceName);
                        if (reader.HasAttributes)
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                await writer.WriteAttributeStringAsync(
                                    reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
                            }

                            reader.MoveToElement();
                        }

                        foreach (var node in pre)
                        {
                            node.WriteTo(writer);
                        }

                        // The body's original children are copied unparsed between the prepended
                        // and appended chunk references.
                        var inner = await reader.ReadInnerXmlAsync();
                        await writer.WriteRawAsync(inner);

                        foreach (var node in post)
                        {
                            node.WriteTo(writer);
                        }

                        await writer.WriteEndElementAsync();
                        readNext = false;

                        continue;
                    case XmlNodeType.Element:
                        // Any other element reached here, such as a sibling of body, is copied
                        // verbatim.
                        var outer = await reader.ReadOuterXmlAsync();
                        await writer.WriteRawAsync(outer);
                        readNext = false;

                        continue;
                    // Non-element nodes at this level, such as whitespace, comments and the old
                    // XML declaration, are dropped.
                    default:
                        continue;
                }
            }

            // If you don't dispose before reading stream.Position, then output.ToArray() will return a partial document.
            // writer.Flush() is also insufficient because it doesn't dispose the underlying reader/writer.
            writer.Close();
            // Rewinds the buffer before returning it to the caller.
            output.Seek(0, SeekOrigin.Begin);
            return output;
        }

        /// <summary>
        /// Used for documents after the main one: a page-break paragraph, then the altChunk
        /// reference to the part's relationship id.
        /// </summary>
        private static IEnumerable<XElement> CreateChunkContents(string id)
        {
            yield return new XElement(W.p, new XElement(W.br, new XAttribute(W.type, "page")));
            yield return new XElement(W.altChunk, new XAttribute(R.id, id));
        }

        /// <summary>
        /// Used for documents before the main one: the altChunk first, then the page break.
        /// </summary>
        private static IEnumerable<XElement> CreateChunkContents2(string id)
        {
            yield return new XElement(W.altChunk, new XAttribute(R.id, id));
            yield return new XElement(W.p, new XElement(W.br, new XAttribute(W.type, "page")));
        }

        /// <summary>
        /// Adds a Default content type mapping the "docx" extension to the main document type,
        /// unless one is already declared.
        /// </summary>
        private static void AddContentTypeIfNeeded(ZipArchive archive)
        {
            using var stream = archive.GetEntry("[Content_Types].xml").AssertNotNull().Open();
            var document = XDocument.Load(stream);

            if (document.Root.Elements(CT.Default).Any(elt => elt.Attribute(CT.Extension)?.Value == "docx"))
            {
                return;
            }

            var elt = new XElement(CT.Default,
                                   new XAttribute(CT.Extension, "docx"),
                                   new XAttribute(CT.ContentType, "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml"));

            document.Root.Add(elt);
            // Truncated before saving so no leftover bytes from the old XML remain.
            stream.SetLength(0);
            using var writer = XmlWriter.Create(stream);
            document.Save(writer);
        }

        record Binding(string Path, string Id);

        // Given a ZipArchive that contains a word/document.xml document, return a list of paths that can safely
        // be assigned alternate chunk files, starting with /word/afchunk1.docx, and similar rel ids.
        private static List<Binding> AssignChunkPaths(ZipArchive archive, int count)
        {
            using var stream = archive.GetEntry("word/_rels/document.xml.rels").AssertNotNull().Open();
            var document = XDocument.Load(stream);

            // Chunk paths scan existing relationship Target values starting with "/word/afchunk";
            // relationship ids use the default "R" prefix.
            var pathFactory = new IdFactory(document, R.Relationship, R.Unprefixed.Target, "/word/afchunk", ".docx");
            var relFactory = new IdFactory(document, R.Relationship, W.id);
            var result = Enumerable.Range(0, count).Select(i => new Binding(pathFactory.Next(), relFactory.Next())).ToList();

            var elements = result
                .Select(b => new XElement(R.Relationship,
                    new XAttribute(R.Unprefixed.Type, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/aFChunk"),
                    new XAttribute(R.Unprefixed.Target, b.Path),
                    new XAttribute(R.Unprefixed.Id, b.Id)));

            // One aFChunk relationship is appended for each binding, then the rels part is
            // truncated and rewritten.
            document.Root.Add(elements);
            stream.SetLength(0);
            using var writer = XmlWriter.Create(stream);
            document.Save(writer);
            return result;
        }

        /// <summary>
        /// Builds new names from a prefix, a key derived from the matching existing values, a
        /// counter and a suffix.
        /// </summary>
        internal class IdFactory
        {
            private readonly string _leading;
            private readonly string _trailing;
            private int _nextId;

            public IdFactory(XDocument source, XName element, XName attr, string prefix = null, string suffix = null)
            {
                prefix ??= "R";

                string GetKey(XElement elt) => elt.Attribute(attr)?.Value;

                // For the idx-th matching value the key gets 'B' if that value's character at idx
                // is 'A', else 'A'. With existing "R1" and "R2" both checks give 'A', so the
                // leading part is "RAA" and ids are "RAA0", "RAA1". With no matches the key is
                // empty.
                var key = source.Descendants(element)
                    .Select(GetKey)
                    .WhereNotNull()
                    .Where(key => key.StartsWith(prefix, StringComparison.InvariantCulture))
                    .Select((key, idx) => (key.Length > idx && key[idx] == 'A') ? 'B' : 'A')
                    .StringConcat();

                _leading = $"{prefix}{key}";
                _trailing = suffix ?? "";
                _nextId = 0;
            }

            /// <summary>
            /// The counter is read before it is incremented, so the first name ends in 0, e.g.
            /// "/word/afchunk0.docx" when no afchunk targets exist.
            /// </summary>
            public string Next() => $"{_leading}{_nextId++}{_trailing}";
        }
    }
}
