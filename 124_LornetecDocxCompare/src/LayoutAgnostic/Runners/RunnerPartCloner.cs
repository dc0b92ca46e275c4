using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.LayoutAgnostic.Runners;

/// <summary>
/// Copies a runner (header or footer) part into a new default header or footer part of the
/// output document, together with its relationships and its runner units rebound to the copy.
/// </summary>
internal sealed class RunnerPartCloner
{
    private readonly DocxDocument output;
    private readonly RunnerUnitStore structureStore;

    public RunnerPartCloner(DocxDocument output, RunnerUnitStore structureStore)
    {
        this.output = output;
        this.structureStore = structureStore;
    }

    /// <summary>
    /// Whether the part exists with an XML root and every runner unit's source paragraph, where
    /// it has one, is a paragraph of that root.
    /// </summary>
    public bool CanRebind(string runnerId)
    {
        // The check fails when the id is unknown or the part has no XML root.
        if (!output.MainDocxPart.TryGetPartById(runnerId, out Lornetec.Docx.Format.DocxPart newPart)
            || newPart.XRoot is not { } newRoot)
        {
            return false;
        }

        HashSet<Lornetec.Xml.XElement> paragraphs = newRoot.Descendants(XNames.W.p).ToHashSet();
        // Units without a source paragraph do not block rebinding; every other unit must point
        // into this part's current tree.
        return structureStore.Units(runnerId)
            .All(unit => unit.SourceParagraph is null || paragraphs.Contains(unit.SourceParagraph));
    }

    public string ClonePart(string sourceId, Lornetec.Xml.XName kind)
    {
        DocxPart source = output.MainDocxPart.GetPartById(sourceId);
        // Any kind other than a header reference produces a footer part.
        string newPartId = kind == XNames.W.headerReference
            ? output.MainDocxPart.AddDefaultHeaderPart()
            : output.MainDocxPart.AddDefaultFooterPart();
        DocxPart newPart = output.MainDocxPart.GetPartById(newPartId);

        // Deep copy, so the source and the clone never share one tree
        Lornetec.Xml.XElement clonedRoot = new Lornetec.Xml.XElement(source.XRoot.AssertNotNull());
        // The copy must not carry the source's uuid attributes
        clonedRoot.DescendantsAndSelf().Attributes(DR.uuid).ToArray().Remove();
        newPart.XRoot = clonedRoot;
        foreach (Lornetec.Opc.OpcRelationship relationship in source.Relationships)
        {
            // Each relationship keeps its id, so references inside the copied XML still resolve in
            // the new part.
            newPart.CopyRelationshipAndAssociatedData(source, relationship.Id, true, relationship.Id);
        }

        // The source units stay as they are; the new part gets its own rebound list.
        structureStore.Set(newPartId, RebindUnits(structureStore.Units(sourceId), source, newPart));
        return newPartId;
    }

    // The clone's units must reference the CLONE's paragraph nodes
    private static IReadOnlyList<ParagraphUnit> RebindUnits(
        IReadOnlyList<ParagraphUnit> units, DocxPart source, DocxPart clone)
    {
        List<Lornetec.Xml.XElement> newParagraphs = clone.XRoot.AssertNotNull().Descendants(XNames.W.p).ToList();
        // Both trees are walked in the same document order, so the index of a paragraph in the
        // source picks out its copy in the clone.
        Dictionary<Lornetec.Xml.XElement, int> oldIndex = source.XRoot.AssertNotNull().Descendants(XNames.W.p)
            .Select((paragraph, index) => (paragraph, index)).ToDictionary(item => item.paragraph, item => item.index);
        // A unit whose paragraph is not in the source tree is carried over unchanged.
        return units.Select(unit => unit.SourceParagraph is { } old && oldIndex.TryGetValue(old, out int index)
            ? unit with { SourceParagraph = newParagraphs[index] }
            : unit).ToList();
    }
}
