/*
 * Builds a redlined document from two inputs by sequence alignment: the orientation picks the side
 * whose clone becomes the output and the side whose clone supplies content. Both clones are
 * normalised, stamped with source paragraph IDs and flattened by extractors sharing one
 * special-character manager; the sequences are diffed, moves detected, full rewrites split and
 * revisions projected into the output body. Notes, comments and any enabled headers and footers
 * are then handled against the same compared sequence, followed by move ranges and closing passes.
 */
namespace Lornetec.Docx.Compare.LayoutAgnostic;

using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Compare.Diff.SpecialHandling;
using Lornetec.Docx.Compare.LayoutAgnostic.Runners;
using Lornetec.Docx.Compare.Preprocessing;
using Lornetec.Docx.Compare.Preprocessing.Steps;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Colours;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Xml;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

/// <summary>
/// Compares two documents on sequence alignment alone: paragraphs are flattened
/// into a stream and diffed with the shared character comparer, and the revisions
/// are projected back onto an output that keeps <b>the document's own structure</b>.
/// </summary>
internal sealed class LayoutAgnosticDocxComparer
{
    private readonly ITimeService mTimeService;

    /// <summary>
    /// Which side supplies the document's structure and which its content.
    /// </summary>
    private readonly LayoutAgnosticOrientation mOrientation;

    public LayoutAgnosticDocxComparer(ITimeService timeService, LayoutAgnosticOrientation orientation)
    {
        mTimeService = timeService;
        mOrientation = orientation;
    }

