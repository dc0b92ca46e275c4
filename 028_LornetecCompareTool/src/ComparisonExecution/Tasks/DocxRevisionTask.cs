/*
 * Runs the document comparison that yields a revision DOCX, or skips it when the settings supply a
 * precomputed revision. Without a precomputed revision, Run sends the runner either a
 * DocxTextOnlyCompareRequest for text-only output or a DocxCompareRequest otherwise. Both request
 * types carry the DocxCompareConfig that BuildDocxConfig maps from the redline profile and
 * settings. ResolveCompatibilityMode picks the compatibility mode from the original input
 * extensions. BuildDocxConfig and ShouldEnableTrackRevisions are internal static, so they need no
 * task instance. The telemetry event name depends on the output type.
 */
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Configuration;
using Lornetec.Docx.Compare.Config;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.CompareTool.ComparisonExecution.Tasks;

public sealed class DocxRevisionTask : ComparisonTaskBase<DocxCompareResponse>
{
    public delegate DocxRevisionTask Factory(
        PreprocessedComparisonContext context,
        CancellationToken cancellationToken);

    private static readonly ILog Log = LogManager.GetLogger(typeof(DocxRevisionTask));

    private readonly PreprocessedComparisonContext Context;
    private readonly CancellationToken CancellationToken;
    private readonly IRunnersService RunnersService;
    private readonly IDesktopSettingsProvider DesktopSettingsProvider;
    private readonly ITempFileFactory TemporaryFileFactory;
    /// <summary>
    /// Re-read from Context on each use; it chooses both the request type and the telemetry event
    /// name.
    /// </summary>
    private bool IsTextOnlyOutput => Context.OutputType == ComparisonOutput.TextOnly;

    public DocxRevisionTask(
        PreprocessedComparisonContext context,
        CancellationToken cancellationToken,
        IRunnersService runnersService,
        IDesktopSettingsProvider desktopSettingsProvider,
        ITempFileFactory tempFileFactory)
    {
        Context = context;
        CancellationToken = cancellationToken;
        RunnersService = runnersService;
        DesktopSettingsProvider = desktopSettingsProvider;
        TemporaryFileFactory = tempFileFactory;
    }

    public override ComparisonStep Name => ComparisonStep.DocxCompare;

    public Task<DocxCompareResponse> Run()
    {
        return SetResult(Core());

        Task<DocxCompareResponse> Core()
        {
            CancellationToken.ThrowIfCancellationRequested();

            // The precomputed branch bypasses the runner and CreateTrackingContext, so no tracked
            // runner call is made for it; cancellation is still checked first.
            FilePath? precomputedRevision = Context.Settings.PrecomputedRevision;
            if (precomputedRevision != null)
            {
                var response = CreateResponseWithPrecomputedRevision(precomputedRevision);
                return Task.FromResult(response);
            }
            else
            {
                var request = CreateRequest(Context);
                return RunnersService
                    .RunAsync<DocxCompareResponse>(request, CancellationToken)
                    .WithTracking(CreateTrackingContext());
            }
        }
    }

    private DocxCompareResponse CreateResponseWithPrecomputedRevision(FilePath precomputedRevision)
    {
        Log.Info($"Using precomputed revision for {Context.Id} instead of comparing");

        // The response points at the temp factory's copy, not at the path supplied in the
        // settings.
        var persistentFilePath = TemporaryFileFactory.AsCopyOfExistingFile(precomputedRevision).FilePath;
        // The request id is generated locally with GuidExtensions.Identifier(6) because no runner
        // request exists; the context id is still Context.Id.
        var response = new DocxCompareResponse(GuidExtensions.Identifier(6), Context.Id)
        {
            RevisionDocxFilePath = persistentFilePath,
        };

        return response;
    }

