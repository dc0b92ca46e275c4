using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Opc;

namespace Lornetec.Docx.Model.Runners;

/// <summary>
/// Wraps one header part of the package and keeps its parsed model root until Flush writes it back.
/// </summary>
public class HeaderPart
{
    internal OpcPart Part { get; }

    private IModelPartContext Context { get; }

    /// <summary>
    /// The root element of this part.
    /// </summary>
    public Header Root { get; }

    internal HeaderPart(OpcPart part)
    {
        Part = part;
        Context = ModelPartContext.FromOpc(part);

        // A part with no parsable content yields null here, so an empty Header stands in; any
        // other container type makes the cast throw.
        var container = ContentPartParser.Parse(Context);
        Root = container is null ? new Header() : (Header)container;
    }

    /// <summary>
    /// Replaces the whole XML of the part with the serialized root, so edits made through Root
    /// persist only after this runs.
    /// </summary>
    internal void Flush()
    {
        ModelPackage.ReplaceXml(Part, ContentPartParser.Serialize(Root, Context));
    }
}

/// <summary>
/// The header parts linked from the main document, keyed by the relationship id that refers to
/// each.
/// </summary>
public class HeaderParts
{
    private readonly Dictionary<HeaderId, HeaderPart> _parts;

    internal HeaderParts(OpcPart mainDocumentPart)
    {
        // Every header part is parsed eagerly at construction; ToDictionary throws if two
        // relationships map to the same HeaderId.
        _parts = ModelPackage
            .GetRelatedParts(mainDocumentPart, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/header")
            .ToDictionary(
                pair => HeaderId.From(pair.RelationshipId),
                pair => new HeaderPart(pair.Part)
            );
    }

    /// <summary>
    /// Gets the parts of this set of headers..
    /// </summary>
    public IEnumerable<HeaderPart> Parts => _parts.Values;

    /// <summary>
    /// Gets the parts of this set of headers, with their associated identifiers.
    /// </summary>
    public IEnumerable<(HeaderId, HeaderPart)> PartsWithIds => _parts
        .Select(pair => (pair.Key, pair.Value));

    /// <summary>
    /// Gets the header with the given identifier.
    /// </summary>
    /// <param name="id">The header identifier.</param>
    /// <returns>The referenced <see cref="Header"/>.</returns>
    /// <exception cref="KeyNotFoundException"><paramref name="id"/> does not exist in the document collection.</exception>
    public Header GetHeader(HeaderId id) => _parts[id].Root;

    /// <summary>
    /// Tries to get the header with the given identifier.
    /// </summary>
    /// <param name="id">The header identifier.</param>
    /// <param name="header">The referenced <see cref="Header"/>.</param>
    /// <returns><c>true</c> if <paramref name="id"/> existed, <c>false</c> otherwise.</returns>
    public bool TryGetHeader(HeaderId id, [NotNullWhen(true)] out Header? header)
    {
        if (_parts.TryGetValue(id, out var part))
        {
            header = part.Root;
            return true;
        }

        header = null;
        return false;
    }

    /// <summary>
    /// Writes back every header, including unchanged ones, in dictionary order.
    /// </summary>
    internal void Flush()
    {
        foreach (var part in _parts.Values)
        {
            part.Flush();
        }
    }
}
