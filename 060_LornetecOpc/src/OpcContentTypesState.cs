/*
 * Keeps the package's [Content_Types].xml as an XDocument and answers which content type each part
 * has. An Override for the exact part name wins; otherwise a Default keyed by the part's last
 * extension applies. The constructor validates the document and builds two lookups that point at
 * its Default and Override elements, so a state is never edited in place. Each With method copies
 * the XDocument, edits the copy and wraps it through WithEdit in a fresh state, returning the same
 * instance when nothing would change. Load starts from stored bytes marked clean, and Create
 * starts from an empty Types root marked dirty.
 */
using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Headers;
using System.Xml.Linq;

namespace Lornetec.Opc;

internal sealed class OpcContentTypesState
{
    private static readonly XNamespace Namespace =
        "http://schemas.openxmlformats.org/package/2006/content-types";

    /// <summary>
    /// Holds the XML together with the original bytes and a dirty flag; IsPreserved and Serialize
    /// defer to it.
    /// </summary>
    private readonly OpcMetadataDocument document;
    /// <summary>
    /// Maps extension to Default element, compared case-insensitively, so "XML" and "xml" are one
    /// key and a second such Default is rejected as a duplicate.
    /// </summary>
    private readonly Dictionary<string, XElement> defaults;
    /// <summary>
    /// Maps part name to Override element; Override entries whose PartName denotes a non-part are
    /// left out of it.
    /// </summary>
    private readonly Dictionary<OpcPartName, XElement> overrides;

    private OpcContentTypesState(OpcMetadataDocument document)
    {
        this.document = document;
        this.defaults = new Dictionary<string, XElement>(StringComparer.OrdinalIgnoreCase);
        this.overrides = [];
        // Fills both lookups, so it must run after they are created; any malformed entry makes
        // construction throw.
        this.EnsureValid();
    }

    private XDocument Document => this.document.Document;

    internal static OpcContentTypesState Load(OpcPackageBase packageBase)
    {
        // A package without a content-types entry cannot be loaded, so this fails with
        // InvalidContentTypes instead of returning an empty state.
        var entry = packageBase.ContentTypesEntry
            ?? throw new OpcPackageException(OpcPackageError.InvalidContentTypes, "Missing content-types entry");
        var content = packageBase.ReadMetadata(entry);
        var document = OpcXml.Parse(content, OpcPackageError.InvalidContentTypes, "[Content_Types].xml");
        return new OpcContentTypesState(new OpcMetadataDocument(document, content, Dirty: false));
    }

    internal static OpcContentTypesState Create()
    {
        // Holds only the declaration and an empty Types root in the content-types namespace; parts
        // gain types later through the With methods.
        var document = new XDocument(new XDeclaration("1.0", "utf-8", "yes"),
            new XElement(Namespace + "Types"));
        return new OpcContentTypesState(new OpcMetadataDocument(document, null, Dirty: true));
    }

    internal string Resolve(OpcPartName name)
    {
        if (!this.TryResolve(name, out var contentType))
        {
            throw new OpcPackageException(OpcPackageError.InvalidContentTypes,
                "Part has no content type", name.Value);
        }
        return contentType;
    }

    internal bool TryResolve(OpcPartName name, [NotNullWhen(true)] out string? contentType)
    {
        // An Override beats any Default, so "/a.xml" with an Override of "text/plain" resolves to
        // that even when a Default maps "xml" elsewhere.
        if (this.overrides.TryGetValue(name, out var @override))
        {
            contentType = Required(@override, "ContentType");
            return true;
        }

        // Parts with no extension, or with a trailing dot, get null here and can only be typed by
        // an Override.
        var extension = LogicalExtension(name);
        if (extension is not null &&
            this.defaults.TryGetValue(extension, out var value))
        {
            contentType = Required(value, "ContentType");
            return true;
        }

        contentType = null;
        return false;
    }

