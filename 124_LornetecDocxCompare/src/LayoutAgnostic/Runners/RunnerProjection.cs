using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Compare.Diff.SpecialHandling;
using Lornetec.Docx.Format;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Compare.LayoutAgnostic.Runners;

/// <summary>
/// Project the structure comparer on two runner stores: one ordered paragraph comparison
/// per runner, delivered into that runner's output part through the revision projection
/// (<see cref="RevisionProjector"/>) as tracked changes. A runner resolves its <b>own</b>
/// output and content parts by id. Revised spans are rebound through the content style map
/// between the content and the output document.
/// </summary>
internal sealed class RunnerProjection
{
    private readonly DocxDocument outputDocument;
    private readonly DocxDocument contentDocument;
    private readonly RunnerUnitStore structureStore;
    private readonly RunnerUnitStore contentStore;
    private readonly DocxCompareConfigHelper configHelper;
    private readonly LayoutAgnosticOrientation orientation;
    private readonly bool structureFromPdf;
    private readonly IgnoredAffixTagger? affixTagger;
    private readonly ContentStyleMap styleMap;

    public RunnerProjection(
        DocxDocument output,
        DocxDocument content,
        RunnerUnitStore structureStore,
        RunnerUnitStore contentStore,
        DocxCompareConfigHelper configHelper,
        LayoutAgnosticOrientation orientation,
        // Whether the structure comes from PDF page rendering; handed on to the
        // revision projector to synthesize structural bounds.
        bool structureFromPdf,
        // The ignored affix tagger; null when nothing is ignored.
        IgnoredAffixTagger? affixTagger)
    {
        this.outputDocument = output;
        this.contentDocument = content;
        this.structureStore = structureStore;
        this.contentStore = contentStore;
        this.configHelper = configHelper;
        this.orientation = orientation;
        this.structureFromPdf = structureFromPdf;
        this.affixTagger = affixTagger;
        // The style map is built once per projection, from the content document to the output
        // document, and is shared by every runner import.
        this.styleMap = ContentStyleMap.Between(content, output);
    }

    /// <summary>Apply the comparer results to a runner matched in both inputs.</summary>
    public void Redline(
        string structureId,
        string contentId)
    {
        // Both parts resolve by id through their document's main part.
        if (!this.outputDocument.MainDocxPart.TryGetPartById(structureId, out var output)
            || !this.contentDocument.MainDocxPart.TryGetPartById(contentId, out var content))
        {
            return;
        }

        var destination = output.XRoot;
        // A part with no XML root on either side has nothing to project into or from, so it is
        // skipped.
        if (destination is null || content.XRoot is null)
        {
            return;
        }

        // The runner's structure units against its content units.
        var comparison = DocxParagraphComparer.Compare(
            this.structureStore.Units(structureId),
            this.contentStore.Units(contentId));

        this.Project(comparison, destination, new MediaImporter(content, output, this.styleMap));
    }

    /// <summary>Project a content-only runner as an insertion into the structure part.</summary>
    public void AppendInsert(
        DocxPart structurePart,
        string contentId)
    {
        if (!this.contentDocument.MainDocxPart.TryGetPartById(contentId, out var content))
        {
            return;
        }

        var destination = structurePart.XRoot;
        if (destination is null || content.XRoot is null)
        {
            return;
        }

        // No structure side: every element is inserted.
        var comparison = DocxParagraphComparer.Compare([], this.contentStore.Units(contentId));
        this.Project(comparison, destination, new MediaImporter(content, structurePart, this.styleMap));
    }

    /// <summary>Mark a runner's structure-only content as deleted.</summary>
    public void MarkStructureOnly(string partId)
    {
        // Resolved through the output document and marked in place.
        if (!this.outputDocument.MainDocxPart.TryGetPartById(partId, out var part)
            || part.XRoot is not { } root)
        {
            return;
        }

        // A page with nothing to pair: every element is deleted, as a paragraph
        // comparison with no content side.
        var comparison = DocxParagraphComparer.Compare(this.structureStore.Units(partId), []);
        // The source and target are the same part, so the identity style map is used and no styles
        // are rebound.
        this.Project(comparison, root, new MediaImporter(part, part, ContentStyleMap.Identity));
    }

    /// <summary>
    /// The output document part a header/footer reference of the section resolves to:
    /// the section's explicit reference, else the effective reference of the structure
    /// document (walked back to an earlier section), else a fresh default part, wired
    /// into the section and emptied.
    /// </summary>
    public DocxPart? TargetPart(
        IReadOnlyList<Section> structureSections,
        int sectionIndex,
        XName kind,
        string type)
    {
        // A section without section properties has nowhere to wire a reference, so no part is
        // returned.
        if (structureSections[sectionIndex].SectPr is not { } sectPr)
        {
            return null;
        }

        var explicitId = RunnerSectionModel.ExplicitReference(sectPr, kind, type);
        if (explicitId is not null)
        {
            // An explicit id that the output document cannot resolve gives null; it does not fall
            // back to inheritance or a new part.
            return this.outputDocument.MainDocxPart.TryGetPartById(explicitId, out var explicitPart)
                ? explicitPart
                : null;
        }

        // Only reached when the section has no reference of this kind and type. A reference
        // inherited from an earlier section is reused as it stands, so changes written to it also
        // reach every section that inherits it.
        var effective = RunnerSectionModel.EffectiveReference(
            structureSections,
            sectionIndex,
            kind,
            type);
        if (effective is not null)
        {
            return this.outputDocument.MainDocxPart.TryGetPartById(effective, out var inherited)
                ? inherited
                : null;
        }

        // Any kind other than a header reference is treated as a footer.
        var created = kind == W.headerReference
            ? this.outputDocument.MainDocxPart.AddDefaultHeaderPart()
            : this.outputDocument.MainDocxPart.AddDefaultFooterPart();
        // The new reference goes first in the section properties, ahead of any existing children.
        // The part id from the add call is used as the relationship id, so the lookup below
        // resolves it by the same id.
        sectPr.AddFirst(new XElement(kind, new XAttribute(W.type, type), new XAttribute(R.id, created)));

        var part = this.outputDocument.MainDocxPart.GetPartById(created);
        if (part.XRoot is { } xroot)
        {
            // Strip the default content so the page's text lands in an empty part.
            xroot.Elements().ToArray().Remove();
        }

        return part;
    }

    private void Project(
        ComparedParagraphSequence sequence,
        XElement root,
        MediaImporter media)
    {
        // A new projector is built for each call, so nothing is carried over between runners.
        var paragraphs = new RevisionProjector(
            this.configHelper,
            this.orientation,
            media,
            structureFromPdf: this.structureFromPdf,
            moveMap: null,
            this.affixTagger);
        paragraphs.Project(sequence, root);
    }
}
