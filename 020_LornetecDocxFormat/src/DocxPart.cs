/*
 * Wraps one part of an OPC package as a lazily loaded XML tree together with its relationships.
 * XRoot parses the part on first access and records a deep hash of it. Flush compares that hash
 * again, and when the tree was changed or replaced it serializes the tree back into the package
 * and rehashes. Child parts are reached through this part's relationships and cached per URI in
 * Parts, and entries whose target has left the package are dropped. Relationship and part edits
 * such as AddNewPart, DeletePart and FeedData call AssertEditable first, and in-place edits to a
 * read-only tree surface as an exception at Flush.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using Lornetec.Opc;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Format
{
    public class DocxPart : IReadOnlyDocxPart
    {
        protected readonly OpcPackage Package;
        protected readonly OpcPartName PartName;
        protected readonly bool IsEditable;
        /// <summary>
        /// Set for parts targeted by an aFChunk relationship; IsXml never reports such parts as
        /// XML.
        /// </summary>
        private readonly bool _isAltChunk;

        private XDocument? _xDocument;
        private XElement? _xRoot;
        private bool _dirty;
        // Lornetec.Xml raises no change events: an edit is found by comparing the document's deep
        // hash with the one taken when it was loaded or last flushed.
        private int _cleanHash;
        /// <summary>
        /// Cache of child parts reached through this part's relationships, keyed by target URI, so
        /// repeated lookups return the same instance and its loaded tree.
        /// </summary>
        protected readonly Dictionary<Uri, DocxPart> Parts = new();

        protected DocxPart(OpcPackage package, OpcPartName partName, bool isEditable, bool isAltChunk = false)
        {
            Package = package;
            PartName = partName;
            IsEditable = isEditable;
            _isAltChunk = isAltChunk;
        }

        internal static DocxPart? From(OpcPackage package, OpcPartName? partName, bool isEditable, bool isAltChunk = false)
        {
            if (partName is {} pn)
                return new DocxPart(package, pn, isEditable, isAltChunk);
            return null;

        }

        public virtual XElement? XRoot
        {
            get
            {
                // Only a non-null root is cached, so an empty or missing part yields null and is
                // read again on each access.
                if (_xRoot is not null)
                    return _xRoot;

                // The hash taken here is the baseline that XDocumentOnChanged compares against to
                // detect in-place edits.
                _xDocument = PartToXDocument(PackagePart);
                if (_xDocument is not null)
                    _cleanHash = XNode.EqualityComparer.GetHashCode(_xDocument);

                _xRoot = _xDocument?.Root;
                return _xRoot;
            }

            set
            {
                // Replacing the root marks the part dirty directly, so the next Flush writes it
                // whatever the hash says; a root without a document is wrapped in a new one with a
                // UTF-8 standalone declaration.
                _xRoot = value;
                _xDocument = value?.Document ?? new XDocument(new XDeclaration("1.0", "utf-8", "yes"), value);
                _dirty = true;
            }
        }

        IReadOnlyXElement? IReadOnlyDocxPart.XRoot => XRoot;

        /// <summary>
        /// Detects in-place edits: it returns when the part is already dirty, nothing is loaded, or
        /// the deep hash still equals the baseline; otherwise it sets the dirty flag.
        /// </summary>
        private void XDocumentOnChanged()
        {
            if (_dirty || _xDocument is null || XNode.EqualityComparer.GetHashCode(_xDocument) == _cleanHash)
                return;

            // An edited read-only part is refused when it would be written back.
            if (!IsEditable)
                throw new DocxDocumentException("Document is not editable");

            _dirty = true;
        }

        protected static XDocument? PartToXDocument(OpcPart? part)
        {
            if (part is null)
                return null;

            using var stream = part.OpenRead();
            // A zero-length part holds no XML, so callers get null rather than a parse error.
            if (stream.Length == 0)
                return null;

            // With DTD processing prohibited and no resolver, a part containing a DOCTYPE makes
            // XDocument.Load throw XmlException instead of resolving entities.
            using var r = XmlReader.Create(stream, new XmlReaderSettings { XmlResolver = null, DtdProcessing = DtdProcessing.Prohibit });
            return XDocument.Load(r);
        }

        public virtual bool Flush()
        {
            // In-place edits are detected here first, so a changed tree is written even when the
            // setter was never used; a clean part returns false and writes nothing.
            XDocumentOnChanged();
            if (!_dirty)
                return false;

            using var ms = new MemoryStream();
            // The using block closes the writer before the stream is rewound, so all buffered
            // output is in ms; UTF8Encoding(false) omits the byte order mark.
            using (var writer = XmlWriter.Create(ms, new XmlWriterSettings {Encoding = new UTF8Encoding(false)}))
                _xDocument!.AssertNotNull().Save(writer);

            // Rewound so ReplacePart reads the serialized part from its start.
            ms.Position = 0;
            Package.ReplacePart(PartName, ms);
            _dirty = false;
            // Taken again after saving so the next edit marks the part dirty again.
            _cleanHash = XNode.EqualityComparer.GetHashCode(_xDocument!);
            return true;
        }

        protected string GetNextUnusedRelationshipId() => Package.NextRelationshipId(RelationshipSource);

        /// <summary>
        /// CallerMemberName fills in the calling member, so the message names the method that was
        /// refused.
        /// </summary>
        protected void AssertEditable([CallerMemberName] string? methodName = null)
        {
            if (!IsEditable)
                throw new DocxDocumentException($"Cannot call {methodName} in non-editable DocxDocument");
        }

        /// <summary>
        /// PackagePart, and the properties built on it, look the part up in the package on every
        /// access rather than caching it.
        /// </summary>
        public OpcPart PackagePart => Package.GetPart(PartName);
        public string ContentType => PackagePart.ContentType;
        public bool IsImagePart => ContentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase);
        public Uri Uri => PackagePart.Uri;
        public IEnumerable<DocxPart> RelatedParts => GetRelationships()
            .Where(relationship => relationship.TargetMode == OpcTargetMode.Internal)
            .Select(GetPart)
            .WhereNotNull();

        IEnumerable<IReadOnlyDocxPart> IReadOnlyDocxPart.RelatedParts => RelatedParts;

        public IReadOnlyList<OpcRelationship> Relationships => GetRelationships();

        public Stream GetStream() => PackagePart.OpenRead();

        public void FeedData(Stream stream)
        {
            AssertEditable();
            Package.ReplacePart(PartName, stream);
            // Dropping the cached tree makes the next XRoot read parse the new bytes, and clearing
            // the dirty flag discards any unflushed edit to the old tree.
            _xDocument = null;
            _xRoot = null;
            _dirty = false;
        }
        /// <summary>
        /// Example: a content type ending in wordprocessingml.document.main+xml counts as XML,
        /// while image/svg+xml does not, because IsImagePart excludes it.
        /// </summary>
        public bool IsXml =>  !IsImagePart &&  !_isAltChunk && ContentType.EndsWith("+xml", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Resolves a relationship to a cached DocxPart, returning null for a null relationship, a
        /// target with no resolved part name, or a target missing from the package.
        /// </summary>
        protected DocxPart? GetPart(OpcRelationship? relationship)
        {
            if (relationship?.ResolvedPartName is not {} partName)
                return null;
            var uri = partName.Uri;
            if (!Package.TryGetPart(partName, out _))
            {
                // Stale entry — don't cache it; subsequent gets should keep returning null
                // rather than half-cached results.
                Parts.Remove(uri);
                return null;
            }

            if (Parts.TryGetValue(uri, out var docxPart))
                return docxPart;

            // A new child inherits this part's editability and is marked as an alt chunk when the
            // relationship has the aFChunk type; From never returns null here, because partName is
            // set.
            docxPart = From(Package, partName, IsEditable, relationship.TypeMatches("http://schemas.openxmlformats.org/officeDocument/2006/relationships/aFChunk"));
            Parts[uri] = docxPart;

            return docxPart;
        }

        protected DocxPart? GetPartByRelationshipType(string relationshipType) =>
            GetPart(GetRelationships().FirstOrDefault(relationship => relationship.TypeMatches(relationshipType)));

        protected IEnumerable<DocxPart> GetPartsByRelationshipType(string relationshipType) =>
            GetRelationships()
                    .Where(relationship => relationship.TypeMatches(relationshipType))
                    .Select(GetPart)
                    .WhereNotNull();


        /// <summary>
        /// Matches the last path segment of the type: suffix header matches
        /// .../relationships/header but not .../relationships/subheader, because a slash must come
        /// directly before it.
        /// </summary>
        protected IEnumerable<DocxPart> GetPartsByRelationshipSuffix(string suffix) =>
            GetRelationships()
                .Where(relationship => relationship.RelationshipType.EndsWith("/" + suffix, StringComparison.Ordinal))
                .Select(GetPart)
                .WhereNotNull();

        public bool TryGetPartById(string id, [NotNullWhen(true)] out DocxPart? part)
        {
            // Only internal targets count; an id naming an external relationship, or an internal
            // one whose target is gone, gives false.
            if (Package.TryGetRelationship(RelationshipSource, id, out var relationship)
                && relationship is not null
                && relationship.TargetMode == OpcTargetMode.Internal)
            {
                part = GetPart(relationship);
                return part is not null;
            }

            part = null;
            return false;
        }

        public DocxPart GetPartById(string id) =>
            TryGetPartById(id, out var part) ? part : throw new DocxDocumentException($"no part with id {id}");

        public bool TryGetReferenceRelationship(string id, out OpcRelationship? relationship)
        {
            // Accepts any external relationship, and hyperlink relationships whatever their target
            // mode; any other internal relationship gives false with a null out value.
            if (Package.TryGetRelationship(RelationshipSource, id, out relationship)
                && relationship is not null
                && (relationship.TargetMode == OpcTargetMode.External ||
                    relationship.TypeMatches("http://schemas.openxmlformats.org/officeDocument/2006/relationships/hyperlink")))
                return true;
            relationship = null;
            return false;
        }

        public string AddHyperlinkRelationship(string target)
        {
            AssertEditable();
            // The target is stored as an external relationship and no part is created; the new id
            // is returned for use in the XML.
            var rId = GetNextUnusedRelationshipId();
            Package.AddRelationship(RelationshipSource, rId, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/hyperlink", target, OpcTargetMode.External);
            return rId;
        }

        public bool DeletePart(string relationshipId)
        {
            AssertEditable();
            if (!TryGetPartById(relationshipId, out var part))
                return false;

            // The relationship is removed before the part, and the cache entry is dropped so
            // GetPart cannot return the deleted instance.
            Package.DeleteRelationship(RelationshipSource, relationshipId);
            Parts.Remove(part.Uri);
            TryDeletePart(part.PartName);

            return true;
        }

        public bool DeleteRelationship(string relationshipId)
        {
            AssertEditable();
            return Package.DeleteRelationship(RelationshipSource, relationshipId);
        }

        public bool DeleteRelatedPart(DocxPart part)
        {
            ArgumentNullException.ThrowIfNull(part, nameof(part));
            // Only the first relationship pointing at the part is removed; when there is none, the
            // call returns false before DeletePart and its editability check run.
            var relationship = GetRelationships().FirstOrDefault(candidate => candidate.ResolvedPartName == part.PartName);
            return relationship is not null && DeletePart(relationship.Id);
        }

        /// <summary>
        /// Copies a relationship of another part, together with the parts it targets, to this part.
        /// </summary>
        public string CopyRelationshipAndAssociatedData(
            IReadOnlyDocxPart srcPart,
            string relationshipId,
            bool failSilently,
            string? preserveId = null)
        {
            // The id is chosen before the source is checked, so a silent failure still returns an
            // id although nothing was copied.
            var targetId = preserveId ?? GetNextUnusedRelationshipId();
            // Copying goes ahead when the source is a DocxPart that owns the relationship, and its
            // target either resolves to no part name or still exists in the source package.
            if (srcPart is DocxPart docxSource
                && docxSource.Package.TryGetRelationship(docxSource.RelationshipSource, relationshipId, out var relationship)
                && (relationship.ResolvedPartName is not { } partName
                    || docxSource.Package.TryGetPart(partName, out _)))
            {
                Package.CopyRelationshipAndTargetGraph(
                    docxSource.Package,
                    docxSource.RelationshipSource,
                    relationshipId,
                    RelationshipSource,
                    targetId);

                return targetId;
            }
            // With failSilently set, a missing or unusable relationship is ignored and the unused
            // id is returned; otherwise ArgumentOutOfRangeException names the id.
            if (!failSilently)
                throw new ArgumentOutOfRangeException(nameof(relationshipId), relationshipId, $"unknown relationshipId {relationshipId}");
            return targetId;
        }

        IReadOnlyDocxPart IReadOnlyDocxPart.GetPartById(string id) => GetPartById(id);
        bool IReadOnlyDocxPart.TryGetPartById(string id, [NotNullWhen(true)] out IReadOnlyDocxPart? part)
        {
            var result = TryGetPartById(id, out var docxPart);
            part = docxPart;
            return result;
        }

        /// <summary>
        /// Relationships of this part are addressed through a source built from its part name on
        /// each access.
        /// </summary>
        protected OpcRelationshipSource RelationshipSource => OpcRelationshipSource.ForPart(PartName);

        protected IReadOnlyList<OpcRelationship> GetRelationships() => Package.GetRelationships(RelationshipSource);

        /// <summary>
        /// Allocates a part name from the preferred one, stores the content with its content type,
        /// and links it from this part with a relative target; the relationship id is generated
        /// when none is given.
        /// </summary>
        protected string AddNewPart(string relationshipType, string preferredName, string contentType, Stream content, string? relationshipId = null)
        {
            AssertEditable();
            var rId = relationshipId ?? GetNextUnusedRelationshipId();
            var partName = Package.AllocatePartName(OpcPartName.Parse(preferredName));
            Package.AddPart(partName, contentType, content);
            Package.AddRelationship(RelationshipSource, rId, relationshipType, RelationshipSource.MakeRelativeTarget(partName));
            return rId;
        }

        protected void DeleteParts(IEnumerable<DocxPart> parts)
        {
            // Materialized first, so deleting relationships cannot disturb a lazy query built over
            // them.
            foreach (var part in parts.ToArray())
                DeleteRelatedPart(part);
        }

        public override string ToString() => $"DocxPart<{PartName}>";

        private void TryDeletePart(OpcPartName partName) => Package.TryDeletePart(partName);
    }
}