    internal OpcContentTypesState WithPartAdded(OpcPartName name, string contentType)
        => this.WithPartsAdded([(name, contentType)]);

    internal OpcContentTypesState WithPartsAdded(
        IEnumerable<(OpcPartName Name, string ContentType)> parts)
    {
        var newOverrides = new List<(OpcPartName Name, string ContentType)>();
        var changedOverrides = new List<(XElement Element, string ContentType)>();
        foreach (var (name, contentType) in parts)
        {
            // Every content type is checked before anything is built, so one bad entry aborts the
            // whole batch and this state stays in use unchanged.
            ValidateContentType(contentType);
            if (this.overrides.TryGetValue(name, out var existing))
            {
                // The comparison ignores case, so re-adding "/a.xml" as "TEXT/XML" over an
                // Override of "text/xml" changes nothing.
                if (!Equal(Required(existing, "ContentType"), contentType))
                    changedOverrides.Add((existing, contentType));
            }
            else if (!this.ResolvesLogicallyTo(name, contentType))
            {
                // A name already covered by a matching Default needs no Override; for example,
                // "/b.png" with "image/png" under a png Default adds nothing.
                newOverrides.Add((name, contentType));
            }
        }

        // Returning this lets callers detect a no-op by reference.
        if (newOverrides.Count == 0 && changedOverrides.Count == 0) return this;

        // The copy has fresh elements, so the XElement references held in overrides point into the
        // old tree and cannot be edited here; they are matched back by PartName text.
        var updated = new XDocument(this.Document);
        if (changedOverrides.Count != 0)
        {
            // Single pass over Override entries; ordinal so only byte-identical
            // serialized part names rebind (case-different names are distinct).
            var changes = changedOverrides.ToDictionary(
                p => Required(p.Element, "PartName"), p => p.ContentType, StringComparer.Ordinal);
            foreach (var candidate in updated.Root!.Elements(Namespace + "Override"))
            {
                var partName = (string?)candidate.Attribute("PartName");
                if (partName is not null && changes.TryGetValue(partName, out var replacement))
                    candidate.SetAttributeValue("ContentType", replacement);
            }
        }

        foreach (var (name, contentType) in newOverrides)
        {
            // New Override elements go at the end of the Types root, in input order.
            updated.Root!.Add(new XElement(Namespace + "Override",
                new XAttribute("PartName", name.Value),
                new XAttribute("ContentType", contentType)));
        }

        return new OpcContentTypesState(this.document.WithEdit(updated));
    }

    internal OpcContentTypesState WithContentType(OpcPartName name, string contentType)
    {
        ValidateContentType(contentType);
        // An unchanged type, ignoring case, returns this without copying the document.
        if (this.TryResolve(name, out var existing) && Equal(existing, contentType))
            return this;

        // This is decided against the old state: if the Default would already give this type, an
        // existing Override is dropped instead of rewritten.
        var logicallyInherited = this.ResolvesLogicallyTo(name, contentType);
        var updated = new XDocument(this.Document);
        if (this.overrides.TryGetValue(name, out var currentOverride))
        {
            // Re-finds the Override inside the copy by its exact PartName text, since
            // currentOverride belongs to the old tree.
            var current = FindOverride(updated, currentOverride);
            if (logicallyInherited)
                current.Remove();
            else
                current.SetAttributeValue("ContentType", contentType);
        }
        else
        {
            // No Override exists and no Default gives this type, so an Override is the only way to
            // set it.
            updated.Root!.Add(new XElement(Namespace + "Override",
                new XAttribute("PartName", name.Value),
                new XAttribute("ContentType", contentType)));
        }
        return new OpcContentTypesState(this.document.WithEdit(updated));
    }

