using System.Diagnostics;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Compare.Preprocessing;
using Lornetec.Docx.Compare.State;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Xml;
using log4net;
using System.Threading;

namespace Lornetec.Docx.Compare;

/// <summary>
/// A DOCX comparison engine.
/// </summary>
public class DocxComparer
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(DocxComparer));

    private readonly ITimeService _timeService;
    private readonly DocxReporting _docxReporting;
    private readonly ITempFileFactory _tempFileFactory;

    /// <summary>
    /// Creates a new instance of the <see cref="DocxComparer" />.
    /// </summary>
    /// <param name="timeService">The time service to use for all timestamps in documents.</param>
    /// <param name="docxReporting">The DOCX reporting for technical information, warnings, and errors.</param>
    /// <param name="tempFileFactory">The temporary file provider for all temporary files.</param>
    public DocxComparer(ITimeService timeService, DocxReporting docxReporting, ITempFileFactory tempFileFactory)
    {
        _timeService = timeService;
        _docxReporting = docxReporting;
        _tempFileFactory = tempFileFactory;
    }


    /// <summary>
    /// Whether the comparison would switch to PDF compatibility mode: only when
    /// <see cref="DocxCompareConfig.DocxCompareCompatibilityMode"/> is Default and
    /// either input document looks like OCR output.
    /// </summary>
    /// <param name="leftPath">Left input document path.</param>
    /// <param name="rightPath">Right input document path.</param>
    /// <param name="config">The comparison config.</param>
    /// <returns><c>true</c> when the comparison would switch to PDF compatibility mode.</returns>
    public static bool DetectsPdfCompatibility(FilePath leftPath, FilePath rightPath, DocxCompareConfig config)
    {
        // Explicit modes are never overridden by detection, so both files are opened only in
        // Default mode.
        if (config.DocxCompareCompatibilityMode != Config.DocxCompareCompatibilityMode.None)
        {
            return false;
        }

        using var leftOriginal = Format.DocxDocument.Open(leftPath);
        using var rightOriginal = Format.DocxDocument.Open(rightPath);
        return DocxComparerCore.NeedsPdfCompatMode(leftOriginal, rightOriginal);
    }

    /// <summary>
    /// Compares two DOCX files and produces a DOCX file with revision marks.
    /// </summary>
    /// <param name="leftPath">The DOCX file of an original version of a document.</param>
    /// <param name="rightPath">The DOCX file of a revised version of a document.</param>
    /// <param name="config">The configuration for the whole comparison pipeline.</param>
    /// <returns>The path to the DOCX file with revision marks and the optional validation result.</returns>
    public DocxCompareResult Compare(FilePath leftPath, FilePath rightPath, DocxCompareConfig? config = null,
        CancellationToken? cancellationToken = default)
    {
        // A missing config means all defaults; a missing output path means a fresh temporary file
        // named revision.docx.
        config ??= new DocxCompareConfig();
        var newFilePath =
            config.Output.RevisionFilePath
            ?? _tempFileFactory.FromFileName("revision.docx").FilePath;

        Log.Debug($"Docx comparison starting. Output will be saved at: [{newFilePath}]");
        var comparer = new DocxComparerCore(_timeService, _docxReporting);
        using var revisionDocument = comparer.Compare(leftPath, rightPath, config, cancellationToken);
        // Tracking, the engine stamp and optional provenance ids are all applied before saving, so
        // they end up in the written file.
        revisionDocument.SetRevisionTracking(config.EnableTrackRevisions);
        RevisionStamp.Apply(revisionDocument);
        if (config.StampProvenance)
        {
            RevisionProvenance.Stamp(revisionDocument);
        }

        // Cancellation is checked last before saving, so a cancelled run never writes the output
        // file.
        cancellationToken?.ThrowIfCancellationRequested();
        revisionDocument.SaveAs(newFilePath);

        // Validation reads the saved file from disk, so it must come after SaveAs; the result is
        // null when validation is turned off.
        var validator = new Validation.ComparisonResultValidator(leftPath, rightPath, newFilePath, _docxReporting);
        var validationResult = config.Output.RunValidation ? validator.ValidateAndReport() : null;

        return DocxCompareResult.From(newFilePath, validationResult);
    }
}