    /// <summary>
    /// Materialises the revisions, as a <b>new</b> document. Neither input is
    /// altered: both are cloned to the transitional schema up front, and the
    /// document returned is built entirely from clones.
    /// </summary>
    public DocxDocument Compare(
            IReadOnlyDocxDocument leftDocument,
            IReadOnlyDocxDocument rightDocument,
            DocxCompareConfig config,
            CancellationToken? cancellationToken)
    {
        // The with expression makes a copy, so the caller's config is untouched while every later
        // step here sees whitespace changes ignored, whatever was requested.
        config = config with { IgnoreWhitespaceChanges = true };
        var structureSide = mOrientation.StructureSide.Select(leftDocument, rightDocument);
        var contentSide = mOrientation.ContentSide.Select(leftDocument, rightDocument);
        // This clone is the returned document, so unlike the content clone below it is not
        // disposed here.
        var output = structureSide.Clone(isEditable: true).ToTransitionalSchema();

        using var derived = contentSide.Clone(isEditable: true).ToTransitionalSchema();

        var preprocessingContext = new PreprocessingContext
        {
            TimeService = mTimeService,
            DocxCompareConfig = config
        };

        // Both clones get identical normalisation before hidden-text removal and the compatibility
        // transforms, so their extracted text is comparable.
        NormaliseWorkingDocument(output, preprocessingContext);
        NormaliseWorkingDocument(derived, preprocessingContext);

        if (!config.CompareHiddenText)
        {
            new HiddenTextPreprocessor(preprocessingContext).Preprocess(output);
            new HiddenTextPreprocessor(preprocessingContext).Preprocess(derived);
        }

        // The content side always gets the compatibility transforms; the
        // structure side only when its structure comes from a PDF.
        ApplyCompatTransforms(derived);

        if (config.LayoutAgnosticStructureFromPdf)
            ApplyCompatTransforms(output);

        // Stamping follows every normalising step and precedes extraction, so the paragraphs
        // extracted carry their side's marker.
        SourceParagraphIds.Stamp(output, mOrientation.StructureSide);
        SourceParagraphIds.Stamp(derived, mOrientation.ContentSide);

        // A null token means no cancellation; otherwise the token is checked at each phase
        // boundary like this one.
        cancellationToken?.ThrowIfCancellationRequested();

        var isCaseInsensitive = config.CaseSensitivity == CaseSensitivity.IgnoreCase;

        // One manager spans both documents and is shared by every sentinel allocator, the affix
        // tagger and the move detector; it is disposed when Compare returns.
        using var specialCharacterManager = new SpecialCharacterManager(output, derived);

        var imageSentinels = new ImageSentinelAllocator(
            specialCharacterManager,
            usePerceptualMatching: true,
            background: ResolveDocumentBackground(output));

        var pageFieldSentinels = new PageFieldSentinelAllocator(specialCharacterManager);

        var noteSentinels = new NoteReferenceSentinelAllocator(specialCharacterManager);

        // Only the structure extractor gets the note-reference allocator, and its FootnoteMarks
        // and EndnoteMarks are what the note cleaner receives later.
        var structureExtractor = new ParagraphExtractor(
                includeSources: true,
                foldCaps: true,
                embedSentinels: imageSentinels,
                noteRefSentinels: noteSentinels,
                pageFieldSentinels: pageFieldSentinels,
                compareImages: config.CompareImages,
                compareMathEquations: config.CompareMathEquations,
                ignoreCase: isCaseInsensitive);

        var contentExtractor = new ParagraphExtractor(
                includeSources: true,
                foldCaps: true,
                embedSentinels: imageSentinels,
                noteRefSentinels: null,
                pageFieldSentinels: pageFieldSentinels,
                compareImages: config.CompareImages,
                compareMathEquations: config.CompareMathEquations,
                ignoreCase: isCaseInsensitive);

        var structureParagraphs = structureExtractor.ExtractFlat(output);
        var contentParagraphs = contentExtractor.ExtractFlat(derived);

        cancellationToken?.ThrowIfCancellationRequested();

        // Comment paragraphs are compared as their own sequence, and only when
        // comments are compared.
        var compareComments = config.CommentOptions == CommentOptions.CompareComments;

        // Without comment comparison both comment sequences are empty arrays, so the paragraph
        // comparer gets no comment paragraphs.
        var commentParagraphsStructure = compareComments
            ? structureExtractor.ExtractComments(output)
            : System.Array.Empty<ParagraphUnit>();
        var commentParagraphsContent = compareComments
            ? contentExtractor.ExtractComments(derived)
            : System.Array.Empty<ParagraphUnit>();

        // Structure paragraphs go first, content second; this one sequence feeds move detection,
        // rewrite splitting, break trimming, projection and the note, comment and header/footer
        // steps.
        var comparedParagraphs = DocxParagraphComparer.Compare(
            structureParagraphs,
            contentParagraphs,
            commentParagraphsStructure,
            commentParagraphsContent);

        cancellationToken?.ThrowIfCancellationRequested();

        // Each runner store covers its own side's document.
        var structureRunnerStore = new RunnerUnitStore(output, () => new ParagraphExtractor(
            includeSources: true,
                foldCaps: true,
            embedSentinels: imageSentinels,
            noteRefSentinels: null,
            pageFieldSentinels: pageFieldSentinels,
            compareImages: config.CompareImages,
            compareMathEquations: config.CompareMathEquations,
            ignoreCase: isCaseInsensitive));
        // Each store builds extractors on demand with the shared allocators and no note-reference
        // sentinels; the stores are used again only by the header/footer comparer.
        var contentRunnerStore = new RunnerUnitStore(derived, () => new ParagraphExtractor(
            includeSources: true,
                foldCaps: true,
            embedSentinels: imageSentinels,
            noteRefSentinels: null,
            pageFieldSentinels: pageFieldSentinels,
            compareImages: config.CompareImages,
            compareMathEquations: config.CompareMathEquations,
            ignoreCase: isCaseInsensitive));
        // Runner units are precomputed over each document's sections before projection rewrites
        // the output.
        structureRunnerStore.Precompute(RunnerSectionModel.Sections(output));
        contentRunnerStore.Precompute(RunnerSectionModel.Sections(derived));

        // The same affix tagger goes to move detection, the projector and the header/footer
        // comparer.
        var affixTagger = OperationTagger.BuildAffixTagger(specialCharacterManager, config);

        // Moves are detected before the full rewrite splitting replaces the sequence.
        var moveMap = config.DetectMoves
            ? LayoutAgnosticMoveDetector.Detect(comparedParagraphs, specialCharacterManager, affixTagger)
            : MoveMap.Empty;

        // From here on every step uses the split sequence; only the move map was built from the
        // unsplit one.
        comparedParagraphs = FullRewriteSplitter.Split(comparedParagraphs, mOrientation);

        // One ID manager and config helper serve every later step that writes revisions, through
        // to move-range marking.
        var uniqueIdManager = new UniqueIdManager();
        var docxConfigHelper = new DocxCompareConfigHelper(mTimeService, config, uniqueIdManager);

        // Media is imported from the content clone's main part into the output's, with a style map
        // between the two documents.
        var newMediaImporter = new MediaImporter(
            derived.MainDocxPart,
            output.MainDocxPart,
            ContentStyleMap.Between(derived, output));

        var outputBodyElement = output.MainDocxPart.XRoot.Element(XNames.W.body);

        // Trimming happens only for PDF structure, and before projection, against both bodies and
        // the compared sequence.
        if (config.LayoutAgnosticStructureFromPdf)
        {
            ArtificialBreakTrimmer.Trim(
                    outputBodyElement,
                    derived.MainDocxPart.XRoot.Element(XNames.W.body),
                    comparedParagraphs);
        }

        var projector = new RevisionProjector(
            docxConfigHelper,
            mOrientation,
            newMediaImporter,
            config.LayoutAgnosticStructureFromPdf,
            moveMap,
            affixTagger);

        projector.Project(comparedParagraphs, outputBodyElement);

        cancellationToken?.ThrowIfCancellationRequested();

        // Footnotes and endnotes live in their own parts, which the body
        // projection does not touch.
        NoteRevisionCleaner.Clean(
            output,
            comparedParagraphs,
            mOrientation,
            docxConfigHelper,
            structureExtractor.FootnoteMarks,
            structureExtractor.EndnoteMarks);

        // Comments project by the same aligned matching as the body, and the
        // result replaces whichever comments part the structure side carried.
        if (compareComments)
        {
            // Comments are matched through the compared sequence, then their content is redlined
            // using config.Redline.
            CommentProjector.Project(output, derived, comparedParagraphs, mOrientation, docxConfigHelper);
            CommentContentRedliner.Redline(output, config.Redline);
        }
        else
        {
            TreatCommentsAsBoundingContent(
                output, derived, comparedParagraphs, config.CommentOptions, docxConfigHelper);
        }

        // Headers and footers are compared when enabled.
        var headerFooterParentTags = new System.Collections.Generic.List<XName>();

        if (config.CompareHeaders)
            headerFooterParentTags.Add(XNames.W.headerReference);

        if (config.CompareFooters)
            headerFooterParentTags.Add(XNames.W.footerReference);

        // With neither headers nor footers enabled the list stays empty and this comparison is
        // skipped.
        if (headerFooterParentTags.Count > 0)
        {
            HeaderFooterComparer.Compare(
                output,
                derived,
                comparedParagraphs,
                mOrientation,
                docxConfigHelper,
                config.LayoutAgnosticStructureFromPdf,
                pageFieldSentinels,
                affixTagger,
                structureRunnerStore,
                contentRunnerStore,
                headerFooterParentTags);
        }

        // Move ranges are marked only after every projection step has written into the body.
        LayoutAgnosticMoveRangeMarker.Apply(outputBodyElement, docxConfigHelper);

        // Drawing IDs are made unique across the whole output after content-side material has been
        // imported.
        DrawingIdDeduplicator.EnsureUnique(output);

        UuidUtils.RemoveUuidsFromMarkupInContentParts(output);

        if (config.SuppressCellRevisionMarkers)
            SuppressCellRevisions.Convert(output);

        new IgnoreLornetecSchema().Postprocess(output);

        return output;
    }

