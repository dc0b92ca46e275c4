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
/// Wraps one footer part of the package and keeps its parsed model root until Flush writes it back.
/// </summary>
public class FooterPart
{
    internal OpcPart Part { get; }

    private IModelPartContext Context { get; }

    /// <summary>
    /// The root element of this part.
    /// </summary>
    public Footer Root { get; }

    internal FooterPart(OpcPart part)
    {
        Part = part;
        Context = ModelPartContext.FromOpc(part);

        // A part with no parsable content yields null here, so an empty Footer stands in; any
        // other container type makes the cast throw.
        var container = ContentPartParser.Parse(Context);
        Root = container is null ? new Footer() : (Footer)container;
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
/// The footer parts linked from the main document, keyed by the relationship id that refers to
/// each.
/// </summary>
public class FooterParts
{
    private readonly Dictionary<FooterId, FooterPart> _parts;

    internal FooterParts(OpcPart mainDocumentPart)
    {
        // Every footer part is parsed eagerly at construction; ToDictionary throws if two
        // relationships map to the same FooterId.
        _parts = ModelPackage
            .GetRelatedParts(mainDocumentPart, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/footer")
            .ToDictionary(
                pair => FooterId.From(pair.RelationshipId),
                pair => new FooterPart(pair.Part)
            );
    }

    /// <summary>
    /// Gets the parts of this set of footers.
    /// </summary>
    public IEnumerable<FooterPart> Parts => _parts.Values;

    /// <summary>
    /// Gets the parts of this set footers, with their associated identifiers.
    /// </summary>
    public IEnumerable<(FooterId, FooterPart)> PartsWithIds => _parts
        .Select(pair => (pair.Key, pair.Value));

    /// <summary>
    /// Gets the footer with the given identifier.
    /// </summary>
    /// <param name="id">The footer identifier.</param>
    /// <returns>The referenced <see cref="Footer"/>.</returns>
    /// <exception cref="KeyNotFoundException"><paramref name="id"/> does not exist in the document collection.</exception>
    public Footer GetFooter(FooterId id) => _parts[id].Root;

    /// <summary>
    /// Tries to get the footer with the given identifier.
    /// </summary>
    /// <param name="id">The footer identifier.</param>
    /// <param name="footer">The referenced <see cref="Footer"/>.</param>
    /// <returns><c>true</c> if <paramref name="id"/> existed, <c>false</c> otherwise.</returns>
    public bool TryGetFooter(FooterId id, [NotNullWhen(true)] out Footer? footer)
    {
        if (_parts.TryGetValue(id, out var part))
        {
            footer = part.Root;
            return true;
        }

        footer = null;
        return false;
    }

    /// <summary>
    /// Writes back every footer, including unchanged ones, in dictionary order.
    /// </summary>
    internal void Flush()
    {
        foreach (var part in _parts.Values)
        {
            part.Flush();
        }
    }
}
