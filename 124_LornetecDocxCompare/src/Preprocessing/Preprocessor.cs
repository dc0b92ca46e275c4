using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Compare.OtherOpenXmlParts;
using Lornetec.Docx.Compare.Preprocessing.Steps;
using Lornetec.Docx.Compare.Preprocessing.Steps.NumberingAlignment;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing;

/// <summary>
/// Runs a fixed, ordered list of steps over both documents before comparison and undoes them in
/// reverse order afterwards.
/// </summary>
internal class Preprocessor
{
    private readonly DocxCompareConfig _config;
    private readonly DocxReporting _docxReporting;
    private readonly ITimeService _timeService;
    private readonly CancellationToken? _cancellationToken;
    private readonly List<IProcessingStep> _processingSteps;
    private readonly PreprocessingContext _context;

    public Preprocessor(DocxCompareConfig config, DocxReporting docxReporting, ITimeService timeService, CancellationToken? cancellationToken)
    {
        _config = config;
        _docxReporting = docxReporting;
        _timeService = timeService;
        _cancellationToken = cancellationToken;

        _context = new PreprocessingContext { DocxCompareConfig = _config, TimeService = timeService };

        // Order of these steps is important. Some steps need to be don before others.
        _processingSteps =
        [
            new HACK_MoveZeroWeightElementsFromTableRows(),
            new DetachExternalData(),
            new EmbedAltChunks(),      // This needs to be done before adding default parts because embedded docs reference parts which we must not overwrite
            new TestForInvalidContent(),
            new AddDefaultParts(),
            new PictWatermarksTransform(_context),
            new PreprocessVml(),       // This replaces some of the PICT elements with DRAWING one. Should be done before pict watermarks simplify
            new RemoveEmptyHyperlinks(),
            new RemoveNonexistentStyleReferences(),
            new RecoverMissingStyleIds(),
            new PdfCompatibilityTransforms(_context),
            new TextCompatibilityTransform(_context), // This needs to be done after vml and fields are normalized
            new FlattenDynamicContent(_context), // This should be done before cached runners are added into simple or complex fields that may be stripped out
            new TextCapsTransform(_context),
            new WrapWhiteSpaceTransform(_context),
            new ReplaceReservedWhitespaceCharacters(),
            new MakePreferredCellWidthsAbsolute(), // Not strictly needed, but allows us to use variable column widths more
            new ConsolidateTableGridCols(_context),
            new TagUnwrapTransform(_context),
            new ComplexFieldTransform(),
            new ListNumTransform(_context),
            new CleanCachedRunnerFields(_context),
            new HiddenTextPreprocessor(_context),
            new WrapTocFields(),   // This should be done right before EnsureUniqueIds()
            new ConvertComplexHyperlinksToSimpleHyperlinks(), // This should be done before EnsureUniqueIds()
            new EnsureUniqueIds(_context),
            new TransformLastSectPr(),
            new InsertEndOfCellMarkers(_context), // Depends on XIDs
            new SuppressCellRevisions(_context), // This should not be done before InsertEndOfCellMarkers()
            new AddFootnoteReferenceNumbering(_context), // Allows the distinction between moved/copied footnotes,
            new CleanInvalidCommentReferences(),
            new ProcessEvenRunners(), // Dependants to the WrapWhiteSpace to avoid offset into cached text. Need to be before HeadingDetection
            new HeadingDetection(_context),
            new AlignNumberingChanges(_context),
            new NumberingTransform(_context), // Numbers and bullets do not get correctly aligned if this is done before the HeadingDetection
            new AddUuidsToElementsInContentParts(),
            new RemoveRevisionsFromBlankRuns(),
            new UpdateNamespaceDeclarations(),
            new IgnoreLornetecSchema(),
            new AddParagraphIndex()
        ];
    }

    public ComparisonState Preprocess(IReadOnlyDocxDocument leftDocument, IReadOnlyDocxDocument rightDocument)
    {
        var leftOriginal = SimplifyDocument(leftDocument);
        var rightOriginal = SimplifyDocument(rightDocument);

        // Special IDs from both documents are registered before any step runs, so IDs assigned
        // later cannot collide with them.
        NotesPreprocessor.AddSpecialIdsToUniqueIdManager(_context.UniqueIdManager, leftOriginal);
        NotesPreprocessor.AddSpecialIdsToUniqueIdManager(_context.UniqueIdManager, rightOriginal);

        // Both documents go through the same step instances and share one context, so steps must
        // not keep per-document state that one document's run would overwrite for the other.
        Preprocess(leftOriginal);
        Preprocess(rightOriginal);

        // This must follow preprocessing, because steps such as WrapTocFields and EnsureUniqueIds
        // may add or rename bookmarks.
        RemoveDuplicateBookmarkNames(leftOriginal, rightOriginal);

        // A deep copy of the right document, made before the numbering merge, so
        // MergeNumberingParts can write into it apart from rightOriginal.
        var rightStyled = (DocxDocument)rightOriginal.Clone(true);
        NumberingPartComparer.MergeNumberingParts(leftOriginal, rightOriginal, rightStyled);

        return new ComparisonState(_config, leftOriginal, rightOriginal, rightStyled, _context.UniqueIdManager, _docxReporting, _timeService, _cancellationToken);
    }