/// <summary>
/// Runs one comparison over already opened documents and returns the revision document; the caller
/// saves it.
/// </summary>
internal sealed class DocxComparerCore
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(DocxComparerCore));

    private readonly ITimeService _timeService;
    private readonly DocxReporting _docxReporting;

    private readonly Format.IDocxDocumentFactory _documentFactory;

    public DocxComparerCore(ITimeService timeService,
        DocxReporting docxReporting,
        Format.IDocxDocumentFactory? documentFactory = null)
    {
        _timeService = timeService;
        _docxReporting = docxReporting;
        _documentFactory = documentFactory ?? new Format.DocxDocumentFactory();
    }

    public Format.DocxDocument Compare(FilePath leftPath,
        FilePath rightPath,
        DocxCompareConfig config,
        CancellationToken? cancellationToken)
    {
        Log.Debug($"DocxCompare about to start with the following files: [{leftPath}][{rightPath}]");
        Log.Debug($"File lengths: [{new FileInfo(leftPath).Length}][{new FileInfo(rightPath).Length}]");

        var stopwatch = new Stopwatch();
        stopwatch.Start();

        // The input documents are disposed when this method returns, but the returned revision
        // document stays open.
        using var leftDocument = _documentFactory.Open(leftPath);
        using var rightDocument = _documentFactory.Open(rightPath);

        // The check uses the content type of the main part, so any content type containing
        // "template" is rejected before preprocessing.
        if (leftDocument.MainDocxPart.ContentType.Contains("template")
            || rightDocument.MainDocxPart.ContentType.Contains("template"))
        {
            throw new DocxUnsupportedFeatureException("Cannot compare templates");
        }

        // The layout-agnostic mode bypasses preprocessing and all part comparers below and returns
        // straight away.
        if (config.DocxCompareCompatibilityMode == DocxCompareCompatibilityMode.LayoutAgnosticFromPdf)
        {
            var orientation = new LayoutAgnostic.LayoutAgnosticOrientation(
                config.LayoutAgnosticStructureSide.GetValueOrDefault());
            var layoutAgnosticComparer = new LayoutAgnostic.LayoutAgnosticDocxComparer(_timeService, orientation);
            return layoutAgnosticComparer.Compare(leftDocument, rightDocument, config, cancellationToken);
        }

        if (config.DocxCompareCompatibilityMode == DocxCompareCompatibilityMode.None
            && NeedsPdfCompatMode(leftDocument, rightDocument))
        {
            // The config is copied with the mode switched, so the caller's config object is left
            // unchanged and the preprocessor sees FromPdf.
            config = config with { DocxCompareCompatibilityMode = DocxCompareCompatibilityMode.FromPdf };
        }

        var preprocessor = new Preprocessor(config, _docxReporting, _timeService, cancellationToken);
        var state = preprocessor.Preprocess(leftDocument, rightDocument);

        // The state is disposed even on cancellation or failure; the revision document it returns
        // is still used after that.
        try
        {
            cancellationToken?.ThrowIfCancellationRequested();

            // main comparison
            CompareMainDocumentParts(state);
            cancellationToken?.ThrowIfCancellationRequested();

            // Headers, footers and comments are always compared; only notes are optional.
            if (config.CompareFootnotesAndEndnotes)
            {
                OtherOpenXmlParts.NotesComparer.CompareFootnotes(state);
                OtherOpenXmlParts.NotesComparer.CompareEndnotes(state);
            }

            OtherOpenXmlParts.Runners.RunnerPartsComparer.CompareHeaders(state);
            OtherOpenXmlParts.Runners.RunnerPartsComparer.CompareFooters(state);
            OtherOpenXmlParts.Comments.CommentsPartComparer.CompareComments(state);
            cancellationToken?.ThrowIfCancellationRequested();

            // merges styles from the left and right document as well (should be done last, 
            // after the other parts have added their styles).
            OtherOpenXmlParts.StylesPartComparer.MergeStylesParts(state);

            // Time is measured from the start, so this figure also covers opening and
            // preprocessing the documents.
            var comparisonTimeBeforeMoves = stopwatch.ElapsedMilliseconds;
            Log.Info($"comparison time (before moves): {comparisonTimeBeforeMoves/1000f:0.##}");
            if (config.DetectMoves)
            {
                var moveDetector = new Moves.MoveDetector(config);
                moveDetector.DetectMoves(state.RevisionDocument, state);
            }

            preprocessor.Postprocess(state.ToPostprocessingContext());
            cancellationToken?.ThrowIfCancellationRequested();

            // This span covers move detection and postprocessing together.
            var postprocessTime = stopwatch.ElapsedMilliseconds - comparisonTimeBeforeMoves;
            Log.Info($"comparison time (moves): {postprocessTime/1000f:0.##}");

            // In case tables were wrapped into composite tables, those will just get
            // unwrapped again during postprocessing. Unfortunately, that means multiple passes...
            Assert.That(!state.RevisionDocument.MainDocxPart.XRoot.Descendants(Schema.DR.compositeTable).Any());

            stopwatch.Stop();
            Log.Info($"comparison time: {stopwatch.ElapsedMilliseconds/1000f:0.##}");

            return state.RevisionDocument;
        }
        finally
        {
            state?.Dispose();
        }
    }

    /// <summary>
    /// Either side looking like OCR output is enough to switch to PDF compatibility.
    /// </summary>
    internal static bool NeedsPdfCompatMode(Format.DocxDocument leftOriginal, Format.DocxDocument rightOriginal)
    {
        return Preprocessing.PdfCompatModeDetector.IsLikelyOcrOutput(leftOriginal)
               || Preprocessing.PdfCompatModeDetector.IsLikelyOcrOutput(rightOriginal);
    }

    private static void CompareMainDocumentParts(ComparisonState state)
    {
        var leftPart = state.LeftDocument.MainDocxPart;
        var rightPart = state.RightDocument.MainDocxPart;
        var leftXRoot = leftPart.XRoot;
        var rightXRoot = rightPart.XRoot;
        var revisionXRoot = state.RevisionDocument.MainDocxPart.XRoot;

        // Namespace declarations from both inputs are merged into the revision root so prefixes
        // used by the compared content resolve.
        Utils.DocxUtils.MergeNamespaceDeclarations(leftXRoot, rightXRoot, revisionXRoot);

        // contains all paragraphs
        var leftBody = (XElement)leftXRoot.Element(Schema.XNames.W.body)!;
        var rightBody = (XElement)rightXRoot.Element(Schema.XNames.W.body)!;
        // Tables and alternate content are aligned in place on the input bodies before the diff,
        // which then works on the aligned trees.
        Tables.Alignment.TableAlignmentPreprocessor.PreprocessAndAlignTables(leftBody, rightBody, state);
        AlternateContent.AlternateContentAligner.AlignAlternateContent(leftPart, rightPart, state);

        var resultParaElement = Lornetec.Docx.Compare.Diff.XElementComparer.Compare(leftBody,
            rightBody,
            state.LeftDocument.MainDocxPart,
            state.RightDocument.MainDocxPart,
            state.RevisionDocument.MainDocxPart,
            state);

        // The whole revision body is swapped for the diff result, so the body element must already
        // exist in the revision document.
        var revisionBodyElement = revisionXRoot.Element(Schema.XNames.W.body).AssertNotNull();
        revisionBodyElement.ReplaceWith(resultParaElement);
    }
}