    internal OpcContentTypesState WithPartsDeleted(IEnumerable<OpcPartName> names)
    {
        var removedParts = new HashSet<OpcPartName>();
        // Names without an Override are ignored, because a part typed by a Default leaves no entry
        // to remove; if none match, this is returned.
        foreach (var name in names.Where(this.overrides.ContainsKey))
            removedParts.Add(name);
        if (removedParts.Count == 0) return this;

        var updated = new XDocument(this.Document);
        // ToList snapshots the elements so that removing them does not disturb the live sequence
        // being enumerated.
        foreach (var entry in updated.Root!.Elements(Namespace + "Override").ToList())
        {
            var partName = (string?)entry.Attribute("PartName");
            // Each PartName is parsed back so that matching uses OpcPartName equality, the same as
            // the lookup keys, rather than raw text.
            if (partName is not null &&
                OpcPartName.TryParse(partName, out var parsed) &&
                removedParts.Contains(parsed))
            {
                entry.Remove();
            }
        }
        return new OpcContentTypesState(this.document.WithEdit(updated));
    }

    /// <summary>
    /// True only when the Default for the part's extension has exactly this type, ignoring case;
    /// any Override is not consulted.
    /// </summary>
    private bool ResolvesLogicallyTo(OpcPartName name, string contentType)
    {
        var extension = LogicalExtension(name);
        return extension is not null && this.defaults.TryGetValue(extension, out var value) &&
               Equal(Required(value, "ContentType"), contentType);
    }

    /// <summary>
    /// Media types are compared case-insensitively throughout, both for no-op checks and for
    /// Default inheritance.
    /// </summary>
    private static bool Equal(string left, string right) => left.Equals(right, StringComparison.OrdinalIgnoreCase);

    internal OpcContentTypesState WithRelationshipsDefault(
        IEnumerable<OpcPartName> effectiveParts)
    {
        var hasDefault = this.defaults.TryGetValue("rels", out var @default);
        const string relsContentType = "application/vnd.openxmlformats-package.relationships+xml";
        // If the Default is already mapped to the relationships type, there is nothing to do.
        if (hasDefault && Equal(Required(@default!, "ContentType"), relsContentType))
            return this;

        // Pin the inherited content types of .rels parts as overrides so the new
        // rels Default cannot relabel them.
        var pinned = new List<(OpcPartName Name, string ContentType)>();
        // Only parts with extension "rels" (any case) and no Override are pinned, each keeping the
        // type it resolves to now. For example, "/x.rels" typed "application/xml" by the old
        // Default gets an Override with that value; parts that resolve to nothing are skipped.
        foreach (var name in effectiveParts)
        {
            if (!string.Equals(LogicalExtension(name), "rels", StringComparison.OrdinalIgnoreCase) ||
                this.overrides.ContainsKey(name)) continue;
            if (!this.TryResolve(name, out var resolvedType)) continue;
            pinned.Add((name, resolvedType));
        }

        var updated = new XDocument(this.Document);
        foreach (var (name, resolvedType) in pinned)
            updated.Root!.Add(new XElement(Namespace + "Override",
                new XAttribute("PartName", name.Value),
                new XAttribute("ContentType", resolvedType)));

        // An existing rels Default is rewritten in place; otherwise a new one is put first among
        // the Types children.
        if (hasDefault)
            FindDefault(updated, @default!).SetAttributeValue("ContentType", relsContentType);
        else
            updated.Root!.AddFirst(new XElement(Namespace + "Default",
                new XAttribute("Extension", "rels"),
                new XAttribute("ContentType", relsContentType)));
        return new OpcContentTypesState(this.document.WithEdit(updated));
    }

    internal bool IsPreserved => this.document.IsPreserved;

    internal byte[] Serialize() => this.document.Serialize();

