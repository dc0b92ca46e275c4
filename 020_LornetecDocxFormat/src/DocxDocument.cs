/*
 * Wraps an OPC package that holds a WordprocessingML document. The document is opened from bytes
 * or a file, and an empty buffer yields a fresh minimal document. The main document part, the
 * three metadata property parts and any custom UI parts are exposed as DocxPart objects sharing
 * that one package. The constructor finds the main document through the package-level relationship
 * and resolves the metadata parts once, while custom UI parts resolve lazily on first use.
 * Serializing, saving and cloning each call Flush first so cached part content reaches the
 * package, and Dispose releases the package.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lornetec.Json;
using Lornetec.Opc;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using JetBrains.Annotations;
using log4net;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Schema;

namespace Lornetec.Docx.Format
{
    /// <summary>
    /// Represents an open WordprocessingML document.
    /// </summary>
    public sealed class DocxDocument : IReadOnlyDocxDocument, ICloneable, IDisposable
    {
        private static readonly ILog sLog = LogManager.GetLogger(typeof(DocxDocument));

        /// <summary>
        /// Package-level relationship types that mark custom UI parts, compared ordinally in
        /// ResolveCustomUiParts; a target of any of these types becomes an entry of CustomUiParts.
        /// </summary>
        private static readonly string[] CustomUiRelationshipTypes =
        {
            "http://schemas.microsoft.com/office/2006/relationships/ui/extensibility",
            "http://schemas.microsoft.com/office/2007/relationships/ui/extensibility",
            "http://schemas.microsoft.com/office/2006/relationships/ui/userCustomization",
        };

        /// <summary>
        /// The single package shared by every DocxPart this instance hands out; all relationship
        /// and part edits go through it, and Dispose releases it.
        /// </summary>
        private readonly OpcPackage opcPackage;
        /// <summary>
        /// Kept so that ToTransitionalSchema and Clone can build their new instances with the same
        /// open limits.
        /// </summary>
        [NotNull]
        private readonly DocxOpenOptions openOptions;
        /// <summary>
        /// May be null; passed on to every package this instance opens or forks so that diagnostics
        /// keep flowing to the same observer.
        /// </summary>
        private readonly IOpcDiagnosticsObserver? _opcDiagnosticsObserver;
        /// <summary>
        /// Resolved on first access so documents that never touch custom UI skip the scan; Flush
        /// checks IsValueCreated to avoid forcing this resolution.
        /// </summary>
        private Lazy<IReadOnlyList<DocxPart>> customUiParts;

        /// <summary>
        /// Fixed at construction and forwarded to every DocxPart.From call, so all parts share the
        /// document's editability.
        /// </summary>
        private readonly bool isEditable;

        /// <summary>
        /// Yields the package itself first and then every part, covering every place a relationship
        /// can start; DeletePart snapshots this with ToArray before it deletes anything.
        /// </summary>
        [ItemNotNull]
        private IEnumerable<OpcRelationshipSource> EnumerateRelationshipSources()
        {
            yield return OpcRelationshipSource.Package;

            foreach (OpcPart part in opcPackage.Parts)
            {
                yield return OpcRelationshipSource.ForPart(part.Name);
            }
        }

        /// <summary>
        /// Only the first package relationship of main-document type counts; a missing one, an
        /// external target (no resolved part name) or a target part absent from the package each
        /// throw DocxDocumentException. The caller stays responsible for disposing the package if
        /// this throws.
        /// </summary>
        private DocxDocument(
            OpcPackage package,
            bool isEditable,
            [NotNull] DocxOpenOptions options,
            IOpcDiagnosticsObserver? observer = null,
            string? filePath = null)
        {
            opcPackage = package;
            this.isEditable = isEditable;
            openOptions = options;
            _opcDiagnosticsObserver = observer;
            FilePath = filePath;

            // FirstOrDefault returns null when no relationship matches, so the throw in the
            // coalesce fires before ResolvedPartName is read.
            OpcPartName? resolvedPartName = (package
                .GetRelationships(OpcRelationshipSource.Package)
                .FirstOrDefault(IsMainDocumentRelationship)
                ?? throw new DocxDocumentException("Document has no MainDocumentPart"))
                .ResolvedPartName;
            if (resolvedPartName is not { } mainDocumentPartName)
            {
                throw new DocxDocumentException("MainDocumentPart relationship is external");
            }

            if (!package.TryGetPart(mainDocumentPartName, out OpcPart _))
            {
                throw new DocxDocumentException("MainDocumentPart relationship target does not exist");
            }

            MainDocxPart = MainDocxPart.From(package, mainDocumentPartName, isEditable);

            // Each metadata part is looked up by its relationship type and stays null when the
            // relationship or its target part is missing.
            CoreProperties = ResolveMetadataPart(
                "http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties");
            ExtendedProperties = ResolveMetadataPart(
                "http://schemas.openxmlformats.org/officeDocument/2006/relationships/extended-properties");
            CustomProperties = ResolveMetadataPart(
                "http://schemas.openxmlformats.org/officeDocument/2006/relationships/custom-properties");

            // The lazy factory runs on the first read of CustomUiParts, which may come from
            // EnumerateRootParts during AllXmlParts.
            customUiParts = new Lazy<IReadOnlyList<DocxPart>>(ResolveCustomUiParts);
        }

        /// <summary>
        /// Try to open from the specified byte buffer <paramref name="bytes"/>
        /// and whether the document is editable or read only <paramref name="isEditable"/>
        /// </summary>
        /// <param name="bytes">Byte array of the docx payload.</param>
        /// <param name="isEditable">Whether the document is editable</param>
        /// <param name="options">Options specifying safe open protections.</param>
        /// <exception cref="InvalidDataException">
        /// The bytes array is not in the docx OPC array or is corrupted.
        /// </exception>
        /// <returns>The word document object</returns>
        public static DocxDocument Open(
            byte[] bytes,
            bool isEditable = true,
            DocxOpenOptions? options = null)
        {
            // A null options argument falls back to default DocxOpenOptions; no diagnostics
            // observer is attached and FilePath stays null.
            var openOptions = options ?? new DocxOpenOptions();
            return Open(bytes, isEditable, openOptions, null, null);
        }

        /// <summary>
        /// Try to open the document from the specified <paramref name="filename"/>
        /// and whether the document is editable or read only <paramref name="isEditable"/>
        /// </summary>
        /// <param name="filename">Name of file to open.</param>
        /// <param name="isEditable">Whether the document is editable</param>
        /// <param name="options">Options specifying safe open protections.</param>
        /// <exception cref="InvalidDataException">
        /// When the file is not in the docx OPC format or the file is
        /// corrupted.
        /// </exception>
        /// <returns>The word document object</returns>
        public static DocxDocument Open(
            string filename,
            bool isEditable = true,
            DocxOpenOptions? options = null)
        {
            // The file is read fully into memory first, and the filename becomes FilePath, which
            // SaveAs later compares against.
            var openOptions = options ?? new DocxOpenOptions();
            return Open(
                FileUtils.ReadBytesOfFileWithoutLock(filename),
                isEditable,
                openOptions,
                null,
                filename);
        }

        internal static DocxDocument Open(
            byte[] bytes,
            bool isEditable,
            [NotNull] DocxOpenOptions options,
            IOpcDiagnosticsObserver? observer)
        {
            return Open(bytes, isEditable, options, observer, null);
        }

        internal static DocxDocument Open(
            string filename,
            bool isEditable,
            [NotNull] DocxOpenOptions options,
            IOpcDiagnosticsObserver? observer)
        {
            return Open(
                FileUtils.ReadBytesOfFileWithoutLock(filename),
                isEditable,
                options,
                observer,
                filename);
        }

        /// <summary>
        /// An empty byte array is not parsed; it produces a new package seeded with a minimal
        /// document. Any other buffer is opened as an existing package through a read-only stream.
        /// Only the Limits from DocxOpenOptions reach the OPC layer.
        /// </summary>
        private static DocxDocument Open(
            byte[] bytes,
            bool isEditable,
            [NotNull] DocxOpenOptions options,
            IOpcDiagnosticsObserver? observer,
            string? filePath = null)
        {
            ArgumentNullException.ThrowIfNull(bytes);
            var openOptions = new OpcOpenOptions
            {
                Limits = options.Limits,
            };
            OpcPackage package;
            if (bytes.Length == 0)
            {
                package = observer is null
                    ? OpcPackage.Create(openOptions)
                    : OpcPackage.Create(openOptions, observer);
                // Seeding failures dispose the new package before rethrowing, since no
                // DocxDocument exists yet to own it.
                try
                {
                    InitializeEmptyPackage(package);
                }
                catch
                {
                    package.Dispose();
                    throw;
                }
            }
            else
            {
                using var memory = new MemoryStream(bytes, writable: false);
                package = observer is null
                    ? OpcPackage.Open(memory, openOptions)
                    : OpcPackage.Open(memory, openOptions, observer);
            }

            // If the constructor rejects the package, for example when it has no main document,
            // the package is disposed here, because nothing else holds a reference to it.
            try
            {
                return new DocxDocument(package, isEditable, options, observer, filePath);
            }
            catch
            {
                package.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Builds the smallest package the constructor accepts: a document with an empty body
        /// reached through package relationship rId1, plus empty styles and settings parts linked
        /// from the document part as rId1 and rId2. The rIds can repeat because relationship ids
        /// are scoped per source.
        /// </summary>
        private static void InitializeEmptyPackage(OpcPackage package)
        {
            var documentName = OpcPartName.Parse("/word/document.xml");
            package.AddPart(
                documentName,
                "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml",
                EmptyPartStream(
                    "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>\r\n" +
                    "<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body/></w:document>"));
            package.AddRelationship(
                OpcRelationshipSource.Package,
                "rId1",
                "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument",
                documentName.ZipEntryName);
            // Relationships from the document part use targets relative to its folder, so
            // "styles.xml" resolves to /word/styles.xml.
            OpcRelationshipSource mainPartSource = OpcRelationshipSource.ForPart(documentName);
            package.AddPart(
                OpcPartName.Parse("/word/styles.xml"),
                "application/vnd.openxmlformats-officedocument.wordprocessingml.styles+xml",
                EmptyPartStream(
                    "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>\r\n" +
                    "<w:styles xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"/>"));
            package.AddRelationship(
                mainPartSource,
                "rId1",
                "http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles",
                "styles.xml");

            package.AddPart(
                OpcPartName.Parse("/word/settings.xml"),
                "application/vnd.openxmlformats-officedocument.wordprocessingml.settings+xml",
                EmptyPartStream(
                    "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>\r\n" +
                    "<w:settings xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"/>"));
            package.AddRelationship(
                mainPartSource,
                "rId2",
                "http://schemas.openxmlformats.org/officeDocument/2006/relationships/settings",
                "settings.xml");
        }

        /// <summary>
        /// Encodes the XML as UTF-8 to match the encoding the declarations name.
        /// </summary>
        private static MemoryStream EmptyPartStream(string xml)
        {
            return new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml), writable: false);
        }

        /// <summary>
        /// Whether the document is editable.
        /// </summary>
        public bool IsEditable => isEditable;

        /// <inheritdoc cref="IReadOnlyDocxDocument.CoreProperties" />
        [CanBeNull]
        public DocxPart CoreProperties { get; private set; }

        /// <inheritdoc cref="IReadOnlyDocxDocument.ExtendedProperties" />
        [CanBeNull]
        public DocxPart ExtendedProperties { get; private set; }

        /// <summary>
        /// Custom Properties
        /// </summary>
        [CanBeNull]
        public DocxPart CustomProperties { get; private set; }

        /// <inheritdoc cref="IReadOnlyDocxDocument.MainDocxPart" />
        [NotNull]
        public MainDocxPart MainDocxPart { get; private set; }

        /// <summary>
        /// The path to the original file according to the construction of this file.
        /// If this file was created in memory then the FilePath will be null.
        /// If the file was created with an IDocxDocumentProvider then the FilePath will
        /// be the full path name to the file passed to it on file IO operations.
        /// </summary>
        public string? FilePath { get; private set; }

        /// <summary>
        /// Forces the lazy resolution on first read, so later package changes to custom UI
        /// relationships are not reflected in this list.
        /// </summary>
        [ItemNotNull]
        public IReadOnlyList<DocxPart> CustomUiParts => customUiParts.Value;

        /// <summary>
        /// Order: main part, footnotes, endnotes, then all headers followed by all footers; missing
        /// footnote or endnote parts are skipped.
        /// </summary>
        [NotNull]
        // Parts that contain user visible, editable content (via TextEditor etc.).
        [ItemNotNull]
        public IEnumerable<DocxPart> ContentParts
        {
            get
            {
                yield return MainDocxPart;

                // Footnotes and endnotes parts are top level parts and not children
                // of main document part.
                if (MainDocxPart.FootnotesPart is not null)
                {
                    yield return MainDocxPart.FootnotesPart;
                }

                if (MainDocxPart.EndnotesPart is not null)
                {
                    yield return MainDocxPart.EndnotesPart;
                }

                foreach (DocxPart headerFooter in MainDocxPart.HeaderParts.Concat(MainDocxPart.FooterParts))
                {
                    yield return headerFooter;
                }
            }
        }

        /// <summary>
        /// Depth-first walk from the root parts along RelatedParts. The roots are pushed reversed
        /// so the main part pops first. A part reached twice, including through a cycle, is skipped
        /// by its Uri. Non-XML parts are not yielded, but their related parts are still walked.
        /// Enumeration is lazy, so the graph is read as iteration proceeds.
        /// </summary>
        [ItemNotNull]
        public IEnumerable<DocxPart> AllXmlParts()
        {
            var visited = new HashSet<System.Uri>();
            var stack = new Stack<DocxPart>(EnumerateRootParts().Reverse());

            while (stack.Count > 0)
            {
                DocxPart part = stack.Pop();
                if (!visited.Add(part.Uri))
                {
                    continue;
                }

                if (part.IsXml)
                {
                    yield return part;
                }

                foreach (DocxPart related in part.RelatedParts)
                {
                    stack.Push(related);
                }
            }
        }

        /// <summary>
        /// Removes every relationship, from the package or from any part, whose resolved target is
        /// this part, and then deletes the part itself; external relationships have no resolved
        /// name and are never matched.
        /// </summary>
        public void DeletePart(DocxPart part)
        {
            ArgumentNullException.ThrowIfNull(part, nameof(part));

            // Both the source list and each relationship list are copied to arrays before
            // deleting, so the loops never enumerate a collection they modify.
            foreach (OpcRelationshipSource source in EnumerateRelationshipSources().ToArray())
            {
                foreach (OpcRelationship relationship in opcPackage
                    .GetRelationships(source)
                    .Where(relationship => relationship.ResolvedPartName == part.PackagePart.Name)
                    .ToArray())
                {
                    opcPackage.DeleteRelationship(source, relationship.Id);
                }
            }

            opcPackage.DeletePart(part.PackagePart.Name);
        }

        /// <summary>
        /// True as soon as a package-level thumbnail relationship exists, whether its target is
        /// internal or external.
        /// </summary>
        public bool HasThumbnail =>
            FirstPackageRelationship(
                "http://schemas.openxmlformats.org/package/2006/relationships/metadata/thumbnail") is not null;

        /// <summary>
        /// Only the first thumbnail relationship is handled: it is deleted, and its part is deleted
        /// too when the target is internal. With no thumbnail relationship the method does nothing.
        /// </summary>
        public void RemoveThumbnail()
        {
            OpcRelationship? relationship = FirstPackageRelationship(
                "http://schemas.openxmlformats.org/package/2006/relationships/metadata/thumbnail");
            if (relationship is null)
            {
                return;
            }

            opcPackage.DeleteRelationship(OpcRelationshipSource.Package, relationship.Id);
            // External targets resolve to no part name, so only the relationship is removed for
            // them.
            if (relationship.ResolvedPartName is { } partName)
            {
                opcPackage.TryDeletePart(partName);
            }
        }

        // Reads <w:attachedTemplate r:id="..."/> from settings.xml.
        public string? AttachedTemplateId =>
            MainDocxPart.Settings?.XRoot?
                .Descendants(XNames.W.attachedTemplate)
                .FirstOrDefault()?
                .Attribute(XNames.R.id)?
                .Value;

        /// <summary>
        /// Acts only when settings names an attached template through a relationship that resolves
        /// and is external. It then deletes that relationship, every w:attachedTemplate element in
        /// settings and every Template element in the extended properties. In any other case
        /// nothing changes.
        /// </summary>
        public void RemoveTemplate()
        {
            string? referenceId = AttachedTemplateId;
            DocxPart? settingsPart = MainDocxPart.Settings;
            if (referenceId is null
                || settingsPart is null
                || !settingsPart.TryGetReferenceRelationship(referenceId, out OpcRelationship? relationship)
                || relationship is null
                || relationship.TargetMode != OpcTargetMode.External)
            {
                return;
            }

            opcPackage.DeleteRelationship(
                OpcRelationshipSource.ForPart(settingsPart.PackagePart.Name),
                relationship.Id);

            // The relationship is removed before the element so that the r:id it held is no longer
            // referenced from either side.
            settingsPart.XRoot?.Descendants(XNames.W.attachedTemplate).Remove();
            ExtendedProperties?.XRoot?.Descendants(XNames.EP.Template).Remove();
        }

        /// <summary>
        /// Saves all parts into their caches that need an explicit flush.
        /// </summary>
        /// <remarks>
        /// It is required to further use the byte array after this call due to this function
        /// having control over the cache of all parts thus we need to call this before
        /// accessing the contents.
        /// </remarks>
        public void Flush()
        {
            // Writes each cached part back to the package, metadata parts first and then the main
            // part; absent parts are skipped through the null-conditional calls.
            CoreProperties?.Flush();
            ExtendedProperties?.Flush();
            CustomProperties?.Flush();

            MainDocxPart.Flush();

            // Custom UI parts that were never resolved cannot hold unsaved edits, so the lazy
            // value is not forced here.
            if (customUiParts.IsValueCreated)
            {
                foreach (DocxPart customUi in customUiParts.Value)
                {
                    customUi.Flush();
                }
            }
        }

        /// <summary>
        /// Serializes the document into its docx byte buffer.
        /// </summary>
        /// <returns>Byte buffer.</returns>
        public byte[] GetDocumentByteArray()
        {
            // Flushing first makes the returned bytes include edits still cached in the parts.
            Flush();
            return opcPackage.ToArray();
        }

        /// <summary>
        /// Saves the document to a new disc location.
        /// </summary>
        /// <param name="filename">New location to save to.</param>
        public void SaveAs(string filename)
        {
            // FilePath is null for in-memory documents, so any filename passes this check for
            // them.
            Assert.That(filename != FilePath, "can only SaveAs() to a new location");

            Flush();

            // FileShare.None keeps other handles off the file while the package is written.
            using var stream = new FileStream(
                filename,
                FileMode.Create, // Overwrites an existing file
                FileAccess.ReadWrite,
                FileShare.None);
            opcPackage.WriteTo(stream);

            // Remember the new location.
            FilePath = filename;
        }

        /// <summary>
        /// Whether the document uses strict conformance.
        /// </summary>
        public bool IsStrictSchema
            => MainDocxPart.XRoot
                   .Attributes()
                   .FirstOrDefault(attribute => attribute.Name.LocalName == "conformance")?.Value == "strict";

        /// <summary>
        /// Converts a document with strict conformance to a document with transitional conformance.
        /// </summary>
        /// <returns>The transitional document or <see langword="this"/> if the document is already
        /// transitional.</returns>
        public DocxDocument ToTransitionalSchema()
        {
            // The result can be this same instance, so callers must not assume they received a
            // separate document to dispose.
            if (!IsStrictSchema)
            {
                return this;
            }

            // The bytes are copied into a resizable stream because the Open XML SDK rewrites the
            // package in place when it saves.
            byte[] transitionalBytes = GetDocumentByteArray();
            using var transitionalStream = new MemoryStream(transitionalBytes.Length);
            transitionalStream.Write(transitionalBytes);
            transitionalStream.Position = 0;
            // AutoSave is on, so the change is written when the WordprocessingDocument is
            // disposed at the end of the using block, before transitionalStream.ToArray() reads
            // it.
            var settings = new OpenSettings
            {
                AutoSave = true,
                MaxCharactersInPart = 0, // No limit on part size.
            };

            // Only the conformance attribute is changed; AutoSave writes the result back to
            // transitionalStream when this using block disposes the document.
            using (WordprocessingDocument conformance = WordprocessingDocument.Open(
                transitionalStream,
                isEditable: true,
                settings))
            {
                Document document = conformance.MainDocumentPart!.Document!;
                document.Conformance = new EnumValue<DocumentConformance>
                {
                    Value = DocumentConformance.transitional,
                };
            }

            // The new document uses the same options, editability and observer but has no
            // FilePath; this instance stays open and unchanged.
            return Open(
                transitionalStream.ToArray(),
                IsEditable,
                openOptions,
                _opcDiagnosticsObserver);
        }

        #region IReadOnlyDocxDocument

        /// <summary>
        /// The explicit interface members expose the same instances through read-only views.
        /// </summary>
        IReadOnlyDocxPart? IReadOnlyDocxDocument.CoreProperties => CoreProperties;

        IReadOnlyDocxPart? IReadOnlyDocxDocument.ExtendedProperties => ExtendedProperties;

        IReadOnlyMainDocxPart IReadOnlyDocxDocument.MainDocxPart => MainDocxPart;

        IEnumerable<IReadOnlyDocxPart> IReadOnlyDocxDocument.ContentParts => ContentParts;

        /// <summary>
        /// Returns the clone typed as DocxDocument for callers that hold only the read-only
        /// interface.
        /// </summary>
        DocxDocument IReadOnlyDocxDocument.Clone(bool isEditable)
        {
            return (DocxDocument)Clone(isEditable);
        }
        #endregion IReadOnlyDocxDocument

        /// <inheritdoc cref="IDisposable.Dispose"/>
        public void Dispose()
        {
            // Disposes the shared package, after which the DocxPart objects of this instance can
            // no longer be used.
            opcPackage.Dispose();
        }

        /// <summary>
        /// Keeps the current editability; the clone gets its own package fork and no FilePath.
        /// </summary>
        public object Clone()
        {
            return Clone(this.isEditable);
        }

        /// <summary>
        /// Flushes first so the forked package carries the cached edits, then builds a fresh
        /// instance that resolves its own parts over the fork, with the requested editability.
        /// </summary>
        public object Clone(bool isEditable)
        {
            Flush();

            return new DocxDocument(
                opcPackage.Fork(),
                isEditable,
                openOptions,
                _opcDiagnosticsObserver);
        }

        /// <summary>
        /// Keeps package relationships that are internal, have one of the custom UI types, resolve
        /// to a name and point at a part that exists; entries for which DocxPart.From gives null
        /// are dropped.
        /// </summary>
        private List<DocxPart> ResolveCustomUiParts()
        {
            return opcPackage
                .GetRelationships(OpcRelationshipSource.Package)
                .Where(relationship =>
                    relationship.TargetMode == OpcTargetMode.Internal
                    && CustomUiRelationshipTypes.Contains(
                        relationship.RelationshipType,
                        System.StringComparer.Ordinal)
                    && relationship.ResolvedPartName is { } partName
                    && opcPackage.TryGetPart(partName, out _))
                .Select(relationship => DocxPart.From(
                    opcPackage,
                    relationship.ResolvedPartName,
                    IsEditable))
                .WhereNotNull()
                .ToList();
        }

        /// <summary>
        /// Turning tracking on creates a settings part when none exists and then adds
        /// w:trackRevisions in schema order. An existing element whose w:val is "false" or "0"
        /// loses that attribute, so it reads as enabled. Turning tracking off removes the element.
        /// Other w:val values are left as they are.
        /// </summary>
        public void SetRevisionTracking(bool trackRevisions)
        {
            // Create settings part if it doesn't exist
            if (MainDocxPart.Settings is null)
            {
                // Turning tracking off needs no settings part, so no part is created just to
                // record its absence.
                if (!trackRevisions)
                {
                    return;
                }

                sLog.Debug("Settings part is null, creating default settings part for TrackRevisions");
                MainDocxPart.AddDefaultSettingsPart();
            }

            // Read again after AddDefaultSettingsPart so the newly created part is used.
            XElement? settings = MainDocxPart.Settings?.XRoot;
            if (settings is null)
            {
                sLog.Warn("Failed to access settings XRoot for TrackRevisions");
                return;
            }

            XElement? trackRevisionsElement = settings.Element(XNames.W.trackRevisions);

            if (trackRevisions)
            {
                if (trackRevisionsElement == null)
                {
                    settings.InsertInWmlOrder(new XElement(XNames.W.trackRevisions));
                    sLog.Debug("Added TrackRevisions element to document settings");
                }
                else
                {
                    XAttribute? valueAttr = trackRevisionsElement.Attribute(XNames.W.val);
                    string? currentValue = valueAttr?.Value;
                    if (currentValue == "false"
                        || currentValue == "0")
                    {
                        valueAttr!.Remove();
                        sLog.Debug("Removed disabled w:val attribute from TrackRevisions element");
                    }
                }
            }
            else
            {
                trackRevisionsElement?.Remove();
            }
        }

        /// <summary>
        /// Walks breadth-first from the main part through internal relationships to existing parts.
        /// Image relationships, found by a content type that starts with "image/" in any case, are
        /// recorded and not followed, and every other part is queued once. Only images reachable
        /// from the main part are found.
        /// </summary>
        public void RemoveAllImages()
        {
            // Phase 1: Find all relationships to image parts without removing them.
            var referencesToDelete = new List<(OpcPartName Source, OpcRelationship Relationship)>();

            OpcPartName rootName = MainDocxPart.PackagePart.Name;
            var allSourceNames = new HashSet<OpcPartName> { rootName };
            var sourceQueue = new Queue<OpcPartName>(new[] { rootName });

            while (sourceQueue.Count > 0)
            {
                OpcPartName current = sourceQueue.Dequeue();

                foreach (OpcRelationship relationship in opcPackage.GetRelationships(
                    OpcRelationshipSource.ForPart(current)))
                {
                    if (relationship.ResolvedPartName is not { } targetName)
                    {
                        continue;
                    }

                    if (!opcPackage.TryGetPart(targetName, out OpcPart? targetPart))
                    {
                        continue;
                    }

                    if (targetPart!.ContentType.StartsWith(
                        "image/", System.StringComparison.OrdinalIgnoreCase))
                    {
                        // The source part is stored with the relationship because deletion needs
                        // the source that owns the relationship id.
                        referencesToDelete.Add((current, relationship));
                        continue;
                    }

                    // HashSet.Add returns false for parts already queued, which stops cycles and
                    // shared parts from being walked twice.
                    if (allSourceNames.Add(targetName))
                    {
                        sourceQueue.Enqueue(targetName);
                    }
                }
            }

            // Phase 2: Remove all relationships pointing to image parts.
            foreach ((OpcPartName source, OpcRelationship relationship) in referencesToDelete)
            {
                opcPackage.DeleteRelationship(
                    OpcRelationshipSource.ForPart(source),
                    relationship.Id);
            }

            // Phase 3: Delete image parts.
            foreach (OpcPartName name in referencesToDelete
                .Select(pair => pair.Relationship.ResolvedPartName!.Value)
                .Distinct())
            {
                opcPackage.TryDeletePart(name);
            }

            // Phase 4: Remove inline image references from the content parts
            // (document, footnotes, endnotes, headers and footers).
            foreach (DocxPart part in ContentParts)
            {
                part.XRoot?.Descendants()
                    .Where(e => e.Name == XNames.W.drawing || e.Name == XNames.W.pict)
                    .Remove();
            }
        }

        /// <summary>
        /// Returns null when there is no matching package relationship, the target is external or
        /// the target part does not exist.
        /// </summary>
        [CanBeNull]
        private DocxPart ResolveMetadataPart(string relationshipType)
        {
            OpcPartName? name = FirstPackageRelationship(relationshipType)?.ResolvedPartName;

            return name is { } partName && opcPackage.TryGetPart(partName, out _)
                ? DocxPart.From(
                    opcPackage,
                    partName,
                    IsEditable)
                : null;
        }

        /// <summary>
        /// Only the first match is used, in the package's relationship order; matching is left to
        /// TypeMatches.
        /// </summary>
        [CanBeNull]
        private OpcRelationship FirstPackageRelationship(string relationshipType)
        {
            return opcPackage
                .GetRelationships(OpcRelationshipSource.Package)
                .FirstOrDefault(relationship => relationship.TypeMatches(relationshipType));
        }

        /// <summary>
        /// Roots for AllXmlParts: the main part, then whichever metadata parts exist, then the
        /// custom UI parts, whose lazy list this forces.
        /// </summary>
        [NotNull]
        private IEnumerable<DocxPart> EnumerateRootParts()
        {
            yield return MainDocxPart;

            if (CoreProperties != null)
            {
                yield return CoreProperties;
            }

            if (ExtendedProperties != null)
            {
                yield return ExtendedProperties;
            }

            if (CustomProperties != null)
            {
                yield return CustomProperties;
            }

            foreach (DocxPart part in CustomUiParts)
            {
                yield return part;
            }
        }

        /// <summary>
        /// Accepts the main-document relationship type of both the transitional and the strict
        /// conformance forms, so strict documents open too.
        /// </summary>
        private static bool IsMainDocumentRelationship(OpcRelationship relationship)
        {
            string type = relationship.RelationshipType;
            return type == "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument"
                || type == "http://purl.oclc.org/ooxml/officeDocument/relationships/officeDocument";
        }
    }
}
