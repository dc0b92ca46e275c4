/*
 * Parses a relationships XML part into relationships keyed by ID, checking each ID, type, target
 * and target mode. Internal targets are resolved against the source part's folder into part names.
 * Each instance is immutable: an add or delete edits a copy of the XDocument, then builds a new
 * set from that copy, and the constructor re-runs Load to rebuild the lookup. The Dirty flag in
 * OpcMetadataDocument is raised when Load drops an entry, and edits pass through
 * OpcMetadataDocument.WithEdit.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Xml;
using System.Xml.Linq;

namespace Lornetec.Opc;

internal sealed class OpcRelationshipSet
{
    private static readonly XNamespace Namespace =
        "http://schemas.openxmlformats.org/package/2006/relationships";

    private readonly OpcMetadataDocument _document;
    /// <summary>
    /// Keys use ordinal comparison, so IDs that differ only in letter case are distinct
    /// relationships.
    /// </summary>
    private readonly Dictionary<string, OpcRelationship> _relationships;
    /// <summary>
    /// Snapshot of the dictionary values, taken once at construction, so Relationships does not
    /// allocate on each read.
    /// </summary>
    private readonly OpcRelationship[] _ordered;

    private OpcRelationshipSet(
        OpcRelationshipSource source,
        OpcMetadataDocument document,
        IOpcDiagnosticsObserver? observer = null)
    {
        Source = source;
        _relationships = new Dictionary<string, OpcRelationship>(
            StringComparer.Ordinal);
        // Load removes dropped elements from document.Document in place. The `with` copy therefore
        // keeps that pruned tree and records the dirty flag Load may have set.
        var dirty = document.Dirty;
        Load(document.Document, ref dirty, observer);
        _document = document with { Dirty = dirty };
        // Must run after Load, because the dictionary is empty until Load has filled it.
        _ordered = _relationships.Values.ToArray();
    }

    private OpcRelationshipSource Source { get; }

    private XDocument Document => _document.Document;

    internal IReadOnlyList<OpcRelationship> Relationships => _ordered;

    internal static OpcRelationshipSet Load(
        OpcPackageBase packageBase,
        OpcRelationshipSource source,
        ZipArchiveEntry entry,
        IOpcDiagnosticsObserver? observer)
    {
        // Dirty starts false because the parsed tree still matches these original bytes.
        var bytes = packageBase.ReadMetadata(entry);
        var document = OpcXml.Parse(
            bytes,
            OpcPackageError.InvalidRelationship,
            source.RelationshipsEntryName);
        return new OpcRelationshipSet(
            source,
            new OpcMetadataDocument(document, bytes, false),
            observer);
    }

    internal static OpcRelationshipSet Empty(OpcRelationshipSource source)
    {
        // A new, empty Relationships root. It has no original bytes and is marked dirty, since it
        // does not come from any stored entry.
        var document = new XDocument(
            new XDeclaration("1.0", "utf-8", "yes"),
            new XElement(Namespace + "Relationships"));
        return new OpcRelationshipSet(source, new OpcMetadataDocument(
            document, null, true));
    }

    internal bool TryGet(
        string id,
        [NotNullWhen(true)] out OpcRelationship? relationship) =>
        _relationships.TryGetValue(id, out relationship);

    internal OpcRelationshipSet WithAdded(
        string id,
        string type,
        string target,
        OpcTargetMode mode) =>
        WithAllAdded([(id, type, target, mode)]);

    internal OpcRelationshipSet WithAllAdded(
        IReadOnlyList<(string Id, string Type, string Target, OpcTargetMode Mode)> additions)
    {
        // An empty batch returns this same instance, not a copy.
        if (additions.Count == 0) return this;
        // Edits go to a copy, so a throw part-way through the batch leaves this instance's tree
        // unchanged.
        var document = new XDocument(Document);
        var newIds = new HashSet<string>(StringComparer.Ordinal);
        foreach (var (id, type, target, mode) in additions)
        {
            ValidateIdAndType(id, type);
            // Rejects an ID already in the set, and also one repeated within this batch, which
            // newIds catches.
            if (_relationships.ContainsKey(id) || !newIds.Add(id))
                throw new OpcPackageException(
                    OpcPackageError.InvalidRelationship,
                    "Duplicate relationship ID",
                    Source.ToString());
            // Parse validates and resolves the target before the element is added, so an invalid
            // internal target throws here rather than being silently dropped on reload.
            document.Root!.Add(CreateElement(
                Parse(Source, id, type, target, mode)));
        }
        // No observer is passed. Invalid internal entries were already dropped at the original
        // load, and new ones throw in Parse.
        return new OpcRelationshipSet(
            Source, _document.WithEdit(document));
    }

    /// <summary>
    /// For internal mode, XElement ignores the null content, so no TargetMode attribute is written.
    /// Load reads a missing TargetMode as Internal.
    /// </summary>
    private static XElement CreateElement(OpcRelationship relationship) =>
        new(Namespace + "Relationship",
            new XAttribute("Id", relationship.Id),
            new XAttribute("Type", relationship.RelationshipType),
            new XAttribute("Target", relationship.SerializedTarget),
            relationship.TargetMode == OpcTargetMode.External
                ? new XAttribute("TargetMode", "External")
                : null);

    internal OpcRelationshipSet WithDeleted(
        string id,
        out bool deleted)
    {
        // An unknown ID returns this instance with deleted set to false, and no copy is made.
        if (!_relationships.ContainsKey(id))
        {
            deleted = false;
            return this;
        }

        var document = new XDocument(Document);
        // Load rejects duplicate IDs and removes dropped elements, so at most one element can
        // match and SingleOrDefault does not throw on duplicates.
        var element = document.Root!
            .Elements(Namespace + "Relationship")
            .SingleOrDefault(e => string.Equals(
                (string?)e.Attribute("Id"), id, StringComparison.Ordinal));
        deleted = element is not null;
        if (element is null) return this;
        element.Remove();
        return new OpcRelationshipSet(
            Source, _document.WithEdit(document));
    }

    internal OpcRelationshipSet WithAllDeleted(
        IReadOnlySet<string> ids)
    {
        // Returns this instance unless at least one requested ID exists. IDs that are not present
        // are ignored.
        if (!ids.Any(_relationships.ContainsKey)) return this;

        var document = new XDocument(Document);
        // ToList materialises the elements first, so removing them does not disturb the live
        // Elements enumeration.
        foreach (var element in document.Root!
                     .Elements(Namespace + "Relationship")
                     .ToList())
        {
            var id = (string?)element.Attribute("Id");
            if (id is not null && ids.Contains(id)) element.Remove();
        }
        return new OpcRelationshipSet(
            Source, _document.WithEdit(document));
    }

    internal bool IsPreserved => _document.IsPreserved;

    internal byte[] Serialize() => _document.Serialize();

    private void Load(
        XDocument document,
        ref bool dirty,
        IOpcDiagnosticsObserver? observer)
    {
        // The root must be Relationships in the package relationships namespace. Child elements
        // with any other name are skipped, not rejected.
        if (document.Root?.Name != Namespace + "Relationships")
            throw new OpcPackageException(
                OpcPackageError.InvalidRelationship,
                "Invalid relationships root",
                Source.ToString());
        var invalidInternalElements = new List<XElement>();

        foreach (var element in
                 document.Root!.Elements(Namespace + "Relationship"))
        {
            var id = (string?)element.Attribute("Id");
            var type = (string?)element.Attribute("Type");
            var target = (string?)element.Attribute("Target");
            // A missing or invalid ID or type, or a missing Target, fails the whole part. Only
            // target parse failures on internal entries are tolerated.
            ValidateIdAndType(id, type);
            if (target is null)
                throw new OpcPackageException(
                    OpcPackageError.InvalidRelationship,
                    "Missing relationship target",
                    Source.ToString());
            var mode = (string?)element.Attribute("TargetMode");
            OpcTargetMode parsedMode;
            // TargetMode is matched case-insensitively, so "external" is accepted. A missing value
            // means Internal, and any other value throws.
            if (mode is null) parsedMode = OpcTargetMode.Internal;
            else if (mode.Equals(
                "External",
                StringComparison.OrdinalIgnoreCase))
                parsedMode = OpcTargetMode.External;
            else if (mode.Equals(
                "Internal",
                StringComparison.OrdinalIgnoreCase))
                parsedMode = OpcTargetMode.Internal;
            else throw new OpcPackageException(
                OpcPackageError.InvalidRelationship,
                "Invalid relationship target mode",
                Source.ToString());

            OpcRelationship relationship;
            try
            {
                relationship = Parse(
                    Source, id!, type!, target, parsedMode);
            }
            catch (OpcPackageException) when (
                parsedMode == OpcTargetMode.Internal)
            {
                observer?.ItemDropped(
                    OpcPackageDropReason.InvalidRelationshipTarget,
                    Source.ToString());
                invalidInternalElements.Add(element);
                dirty = true;
                continue;
            }

            // A dropped entry never reaches this check, so its ID does not count as a duplicate.
            if (!_relationships.TryAdd(id!, relationship))
                throw new OpcPackageException(
                    OpcPackageError.InvalidRelationship,
                    "Duplicate relationship ID",
                    Source.ToString());
        }

        // Removal is deferred until after the loop so the Elements enumeration is not modified
        // while it runs.
        foreach (var element in invalidInternalElements)
            element.Remove();
    }

    private static OpcRelationship Parse(
        OpcRelationshipSource source,
        string id,
        string type,
        string target,
        OpcTargetMode mode)
    {
        ValidateTarget(target, "target");
        if (mode == OpcTargetMode.External)
        {
            // The result of TryCreate is ignored. An unparsable external target still yields a
            // relationship, with a null ExternalUri and the raw text in SerializedTarget.
            Uri.TryCreate(
                target,
                UriKind.RelativeOrAbsolute,
                out var external);
            return new OpcRelationship(
                source,
                id,
                type,
                mode,
                target,
                null,
                external);
        }

        // Internal relationships whose type ends in "/hyperlink" keep their target text and
        // resolve to no part.
        if (IsPackageTypeWithoutPart(type))
        {
            return new OpcRelationship(
                source,
                id,
                type,
                mode,
                target,
                null,
                null);
        }

        var resolved = ResolveInternalTarget(source, target);
        return new OpcRelationship(
            source,
            id,
            type,
            mode,
            target,
            resolved,
            null);
    }

    private static bool IsPackageTypeWithoutPart(string type) =>
        type.EndsWith("/hyperlink", StringComparison.Ordinal);

    internal static OpcPartName ResolveInternalTarget(
        OpcRelationshipSource source,
        string target)
    {
        // Backslashes, queries and fragments are refused before any path arithmetic.
        if (string.IsNullOrEmpty(target) ||
            target.Contains('\\') ||
            target.Contains('?') ||
            target.Contains('#'))
            throw new OpcPackageException(
                OpcPackageError.InvalidRelationshipTarget,
                "Invalid internal relationship target",
                source.ToString());
        var segments = new List<string>();
        // Relative targets from a part start at that part's folder. Absolute targets, and targets
        // from the package root, start at the root.
        if (!target.StartsWith('/') && !source.IsPackage)
        {
            var sourcePart = source.PartName!.Value.ZipEntryName;
            var slash = sourcePart.LastIndexOf('/');
            if (slash >= 0)
                segments.AddRange(
                    sourcePart[..slash].Split('/'));
        }

        // Example: for a source whose ZipEntryName is word/document.xml, target
        // "../media/image1.png" starts as [word]. The ".." empties the list, then media and
        // image1.png are added, giving "/media/image1.png".
        foreach (var segment in target.TrimStart('/').Split('/'))
        {
            // Empty and "." segments are skipped, so "a//./b" collapses to "a/b".
            if (segment.Length == 0 || segment == ".") continue;
            if (segment == "..")
            {
                // A ".." with nothing left to pop would climb above the package root, so it
                // throws.
                if (segments.Count == 0)
                    throw new OpcPackageException(
                        OpcPackageError.InvalidRelationshipTarget,
                        "Internal relationship escapes package root",
                        source.ToString());
                segments.RemoveAt(segments.Count - 1);
            }
            else segments.Add(segment);
        }
        try
        {
            // Part-name rules are enforced by OpcPartName.Parse. Its failures are rethrown as a
            // target error, with the original exception as the inner exception.
            return OpcPartName.Parse("/" + string.Join('/', segments));
        }
        catch (OpcPackageException ex)
        {
            throw new OpcPackageException(
                OpcPackageError.InvalidRelationshipTarget,
                "Invalid internal relationship target",
                source.ToString(),
                ex);
        }
    }

    /// <summary>
    /// Applies the stricter XML NCName rule to an ID. The XmlException is wrapped, and the ID is
    /// passed through SafeSubject into the exception.
    /// </summary>
    internal static void ValidateCallerSuppliedId(string id)
    {
        try
        {
            XmlConvert.VerifyNCName(id);
        }
        catch (XmlException ex)
        {
            throw new OpcPackageException(
                OpcPackageError.InvalidRelationship,
                "Relationship ID must be an XML NCName",
                OpcPackageException.SafeSubject(id),
                ex);
        }
    }

    private static void ValidateIdAndType(string? id, string? type)
    {
        // An ID must be non-empty, contain no whitespace and contain no characters that OpcXml
        // rejects. The subject is null, so the bad text is not carried in the exception.
        if (string.IsNullOrEmpty(id) ||
            id.Any(char.IsWhiteSpace) ||
            OpcXml.HasInvalidChars(id))
            throw new OpcPackageException(
                OpcPackageError.InvalidRelationship,
                "Invalid relationship ID",
                null);
        if (string.IsNullOrWhiteSpace(type) ||
            OpcXml.HasInvalidChars(type))
            throw new OpcPackageException(
                OpcPackageError.InvalidRelationship,
                "Invalid relationship type",
                null);
    }

    /// <summary>
    /// The name only labels the error message. This check covers internal and external targets
    /// alike.
    /// </summary>
    private static void ValidateTarget(string target, string name)
    {
        if (OpcXml.HasInvalidChars(target))
            throw new OpcPackageException(
                OpcPackageError.InvalidRelationship,
                $"Invalid relationship {name}",
                null);
    }
}
