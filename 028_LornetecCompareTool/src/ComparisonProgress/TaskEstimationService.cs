/*
 * Produces rough duration estimates for the stages of a document comparison: loading, conversion,
 * OCR, comparison, PDF generation and revision-line generation. The estimates come from fixed
 * timing constants, combined with the file source, whether the file is a PDF, its size or page
 * metadata, and the launch settings' output type. The IInputFile overloads work before files are
 * local and derive comparison and OCR time as multiples of the conversion estimate. The LocalFile
 * and ICompareFile overloads use actual file size and page counts instead.
 */
using System;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.CustomControls.DisplayStep;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using LocalFile = Lornetec.Dms.LocalFile;

namespace Lornetec.CompareTool.ComparisonProgress;

public class TaskEstimationService {
    /// <summary>
    /// Only OutputType is read here; it picks between the Word-rate and Excel-rate constants in the
    /// estimates below.
    /// </summary>
    private readonly ComparisonLaunchSettings _launcherSettings;

    private static readonly TimeSpan LoadFromDms = TimeSpan.FromMilliseconds(300);
    private static readonly TimeSpan PdfConvertWord = TimeSpan.FromMilliseconds(20);
    private static readonly TimeSpan PdfConvertExcel = TimeSpan.FromMilliseconds(2);
    private static readonly TimeSpan PdfOcr = TimeSpan.FromMilliseconds(216);
    private static readonly TimeSpan GenerateRevisionLineWord = TimeSpan.FromMilliseconds(0.172);
    private static readonly TimeSpan GenerateRevisionLineExcel = TimeSpan.FromMilliseconds(0.09);
    private static readonly TimeSpan GenerateRevisionLinePdf = TimeSpan.FromMilliseconds(2.8);
    private static readonly TimeSpan GeneratePdfDocument = TimeSpan.FromMilliseconds(2500);
    private static readonly TimeSpan GenerateRevisionLinesInPdf = TimeSpan.FromSeconds(5);

    public TaskEstimationService(ComparisonLaunchSettings launcherSettings) {
        _launcherSettings = launcherSettings;
    }

    /// <summary>
    /// Local and text inputs cost nothing to load, every listed document-management source gets the
    /// same flat LoadFromDms value, and any other source throws.
    /// </summary>
    public TimeSpan EstimateLoadTime(IInputFile inputFile) =>
        inputFile.Source switch {
            FileSource.Local => TimeSpan.Zero,
            FileSource.Text => TimeSpan.Zero,
            FileSource.SharePoint => LoadFromDms,
            FileSource.NetDocuments => LoadFromDms,
            FileSource.Renvobex => LoadFromDms,
            FileSource.Quaritra => LoadFromDms,
            FileSource.Worldox => LoadFromDms,
            FileSource.Imanage => LoadFromDms,
            FileSource.OneDrive => LoadFromDms,
            _ => throw new ArgumentOutOfRangeException(nameof(inputFile), inputFile.Source, null),
        };

    /// <summary>
    /// Starts at 500 ms and adds, for each side, a rate times the square root of an assumed size.
    /// For example, a PDF adds 2 ms × √100000 ≈ 632 ms, while a non-PDF with TextOnly output adds
    /// 20 ms × 316 ≈ 6.3 s.
    /// </summary>
    public TimeSpan EstimateConvertTime(IInputFile left, IInputFile right) {
        var estimate = TimeSpan.FromMilliseconds(500);
        foreach (var inputFile in new[] { left, right }) {
            // Typical Office document size in Bytes
            const int fileSize = 100000;

            var multiplier = (inputFile.OriginalFileName.Extension.IsPdf() ||
                    _launcherSettings.OutputType != ComparisonOutput.TextOnly)
                ? PdfConvertExcel
                : PdfConvertWord;

            estimate += multiplier.Mul(Math.Sqrt(fileSize));
        }

        return estimate;
    }