    /// <summary>
    /// Without comment comparison, keeps or drops the structure side's comments
    /// and imports the content side's comments verbatim, according to which of
    /// the original and modified comments are to be shown.
    /// </summary>
    private void TreatCommentsAsBoundingContent(
            DocxDocument structure,
            DocxDocument derived,
            ComparedParagraphSequence paragraphs,
            CommentOptions mode,
            DocxCompareConfigHelper helper)
    {

        // ShowModifiedAndOriginal sets both flags; ShowOriginal sets only the first, ShowModified
        // only the second; any other mode sets neither.
        var structureSideShown = mode is CommentOptions.ShowModifiedAndOriginal or CommentOptions.ShowOriginal;
        var contentSideShown = mode is CommentOptions.ShowModifiedAndOriginal or CommentOptions.ShowModified;

        // Orientation swaps the mapping: with StructureIsModified false and ShowModified,
        // contentSideShown is true and structureSideShown false, so modifiedShown is false and
        // originalShown true.
        var modifiedShown = mOrientation.StructureIsModified
                ? contentSideShown
                : structureSideShown;

        var originalShown = mOrientation.StructureIsModified
                ? structureSideShown
                : contentSideShown;

        // In that example the structure comments are stripped and the content side's are imported;
        // a mode setting neither flag strips and imports nothing.
        if (!modifiedShown)
            CommentStripper.StripStructureComments(structure);

        if (originalShown)
            CommentProjector.ImportVerbatim(structure, derived, paragraphs, helper);
    }

    /// <summary>
    /// Only the red, green and blue channels of the theme's document background reach the colour
    /// used for perceptual image matching.
    /// </summary>
    private static Color ResolveDocumentBackground(IReadOnlyDocxDocument document)
    {
        var backgroundColour = ThemeCache.From(document).DocumentBackground;
        return Color.FromPixel(new Rgba32(backgroundColour.R, backgroundColour.G, backgroundColour.B));
    }

    private static void NormaliseWorkingDocument(
            DocxDocument document,
            PreprocessingContext preprocessingContext)
    {
        // Simplification before field handling.
        MarkupSimplifier.SimplifyMarkupInPlace(document, preprocessingContext);

        // Complex fields are removed, except page-dependent fields and fields
        // without a cached result.
        ComplexFieldTransformer.RemoveComplexFields(
                document,
                RemoveOptions.KeepPageDependentFields | RemoveOptions.KeepFieldsWithoutCache);

        DynamicContentCleaner.RemoveDynamicContent(document);

        // Numbering is hard-coded last, after simplification, field removal and dynamic-content
        // removal.
        NumberingHardCoder.ReplaceNumberingStylesWithActualNumbering(document);
    }

    /// <summary>
    /// The PDF-equivalent compatibility transforms.
    /// </summary>
    private static void ApplyCompatTransforms(DocxDocument document)
    {
        // These run on the content clone always and on the output only for PDF structure, each
        // time after normalisation and hidden-text removal.
        TableOfContentsCompatTransform.ReplaceDotsWithTabStop(document);

        TextBoxAutofitCompat.RemoveNoAutofit(document);
    }
}