    private RequestBase CreateRequest(PreprocessedComparisonContext context)
    {
        // Built once before the branch so both request types share the same config; the desktop
        // FreeTextFont ends up as TextOnlyFontFamily.
        DocxCompareConfig config = BuildDocxConfig(context, DesktopSettingsProvider.FreeTextFont);

        // Text-only comparison uses a separate request type.
        if (IsTextOnlyOutput)
        {
            return new DocxTextOnlyCompareRequest(context.Id)
            {
                LeftFilePath = context.Left.FilePath,
                RightFilePath = context.Right.FilePath,
                DocxCompareConfigOverwrite = config,
            };
        }

        // Only the full DOCX request has AsRedlineView, which RedlineViewRouting decides from the
        // context and the config just built.
        return new DocxCompareRequest(context.Id)
        {
            LeftDocxFilePath = context.Left.FilePath,
            RightDocxFilePath = context.Right.FilePath,
            DocxCompareConfigOverwrite = config,
            AsRedlineView = RedlineViewRouting.ComparesForView(context, config),
        };
    }

    internal static DocxCompareConfig BuildDocxConfig(
        PreprocessedComparisonContext context,
        string freeTextFont)
    {
        var redlineProfile = context.RedlineProfile;
        // When StyleChangesEnabled is false, all four style flags below come out false; for
        // example, FontChanges|LayoutChanges with StyleChangesEnabled false gives four false
        // flags.
        StyleChangeConfig styleChangeConfig = redlineProfile.StyleChangesEnabled
            ? redlineProfile.StyleChangeConfig
            : StyleChangeConfig.None;

        // Author falls back to "Lornetec" when RedlineAuthor is null. The enum casts convert by
        // numeric value, so the profile and config enums must line up member for member.
        // Initializers run in order, so ResolveCompatibilityMode sets its out variables before
        // LayoutAgnosticStructureSide and LayoutAgnosticStructureFromPdf read them. Output
        // validation is switched off.
        var config = new DocxCompareConfig()
        {
            Author = context.RedlineAuthor ?? "Lornetec",
            ComparisonResolution = (Lornetec.Docx.Compare.Config.ComparisonResolution)redlineProfile.ComparisonResolution,
            CaseSensitivity = (Lornetec.Docx.Compare.Config.CaseSensitivity)redlineProfile.CaseSensitivity,

            // Comparison content settings.
            CompareBulletsAndNumbering = redlineProfile.CompareBulletsAndNumberings,
            CompareTables = redlineProfile.CompareTables,
            CompareImages = redlineProfile.CompareImages,
            CompareTextBoxes = redlineProfile.CompareTextBoxes,
            CompareHeaders = redlineProfile.CompareHeaders,
            CompareFooters = redlineProfile.CompareFooters,
            CompareFootnotesAndEndnotes = redlineProfile.CompareFootnotesAndEndnotes,
            CompareFootnoteNumbering = redlineProfile.CompareFootnoteNumbering,
            SuppressCellRevisionMarkers = context.Settings.SuppressCellRevisionMarkers,
            CompareCoverPage = redlineProfile.CompareCoverPage,
            CompareHiddenText = redlineProfile.CompareHiddenText,
            CompareTablesOfContents = redlineProfile.CompareTablesOfContents,
            CompareWatermarks = redlineProfile.CompareWatermarks,

            // Comment settings.
            CommentOptions = (CommentOptions)redlineProfile.CommentOption,
            PreserveAcceptedComments = redlineProfile.PreserveAcceptedComments,

            // DOCX compare compatibility settings.
            DocxCompareCompatibilityMode = ResolveCompatibilityMode(context, out Side? layoutAgnosticStructureSide, out bool layoutAgnosticStructureFromPdf),
            LayoutAgnosticStructureSide = layoutAgnosticStructureSide,
            LayoutAgnosticStructureFromPdf = layoutAgnosticStructureFromPdf,

            // Additional comparison settings.
            CompareMathEquations = redlineProfile.CompareMathEquations,
            DetectMoves = redlineProfile.MovesEnabled,
            DetectMovesIntoLargerEdits = redlineProfile.DetectMovesIntoLargerEdits,
            FlattenDynamicContent = redlineProfile.FlattenDynamicContent,
            IgnoreChangesToQuotationMarks = redlineProfile.IgnoreChangesToQuotationMarks,
            IgnoreWhitespaceChanges = redlineProfile.IgnoreWhitespaceChanges,

            // Style change settings.
            StyleChanges = new DocxStyleChangeOptions(
                fontChangesFlag: styleChangeConfig.HasFlag(StyleChangeConfig.FontChanges),
                textStylingFlag: styleChangeConfig.HasFlag(StyleChangeConfig.TextStyling),
                miscellaneousFlag: styleChangeConfig.HasFlag(StyleChangeConfig.Miscellaneous),
                layoutChangesFlag: styleChangeConfig.HasFlag(StyleChangeConfig.LayoutChanges)),

            // Redline settings.
            Redline = redlineProfile.RedlineMarkupScheme,
            Output = new DocxOutputOptions
            {
                RunValidation = false,
            },
            EnableTrackRevisions = ShouldEnableTrackRevisions(context),
            TextOnlyFontFamily = freeTextFont,
        };

        return config;
    }

