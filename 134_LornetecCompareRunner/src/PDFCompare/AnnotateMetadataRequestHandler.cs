using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using Lornetec.Docx.Schema;
using XNames = Lornetec.Docx.Schema.XNames;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Xml;
using Lornetec.CompareRunner.Messages;
using Lornetec.Utilities.NetStandard.Extensions;
using ICSharpCode.SharpZipLib.Zip;
using log4net;
using XAttribute = Lornetec.Xml.XAttribute;
using XDeclaration = Lornetec.Xml.XDeclaration;
using XDocument = Lornetec.Xml.XDocument;
using XElement = Lornetec.Xml.XElement;

namespace Lornetec.CompareRunner.PDFCompare
{
    /// <summary>
    /// Worker that handles a <see cref="AnnotateMetadataRequest"/> sent to a Lornetec.CompareRunner instance.
    /// </summary>
    public sealed class AnnotateMetadataRequestHandler
    {
        /// <summary>
        /// Handles a request to stamp an Office output file with custom properties, all named with
        /// the "Lornetec_" prefix; any earlier set with that prefix is replaced, not added to.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(AnnotateMetadataRequestHandler));

        /// <summary>
        /// Runs the metadata annotation request.
        /// </summary>
        public static AnnotateMetadataResponse Handle(AnnotateMetadataRequest request)
        {
            _log.Info("Writing metadata to output");
            // The annotations are built first so both source files are hashed before the
            // destination archive is opened for writing.
            var annotations = CreateMetadataAnnotations(request);
            AddMetadataMarkup(request, annotations);
            return new AnnotateMetadataResponse(request);
        }

        /// <summary>
        /// Keys here become property names after the "Lornetec_" prefix, so renaming one changes
        /// what readers of the output see. A missing source version or path is written as "N/A"
        /// rather than left out, so the property set always has the same eight entries.
        /// </summary>
        private static Dictionary<string, string> CreateMetadataAnnotations(AnnotateMetadataRequest request) =>
            new()
            {
                ["version"] = request.Version,
                ["timestamp"] = DateTime.UtcNow.ToString("s"),
                ["originalFile"] = request.Original.FileName.ToString(),
                ["originalVersion"] = request.Original.Version ?? "N/A",
                ["originalSHA256"] = FilePathToHash(request.OriginalPath),
                ["modifiedFile"] = request.Modified.FileName.ToString(),
                ["modifiedVersion"] = request.Modified.Version ?? "N/A",
                ["modifiedSHA256"] = FilePathToHash(request.ModifiedPath),
            };

        private static string FilePathToHash(FilePath? filePath)
        {
            if (filePath is null)
            {
                return "N/A";
            }

            using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            // Lowercase hex of the 32-byte digest, so always 64 characters.
            return Convert.ToHexStringLower(SHA256.HashData(stream));
        }

        private static void AddMetadataMarkup(AnnotateMetadataRequest request, Dictionary<string, string> annotations)
        {
            // Only OOXML packages are supported; any other extension throws before the destination
            // file is opened.
            if (!request.DestPath.IsOoxmlFile())
            {
                var msg = $"Metadata annotation not yet implemented for {request.DestPath.Extension}";
                throw new ArgumentOutOfRangeException(nameof(request), msg);
            }

            AddOoxmlMetadata(request, annotations);
        }

        private static void AddOoxmlMetadata(AnnotateMetadataRequest request, Dictionary<string, string> annotations)
        {
            using var destStream = new FileStream(request.DestPath, FileMode.Open);
            using var archive = new ZipFile(destStream);
            // This must run before BeginUpdate: an archive whose entries are out of order is
            // rewritten first so the later Add and CommitUpdate see entries in sequence.
            if (!EntriesCompressedSequentially(archive))
            {
                ModifyPspdfkitsGeneratedDocx(archive);
            }

            archive.BeginUpdate();

            switch (UpsertCustomMetadata(archive, annotations))
            {
                case MetadataUpdateResult.Updated:
                    break;
                case MetadataUpdateResult.Added:
                    // The relationship and content-type entries are added only when custom.xml is
                    // new; an existing part is assumed to be registered already, and adding the
                    // relationship again would trip the assert.
                    AddCustomPropsToRelationshipsPart(archive);
                    AddCustomPropsToContentTypesPart(archive);
                    break;
            }

            // Nothing is written to the destination until this commit, so a throw above leaves the
            // file unchanged.
            archive.CommitUpdate();
        }

        private enum MetadataUpdateResult
        {
            Added,
            Updated
        };

        private static MetadataUpdateResult UpsertCustomMetadata(ZipFile archive, Dictionary<string, string> annotations)
        {
            var existingEntry = archive.GetEntry("docProps/custom.xml");
            var customXmlDoc = existingEntry?.ReadAsXDocument(archive)?.Root;
            customXmlDoc ??= new XElement(
                XNames.XP.Properties,
                XNames.XP.GetDeclarationAsDefault(),
                XNames.VT.GetDeclaration());

            // remove any existing metadata we've added
            customXmlDoc.Elements(XNames.XP.property)
                .Where(p => p.AttributeValue(XNames.XP.name)?.StartsWithIgnoringCase("Lornetec") ?? false)
                .Remove();

            // determine IDs to increment our new ones from
            var maxId = 1;
            foreach (var element in customXmlDoc.Elements(XNames.XP.property))
            {
                element.GetOrCreateAttribute(XNames.XP.pid).Item1.SetValue(++maxId);
            }

            // create and add new metadata elements
            foreach (var kv in annotations)
            {
                var element = CreateCustomPropertyElement(kv, ++maxId);
                customXmlDoc.Add(element);
            }

            var doc = new XDocument(
                new XDeclaration("1.0", "UTF-8", "yes"), customXmlDoc);

            // Adding under an existing name replaces that entry when the update is committed.
            archive.Add(new StaticDocumentSource(doc), "docProps/custom.xml");
            return existingEntry == null
                ? MetadataUpdateResult.Added
                : MetadataUpdateResult.Updated;
        }

