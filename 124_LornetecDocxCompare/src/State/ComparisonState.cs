/*
 * Holds the shared state for one comparison run: the config, the left and right input documents,
 * the revision document being written, id and reporting services, and per-part state for notes,
 * headers, footers and section breaks. The constructor builds the dependent helpers in order, so
 * each one is created after whatever it is given. ToPostprocessingContext passes the revision
 * document and the collected anchor remaps on to the next stage.
 * ResolveLocalCleanUpStrategyForDiff picks the diff cleanup mode from the config and from a
 * language check done once per document at construction. Dispose releases the special character
 * manager and both input documents.
 */
using Lornetec.CDiff;
using Lornetec.Docx.Compare.Codecs;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Compare.Diff.SpecialHandling;
using Lornetec.Docx.Compare.OtherOpenXmlParts.Runners;
using Lornetec.Docx.Compare.Preprocessing;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Ids;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Chars;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Compare.State;

internal sealed class ComparisonState : IDisposable
{
    public DocxCompareConfig Config { get; }

    public DocxCompareConfigHelper ConfigHelper { get; }

    public SpecialCharacterManager SpecialCharacterManager { get; }

    public XElementCodec XElementCodec { get; }

    public OperationTagger OperationTagger { get; }

    public IReadOnlyDocxDocument LeftDocument { get; }

    public IReadOnlyDocxDocument RightDocument { get; }

    public DocxDocument RevisionDocument { get; }

    public DocxPartContext PartContext { get; } = new DocxPartContext();

    public UniqueIdManager UniqueIdManager { get; }

    public DocxReporting DocxReporting { get; }

    public NotesState<FootnoteId> FootnotesState { get; } = new();

    public NotesState<EndnoteId> EndnotesState { get; } = new();

    public RunnerState HeadersState { get; }

    public RunnerState FootersState { get; }

    public SectionBreaksState SectionBreaksState { get; }

    public PreAlignedElements PreAlignedElements { get; } = new PreAlignedElements();

    public CancellationToken? CancellationToken { get; }

    /// <summary>
    /// Filled during comparison and passed by reference to the postprocessing context as
    /// TocAnchorRemap.
    /// </summary>
    public readonly List<BookmarkAnchorAligner.AnchorRemapResult> AnchorRemaps = new();

    private bool IsLeftDocumentChinese { get; }

    private bool IsRightDocumentChinese { get; }

    public ComparisonState(
        DocxCompareConfig config,
        IReadOnlyDocxDocument left,
        IReadOnlyDocxDocument right,
        DocxDocument revision,
        UniqueIdManager idManager,
        DocxReporting docxReporting,
        ITimeService timeService,
        CancellationToken? cancellationToken)
    {
        Config = config;
        CancellationToken = cancellationToken;
        LeftDocument = left;
        RightDocument = right;
        UniqueIdManager = idManager;
        DocxReporting = docxReporting;
        RevisionDocument = revision;
        // Each RunnerState pairs the header or footer reference sets collected from the left and
        // right documents by element name.
        HeadersState = new RunnerState(
            RunnerReferenceSetCollection.From(left, W.headerReference),
            RunnerReferenceSetCollection.From(right, W.headerReference));
        FootersState = new RunnerState(
            RunnerReferenceSetCollection.From(left, W.footerReference),
            RunnerReferenceSetCollection.From(right, W.footerReference));
        SectionBreaksState = new(left, right);
        SpecialCharacterManager = new SpecialCharacterManager(left, right);
        // PreAlignedElements is initialized at its declaration, which runs before this body, and
        // SpecialCharacterManager was assigned on the line above, so both are ready here.
        XElementCodec = new(SpecialCharacterManager, config, PreAlignedElements, cancellationToken);
        // The tagger receives this object before IsLeftDocumentChinese, IsRightDocumentChinese and
        // ConfigHelper are assigned.
        OperationTagger = new(this);
        IsLeftDocumentChinese = IsChineseDoc(LeftDocument);
        IsRightDocumentChinese = IsChineseDoc(RightDocument);
        ConfigHelper = new DocxCompareConfigHelper(timeService, config, idManager);
    }

    public PostprocessingContext ToPostprocessingContext()
    {
        return new PostprocessingContext
        {
            RevisionDocument = RevisionDocument,
            TocAnchorRemap = AnchorRemaps
        };
    }

    /// <summary>
    /// The ideographic strategy applies only when both documents pass the language check; otherwise
    /// the configured resolution decides, and any unlisted resolution value throws.
    /// </summary>
    public LocalCleanupStrategy ResolveLocalCleanUpStrategyForDiff()
    {
        if (IsLeftDocumentChinese && IsRightDocumentChinese)
            return LocalCleanupStrategy.IdeographicLanguage;

        return Config.ComparisonResolution switch
        {
            ComparisonResolution.CharacterLevel => LocalCleanupStrategy.CharacterLevel,
            ComparisonResolution.WordLevel => LocalCleanupStrategy.InvalidateWords,
            _ => throw new InvalidOperationException("unknown resolution")
        };
    }

    /// <summary>
    /// Joins w:t text in document order and stops after the first run that pushes the length past
    /// 1000, so the sample can be somewhat longer than 1000.
    /// </summary>
    private static bool IsChineseDoc(IReadOnlyDocxDocument doc)
    {
        var textBuilder = new System.Text.StringBuilder();

        foreach (var text in doc.MainDocxPart.XRoot.Descendants(W.t))
        {
            textBuilder.Append(text.Value);

            // perform a shallow comparison on the first 1000 characters
            if (textBuilder.Length > 1000)
                break;
        }

        // The ideographic count must exceed the larger of 10 and half the sample length: 30
        // characters need at least 16, 12 characters need 11, and an empty document is never
        // detected.
        return textBuilder.ToString().CountOfIdeographicCharacters() > System.Math.Max(10, textBuilder.Length / 2);
    }

    /// <summary>
    /// RevisionDocument is not disposed here.
    /// </summary>
    public void Dispose()
    {
        SpecialCharacterManager.Dispose();
        LeftDocument.Dispose();
        RightDocument.Dispose();
    }
}
