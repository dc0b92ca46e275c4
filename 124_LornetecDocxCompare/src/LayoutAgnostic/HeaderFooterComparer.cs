/*
 * The static Compare builds a private instance holding both documents, both unit stores and one
 * RunnerProjection and RunnerPartCloner, then calls Run. Run reads the sections of both documents
 * and normalizes page-field fragments in both stores when a sentinel allocator exists. It then
 * builds a plan with RunnerRedliner and places it with RunnerPlacer. Normalization happens before
 * the plan is built, so the redliner reads the stores afterwards.
 */
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Compare.Diff.SpecialHandling;
using Lornetec.Docx.Compare.LayoutAgnostic.Runners;
using Lornetec.Docx.Format;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Compares the header and footer runners of the output and content documents section by
/// section and places the redlined runners into the output document.
/// </summary>
internal sealed class HeaderFooterComparer
{
    /// <summary>
    /// The output document is the structure side: its sections become the structure sections and
    /// the runners are placed into it.
    /// </summary>
    private readonly DocxDocument OutputDocument;
    private readonly DocxDocument ContentDocument;
    private readonly PageFieldSentinelAllocator? PageFieldSentinels;
    /// <summary>
    /// StructureUnits pairs with OutputDocument and ContentUnits with ContentDocument.
    /// </summary>
    private readonly RunnerUnitStore StructureUnits;
    private readonly RunnerUnitStore ContentUnits;
    private readonly RunnerProjection Projection;
    private readonly RunnerPartCloner PartCloner;
    private readonly IReadOnlyList<XName> RunnerKinds;

    private HeaderFooterComparer(
        DocxDocument output,
        DocxDocument content,
        LayoutAgnosticOrientation orientation,
        DocxCompareConfigHelper configHelper,
        bool structureFromPdf,
        PageFieldSentinelAllocator? pageFieldSentinels,
        IgnoredAffixTagger affixTagger,
        RunnerUnitStore structureStore,
        RunnerUnitStore contentStore,
        IReadOnlyList<XName> runnerKinds)
    {
        OutputDocument = output;
        ContentDocument = content;
        PageFieldSentinels = pageFieldSentinels;
        StructureUnits = structureStore;
        ContentUnits = contentStore;
        RunnerKinds = runnerKinds;
        // Projection is shared by the redliner and the placer, while PartCloner goes only to the
        // redliner.
        Projection = new RunnerProjection(output, content, structureStore, contentStore, configHelper, orientation, structureFromPdf, affixTagger);
        PartCloner = new RunnerPartCloner(output, structureStore);
    }

    public static void Compare(
        DocxDocument output,
        DocxDocument content,
        ComparedParagraphSequence sequence,
        LayoutAgnosticOrientation orientation,
        DocxCompareConfigHelper configHelper,
        bool structureFromPdf,
        PageFieldSentinelAllocator? pageFieldSentinels,
        IgnoredAffixTagger affixTagger,
        RunnerUnitStore structureStore,
        RunnerUnitStore contentStore,
        IReadOnlyList<XName> runnerKinds)
    {
        new HeaderFooterComparer(output, content, orientation, configHelper, structureFromPdf, pageFieldSentinels, affixTagger, structureStore, contentStore, runnerKinds)
            .Run(sequence);
    }

    private void Run(ComparedParagraphSequence sequenceValue)
    {
        var structureSections = RunnerSectionModel.Sections(OutputDocument);
        var contentSections = RunnerSectionModel.Sections(ContentDocument);

        // Without structure sections there is nowhere to place runners, so Run returns before
        // normalizing, even when the content document has sections.
        if (structureSections.Count == 0)
        {
            return;
        }

        var sentinels = PageFieldSentinels;
        // Without a sentinel allocator, the page-field fragments are left as they are in both
        // stores.
        if (sentinels != null)
        {
            var normalizer = new RunnerFragmentNormalizer(sentinels);
            normalizer.Normalize(StructureUnits, structureSections, RunnerKinds);
            normalizer.Normalize(ContentUnits, contentSections, RunnerKinds);
        }

        // Set when either document has even and odd headers, so one side having them is enough.
        var hasEvenAndOddHeaders = RunnerSectionModel.HasEvenAndOddHeaders(OutputDocument) || RunnerSectionModel.HasEvenAndOddHeaders(ContentDocument);

        var redliner = new RunnerRedliner(Projection, PartCloner, StructureUnits, ContentUnits, RunnerKinds);
        var plan = redliner.Build(sequenceValue, structureSections, contentSections, hasEvenAndOddHeaders);

        var placer = new RunnerPlacer(OutputDocument, Projection, RunnerKinds);
        // Only structure sections are passed here; content sections affect placement only through
        // the plan.
        placer.Place(plan, structureSections);
    }
}