    private DocxDocument SimplifyDocument(IReadOnlyDocxDocument input)
    {
        // Works on a deep copy, so the caller's document is never modified.
        var document = input.Clone(true).ToTransitionalSchema();
        MarkupSimplifier.SimplifyMarkupInPlace(document, _context);

        return document;
    }

    private void Preprocess(DocxDocument document)
    {
        // Steps run strictly in list order. Postprocess walks the same list in reverse, so each
        // step's undo sees the markup it left behind.
        foreach (var processingStep in _processingSteps)
        {
            // Give a chance for external process to cancel this in case of timeout.
            _cancellationToken?.ThrowIfCancellationRequested();

            processingStep.Preprocess(document);
        }
    }

    public DocxDocument Postprocess(PostprocessingContext context)
    {
        var combinedDocument = context.RevisionDocument;
        // Reverse order mirrors Preprocess, so later transforms are undone before the earlier ones
        // they depend on.
        foreach (var processingStep in _processingSteps.EnumerateReversed())
        {
            // Give a chance for external process to cancel this in case of timeout.
            _cancellationToken?.ThrowIfCancellationRequested();

            processingStep.Postprocess(combinedDocument);
        }

        // These cleanups run after all steps have been undone, because they operate on the
        // restored markup.
        PageBreakDeduplicator.Deduplicate(combinedDocument);

        StyleCleaner.EnsureUniqueStyleNames(combinedDocument);

        // Only bookmarkStart names in the main part are renamed; bookmarkEnd elements match by id,
        // so they need no change.
        RemapAnchors(combinedDocument, context.TocAnchorRemap);

        RevisionProcessor.AcceptTableStyleChanges(combinedDocument);

        return combinedDocument;
    }

    /// <summary>
    /// Bookmark names that occur in both documents are removed from the left document only, so a
    /// name never shows up twice in the comparison.
    /// </summary>
    private static void RemoveDuplicateBookmarkNames(DocxDocument leftDocument, DocxDocument rightDocument)
    {
        static IEnumerable<string> GetBookmarkIdentifiers(DocxPart part)
        {
            return part.XRoot.AssertNotNull()
                .Descendants()
                .Where(static d => d.Name.IsAnyOf([XNames.W.bookmarkStart, XNames.W.bookmarkEnd]))
                .Select(static d => d.AttributeValue(XNames.W.name))
                .WhereNotNull();
        }

        var leftBookmarkNames = leftDocument.ContentParts.SelectMany(GetBookmarkIdentifiers).ToHashSet();
        var rightBookmarkNames = rightDocument.ContentParts.SelectMany(GetBookmarkIdentifiers).ToHashSet();

        var intersectingBookmarkNames = leftBookmarkNames.Intersect(rightBookmarkNames).ToHashSet();

        foreach (var part in leftDocument.ContentParts)
        {
            var skipBookmarks = new HashSet<string>();

            // ToArray takes a snapshot, so removing elements does not break the enumeration.
            foreach (var element in part.XRoot.AssertNotNull().Descendants().ToArray())
            {
                if (element.Name == XNames.W.bookmarkStart)
                {
                    var name = element.AttributeValue(XNames.W.name).AssertNotNull();
                    // Empty names are kept. A matching start records its id so the paired
                    // bookmarkEnd can be found later in the same part.
                    if (!string.IsNullOrEmpty(name) && name.IsAnyOf(intersectingBookmarkNames))
                    {
                        var id = element.AttributeValue(XNames.W.id).AssertNotNull();
                        skipBookmarks.Add(id);

                        element.Remove();
                    }
                }
                else if (element.Name == XNames.W.bookmarkEnd)
                {
                    var id = element.AttributeValue(XNames.W.id).AssertNotNull();
                    if (id.IsAnyOf(skipBookmarks))
                    {
                        // Ids are removed from the set once used, so a later reuse of the same id
                        // is not removed by mistake.
                        skipBookmarks.Remove(id);

                        element.Remove();
                    }
                }
            }
        }
    }

    private static void RemapAnchors(DocxDocument document, IEnumerable<BookmarkAnchorAligner.AnchorRemapResult> results)
    {
        var root = document.MainDocxPart.XRoot;

        // When several results map the same left name, the first mapping wins. ToDictionary cannot
        // throw here because the lookup keys are already distinct.
        var rename = results
            .SelectMany(static r => r.RightAnchorMap)
            .ToLookup(static pair => pair.Key, static pair => pair.Value)
            .ToDictionary(static group => group.Key, static group => group.First());

        foreach (var startElement in root.Descendants(XNames.W.bookmarkStart))
        {
            var name = startElement.Attribute(XNames.W.name)?.Value;
            if (name != null && rename.TryGetValue(name, out var rightName))
            {
                startElement.Attribute(XNames.W.name).AssertNotNull().SetValue(rightName);
            }
        }
    }
}