    /// <summary>
    /// Same rule as the IInputFile overload, written in negated form but using each file's real
    /// size: PdfConvertWord applies only to a non-PDF compared with TextOnly output.
    /// </summary>
    public TimeSpan EstimateConvertTime(LocalFile left, LocalFile right) {
        var estimate = TimeSpan.FromMilliseconds(500);
        foreach (var file in new[] { left, right }) {
            var multiplier = !file.FileName.Extension.IsPdf() && _launcherSettings.OutputType == ComparisonOutput.TextOnly
                ? PdfConvertWord
                : PdfConvertExcel;

            estimate += multiplier.Mul(Math.Sqrt(file.FileSize));
        }

        return estimate;
    }

    /// <summary>
    /// Before pages are known, the comparison is taken as five times the conversion estimate.
    /// </summary>
    public TimeSpan EstimateComparisonTime(IInputFile left, IInputFile right) {
        return EstimateConvertTime(left, right).Mul(5);
    }

    /// <summary>
    /// A fixed 2 s base plus, for each side, output generation, parsing and rendering time.
    /// </summary>
    public TimeSpan EstimateComparisonTime(ICompareFile left, ICompareFile right) {
        var estimate = TimeSpan.FromMilliseconds(2000);

        foreach (var file in new[] { left, right }) {
            estimate += GetOutputGenerationTime(file);
            estimate += GetParseTime(file);
            estimate += GetRenderTime(file);
        }

        return estimate;
    }

    private TimeSpan GetRenderTime(ICompareFile file) {
        var estimate = TimeSpan.Zero;

        // Office files and TextOnly output skip rendering; otherwise rendering costs PdfOcr per
        // estimated page.
        var needsRender = !file.FilePath.IsOfficeFile() && _launcherSettings.OutputType != ComparisonOutput.TextOnly;
        if (needsRender) {
            estimate += GetRenderTimeRevisionLine(file);
        }

        return estimate;
    }

    private TimeSpan GetOutputGenerationTime(ICompareFile file) {
        var pages = GetPageCount(file);

        var converter = _launcherSettings.OutputType != ComparisonOutput.TextOnly
            ? GenerateRevisionLineWord
            : GenerateRevisionLineExcel;

        // Grows with the square of the page count: 50 pages at 0.172 ms each gives 0.172 × 2500 =
        // 430 ms.
        return converter.Mul(pages * pages);
    }

    private static TimeSpan GetParseTime(ICompareFile file) {
        // The same for every file: 2.8 ms × √10000 = 280 ms.
        return GenerateRevisionLinePdf.Mul(Math.Sqrt(10000));
    }

    private static double GetPageCount(ICompareFile file) {
        return file.Metadata.ValueOrDefault(MetadataKey.OriginalDocumentPageCount)?.ToDouble(0) / 300
            ?? file.Metadata.ValueOrDefault(MetadataKey.PageCount).ToDouble(50);
    }

    /// <summary>
    /// Twice the conversion estimate, computed before pages are known.
    /// </summary>
    public TimeSpan EstimateOcrTime(IInputFile left, IInputFile right) {
        return EstimateConvertTime(left, right).Mul(2);
    }

    public static TimeSpan EstimateOcrTime(ICompareFile left, ICompareFile right) {
        var estimate = TimeSpan.FromMilliseconds(10);

        foreach (var file in new[] { left, right }) {
            estimate += GetRenderTimeRevisionLine(file);
        }

        return estimate;
    }

    private static TimeSpan GetRenderTimeRevisionLine(ICompareFile file) {
        return TimeSpan.Zero + PdfOcr.Mul(GetPageCount(file));
    }

    public TimeSpan EstimatePdfGenerationTime() {
        return GeneratePdfDocument;
    }

    public TimeSpan EstimateRevisionLineGenerationTime() {
        return GenerateRevisionLinesInPdf;
    }
}