    /// <summary>
    /// Decides the <see cref="DocxCompareConfig.DocxCompareCompatibilityMode"/> ("layout-agnostic" / "layout-aware" / "standard")
    /// from the output type and the extensions of the original input files.
    /// </summary>
    private static DocxCompareCompatibilityMode ResolveCompatibilityMode(
        PreprocessedComparisonContext context,
        out Side? layoutAgnosticStructureSide,
        out bool layoutAgnosticStructureFromPdf)
    {
        // Defaults for every path that is not layout-agnostic: no structure side and no PDF
        // structure.
        layoutAgnosticStructureSide = null;
        layoutAgnosticStructureFromPdf = false;

        // Uses the extensions of the original input file names, not of the Left and Right file
        // paths that the requests send.
        FileExtension leftExtension = context.LeftInput.OriginalFileName.Extension;
        FileExtension rightExtension = context.RightInput.OriginalFileName.Extension;

        // A DOCX side is preferred for structure, and Left wins when both sides are DOCX. Left
        // DOCX with right PDF gives Left; left PDF with right DOCX gives Right; PDF with PDF gives
        // Right with FromPdf true.
        if (LayoutAgnosticRedlineRouting.UsesLayoutAgnostic(context.OutputType, leftExtension, rightExtension))
        {
            if (leftExtension.IsDocx())
            {
                layoutAgnosticStructureSide = Side.Left;
            }
            else if (rightExtension.IsDocx())
            {
                layoutAgnosticStructureSide = Side.Right;
            }
            else
            {
                // PDF ⨯ PDF: take the structure from the right operand's PDF.
                layoutAgnosticStructureSide = Side.Right;
                layoutAgnosticStructureFromPdf = true;
            }

            // All three layout-agnostic cases return the same mode and differ only in the out
            // values.
            return DocxCompareCompatibilityMode.LayoutAgnosticFromPdf;
        }

        // When the input is not layout-agnostic, a PDF on either side gives FromPdf, and no PDF
        // gives None.
        if (leftExtension.IsPdf() || rightExtension.IsPdf())
        {
            return DocxCompareCompatibilityMode.FromPdf;
        }

        return DocxCompareCompatibilityMode.None;
    }

    /// <summary>
    /// Returns false only for WordOpenMode.Edit; every other open mode enables tracked revisions.
    /// </summary>
    internal static bool ShouldEnableTrackRevisions(PreprocessedComparisonContext context)
    {
        // We disallow tracked revisions in "Edit mode".
        return context.Settings.WordOpenMode != WordOpenMode.Edit;
    }

    /// <summary>
    /// Text-only output is reported as DocxFreeTextTask and all other output as DocxRevisionTask;
    /// only the runner path uses this.
    /// </summary>
    private TrackingContext CreateTrackingContext() => Telemetry.TrackingContextFactory.ForComparisonTask(
        Log, Context, IsTextOnlyOutput ? StatisticsEventName.DocxFreeTextTask : StatisticsEventName.DocxRevisionTask);
}