    private void EnsureValid()
    {
        var root = this.Document.Root;
        // A missing root also fails here, since root?.Name is then null.
        if (root?.Name != Namespace + "Types")
        {
            throw new OpcPackageException(OpcPackageError.InvalidContentTypes,
                "Invalid content-types root");
        }

        foreach (var child in root!.Elements())
        {
            if (child.Name == Namespace + "Default")
            {
                var extension = Required(child, "Extension");
                var contentType = Required(child, "ContentType");
                // Extensions are bare labels: empty text, any dot and either slash are rejected.
                if (extension.Length == 0 || extension.Contains('.') ||
                    extension.Contains('/') || extension.Contains('\\'))
                {
                    throw new OpcPackageException(OpcPackageError.InvalidContentTypes,
                        "Invalid content-type extension", extension);
                }
                ValidateContentType(contentType);
                if (!this.defaults.TryAdd(extension, child))
                {
                    throw new OpcPackageException(OpcPackageError.InvalidContentTypes,
                        "Duplicate content-type default", extension);
                }
            }
            else if (child.Name == Namespace + "Override")
            {
                var partName = Required(child, "PartName");
                // Such entries are skipped and stay only in the XML, so they are neither resolved
                // nor checked for duplicates.
                if (OpcPartName.DenotesNonPart(partName))
                    continue;
                OpcPartName name;
                // A parse failure is rewrapped as InvalidContentTypes carrying the raw PartName,
                // with the original exception kept as inner.
                try { name = OpcPartName.Parse(partName); }
                catch (OpcPackageException exception)
                {
                    throw new OpcPackageException(OpcPackageError.InvalidContentTypes,
                        "Invalid content-type override", partName, exception);
                }
                var contentType = Required(child, "ContentType");
                ValidateContentType(contentType);
                // Duplicates are judged by OpcPartName equality, not by the raw attribute text.
                if (!this.overrides.TryAdd(name, child))
                {
                    throw new OpcPackageException(OpcPackageError.InvalidContentTypes,
                        "Duplicate content-type override", name.Value);
                }
            }
        }
    }

    /// <summary>
    /// Takes the text after the last dot of the final segment, e.g. "/a.b/c.tar.xml" gives "xml" and
    /// ".rels" gives "rels"; a trailing dot gives null.
    /// </summary>
    private static string? LogicalExtension(OpcPartName name)
    {
        // For example, "/readme" has no dot and gives null, and "/a.b/c" gives null too because
        // only the final segment "c" is searched.
        var file = name.Value[(name.Value.LastIndexOf('/') + 1)..];
        var dot = file.LastIndexOf('.');
        return dot >= 0 && dot != file.Length - 1 ? file[(dot + 1)..] : null;
    }

    private static void ValidateContentType(string contentType)
    {
        // Besides parsing as a media type, every parameter must carry a value, so "text/plain;
        // charset=" is rejected while "text/plain; charset=utf-8" passes.
        if (string.IsNullOrWhiteSpace(contentType) || OpcXml.HasInvalidChars(contentType) ||
            !MediaTypeHeaderValue.TryParse(contentType, out var parsed) ||
            parsed.Parameters.Any(parameter => string.IsNullOrEmpty(parameter.Value)))
        {
            throw new OpcPackageException(OpcPackageError.InvalidContentTypes, "Invalid content type");
        }
    }

    private static XElement FindOverride(XDocument document, XElement original)
    {
        var value = Required(original, "PartName");
        // Matches the attribute text by ordinal comparison; First throws if the copy holds no such
        // element.
        return document.Root!.Elements(Namespace + "Override").First(candidate =>
            value.Equals((string?)candidate.Attribute("PartName"), StringComparison.Ordinal));
    }

    private static XElement FindDefault(XDocument document, XElement original)
    {
        var value = Required(original, "Extension");
        return document.Root!.Elements(Namespace + "Default").First(candidate =>
            value.Equals((string?)candidate.Attribute("Extension"), StringComparison.Ordinal));
    }

    private static string Required(XElement element, string name)
    {
        var value = (string?)element.Attribute(name);
        // A missing attribute and an empty one are both refused with InvalidContentTypes.
        if (!string.IsNullOrEmpty(value)) return value;
        throw new OpcPackageException(OpcPackageError.InvalidContentTypes, "Missing " + name + " attribute");
    }
}