        private static XElement CreateCustomPropertyElement(
            KeyValuePair<string, string> kv, int pid)
        {
            return new XElement(XNames.XP.property,
                new XAttribute(XNames.XP.fmtid, "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}"),
                new XAttribute(XNames.XP.name, "Lornetec_" + kv.Key),
                new XAttribute(XNames.XP.pid, pid),
                new XElement(XNames.VT.lpwstr, kv.Value)
            );
        }

        private static void AddCustomPropsToRelationshipsPart(ZipFile archive)
        {
            var relsDocument =
                archive.GetEntry("_rels/.rels").AssertNotNull().ReadAsXDocument(archive);
            Assert.That(relsDocument.Root.Elements().All(
                    e => e.Attribute("Type")?.Value !=
                         "http://schemas.openxmlformats.org/officeDocument/2006/relationships/custom-properties"),
                "relationship to custom.xml part already exists");
            var relsRoot = relsDocument.Root;

            // The count covers every descendant node, so with four relationships the new id starts
            // at "rId5". Ids in a .rels part only need to be unique, so the value is increased
            // until no existing relationship uses it.
            var numRels = relsRoot.DescendantNodes().Count();
            while (relsRoot.Elements().Any(e => e.Attribute("Id")?.Value == $"rId{numRels + 1}"))
            {
                numRels++;
            }
            var elementToAdd = new XElement(XNames.PR.Relationship,
                new XAttribute(XNames.PR.Type,
                    "http://schemas.openxmlformats.org/officeDocument/2006/relationships/custom-properties"),
                new XAttribute(XNames.PR.Id, $"rId{numRels + 1}"),
                new XAttribute(XNames.PR.Target, "docProps/custom.xml")
            );
            relsRoot.Add(elementToAdd);
            archive.Add(new StaticDocumentSource(relsDocument), "_rels/.rels");
        }

        private static void AddCustomPropsToContentTypesPart(ZipFile archive)
        {
            var contentTypesDocument =
                archive.GetEntry("[Content_Types].xml").AssertNotNull().ReadAsXDocument(archive);
            var elementToAdd = new XElement(XNames.CT.Override,
                new XAttribute(XNames.CT.PartName, "/docProps/custom.xml"),
                new XAttribute(XNames.CT.ContentType,
                    "application/vnd.openxmlformats-officedocument.custom-properties+xml")
            );
            var rootElement = contentTypesDocument.Root;
            rootElement.Add(elementToAdd);
            archive.Add(new StaticDocumentSource(contentTypesDocument), "[Content_Types].xml");
        }

        // Entries are expected to be sequential for the library, otherwise subsequent calls to Add and then CommitUpdate
        // causes all updated/added entries to be placed at the end of the zip file.
        // For example, the PSPDFKit Java library generates serialized DOCX files whose entries are located at the end
        // of the zip file, and therefore a problem emerges where the content types part [Content_Types].xml is located
        // at the end of the file, which breaks the library's internal expectations and causes a cast error.
        // https://github.com/icsharpcode/SharpZipLib/issues/539#issuecomment-388062903
        private static bool EntriesCompressedSequentially(ZipFile archive)
        {
            long prevOffset = 0;
            foreach (ZipEntry entry in archive)
            {
                if (entry.Offset < prevOffset)
                {
                    return false;
                }

                prevOffset = entry.Offset;
            }

            return true;
        }

        private sealed class StaticDocumentSource : IStaticDataSource
        {
            public Stream GetSource()
            {
                // The stream is returned open and positioned at the start; the library reads it
                // and disposes of it. CloseOutput is false so disposing the writer doesn't close
                // the stream before it is returned.
                var memoryStream = new MemoryStream();
                using (var xmlWriter = XmlWriter.Create(memoryStream,
                    new XmlWriterSettings() { CloseOutput = false }))
                {
                    _document.Save(xmlWriter);
                }

                memoryStream.Position = 0;
                return memoryStream;
            }

            private readonly XDocument _document;

            public StaticDocumentSource(XDocument document)
            {
                _document = document;
            }
        }

        private static void ModifyPspdfkitsGeneratedDocx(ZipFile archive)
        {
            // A throwaway entry is added and then deleted over two commits. The contents are the
            // same as before, but the archive has been rewritten sequentially.
            var doc = new XDocument(new XElement(XName.Get("foobar")));
            archive.BeginUpdate();
            archive.Add(new StaticDocumentSource(doc), "dummy_zip_file_5H6T7Y");
            archive.CommitUpdate();
            archive.BeginUpdate();
            archive.Delete("dummy_zip_file_5H6T7Y");
            archive.CommitUpdate();
        }
    }

    internal static class ZipEntryExtensions
    {
        public static XDocument ReadAsXDocument(this ZipEntry entry, ZipFile archive)
        {
            using var stream = archive.GetInputStream(entry);
            return XDocument.Load(stream);
        }
    }
}
