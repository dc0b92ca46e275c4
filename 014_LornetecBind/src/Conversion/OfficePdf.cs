/*
 * Converts a source file to PDF by choosing a library from the file's format: Aspose.Words for
 * word-processing files, Aspose.Cells for spreadsheets and Aspose.Slides for presentations. Images
 * are decoded with ImageSharp and then laid out as a Words document. Each conversion returns short
 * note codes such as "markupShown" or "hiddenContent" for the caller. The three licence activators
 * are static and share one repository, and each path activates its own library before loading
 * anything. Cancellation and progress reach Words through OperationInterruptCallback and reach
 * Cells through an InterruptMonitor, while the Words and image paths both finish in Render.
 */
namespace Lornetec.Bind.Conversion;

using global::Aspose.Cells;
using global::Aspose.Slides;
using global::Aspose.Words.Drawing;
using global::Aspose.Words.Layout;
using Lornetec.Aspose.Cells;
using Lornetec.Aspose.Slides;
using Lornetec.Aspose.Words;
using Lornetec.Bind.Progress;
using Lornetec.Bind.Worker.Contracts;
using Lornetec.Docx.Processor;
using Lornetec.ThirdParty.License;
using Lornetec.Utilities.NetStandard.Files;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;

/// <summary>Converts word-processing, spreadsheet, presentation and image files to PDF.</summary>
public static partial class OfficePdf
{
    /// <summary>
    /// Static initializers run in textual order, so this field must stay above the three
    /// activators; if it were moved below them, they would receive null.
    /// </summary>
    private static readonly LicenseRepository _licenseRepository =
        new(new LicenseAccessControl());

    private static readonly WordsActivator _words = new(_licenseRepository);
    private static readonly CellsActivator _cells = new(_licenseRepository);
    private static readonly SlidesActivator _slides = new(_licenseRepository);

    /// <inheritdoc cref="IPdfConverter.Handles" />
    public static bool Handles(string format) =>
        ConvertOptions.WordFormats.Contains(format)
        || ConvertOptions.CellFormats.Contains(format)
        || ConvertOptions.SlideFormats.Contains(format)
        || ConvertOptions.ImageFormats.Contains(format);

    /// <summary>
    /// Activates the Words, Cells and Slides licences.
    /// </summary>
    public static void Activate()
    {
        _words.Activate();
        _cells.Activate();
        _slides.Activate();
    }

    /// <summary>
    /// Activates the licences and saves once with each library, so that their one-time
    /// start-up work happens up front.
    /// </summary>
    public static void WarmUp()
    {
        // Activating first means the warm-up saves run with licences applied, like later real
        // conversions.
        Activate();

        // One buffer is reused for all three saves, and SetLength(0) empties it between them so
        // each save starts on an empty stream.
        using var buffer = new MemoryStream();

        var document = new global::Aspose.Words.Document();
        new global::Aspose.Words.DocumentBuilder(document).Write("Warm-up");
        document.Save(buffer, global::Aspose.Words.SaveFormat.Pdf);
        buffer.SetLength(0);

        using (var workbook = new Workbook())
        {
            workbook.Worksheets[0].Cells["A1"].PutValue("Warm-up");
            workbook.Save(buffer, global::Aspose.Cells.SaveFormat.Pdf);
            buffer.SetLength(0);
        }

        using var presentation = new Presentation();
        presentation.Save(buffer, global::Aspose.Slides.Export.SaveFormat.Pdf);
    }

    /// <inheritdoc cref="IPdfConverter.ToPdf" />
    public static IReadOnlyList<string> ToPdf(
        string format,
        string input,
        string output,
        CancellationToken ct,
        ConvertProgress? progress = null,
        string? password = null
    )
    {
        // A null progress is replaced by the no-op instance, so the callees never need a null
        // check.
        progress ??= ConvertProgress.None;

        // The first matching set wins, in the order Words, Cells, Slides, image. Handles tests the
        // same four sets, so any format it accepts never reaches the throw below.
        if (ConvertOptions.WordFormats.Contains(format))
            return WordsToPdf(input, output, password, progress, ct);
        if (ConvertOptions.CellFormats.Contains(format))
            return CellsToPdf(format, input, output, password, progress, ct);
        if (ConvertOptions.SlideFormats.Contains(format))
            return SlidesToPdf(input, output, password, progress, ct);
        if (ConvertOptions.ImageFormats.Contains(format))
            return ImageToPdf(input, output, progress, ct);

        throw new ConvertException("unsupported", $"no Office converter for .{format}");
    }

    /// <summary>
    /// Renders an HTML string to PDF.
    /// </summary>
    public static void HtmlToPdf(string html, string output, CancellationToken ct)
    {
        _words.Activate();

        // The HTML is encoded as UTF-8 and the load options declare UTF-8, so the bytes are
        // decoded the same way they were written.
        using var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(html));
        // No progress is reported for HTML, but the token still reaches both loading and
        // rendering.
        Render(
            Guard(() => new global::Aspose.Words.Document(
                stream,
                new global::Aspose.Words.Loading.LoadOptions
                {
                    LoadFormat = global::Aspose.Words.LoadFormat.Html,
                    Encoding = System.Text.Encoding.UTF8,
                    ResourceLoadingCallback = WordsCore.ResourceLoading(null),
                    ProgressCallback = new OperationInterruptCallback(ct),
                })),
            output,
            progress: null,
            ct
        );
    }

    /// <summary>Renders RTF to PDF with the given HTML inserted at the start.</summary>
    public static void RtfToPdf(byte[] rtf, string headerHtml, string output, CancellationToken ct)
    {
        _words.Activate();

        using var stream = new MemoryStream(rtf);
        var document = Guard(
            () => new global::Aspose.Words.Document(
                stream,
                new global::Aspose.Words.Loading.LoadOptions
                {
                    LoadFormat = global::Aspose.Words.LoadFormat.Rtf,
                    ResourceLoadingCallback = WordsCore.ResourceLoading(null),
                    ProgressCallback = new OperationInterruptCallback(ct),
                })
        );
        var builder = new global::Aspose.Words.DocumentBuilder(document);
        // Moving to the start makes the HTML land before the existing RTF content, not after it.
        builder.MoveToDocumentStart();
        builder.InsertHtml(headerHtml);

        Render(document, output, progress: null, ct);
    }

    /// <summary>
    /// Loads a word-processing file, records markup and hidden-text notes, then renders it.
    /// </summary>
    private static IReadOnlyList<string> WordsToPdf(
        string input,
        string output,
        string? password,
        ConvertProgress progress,
        CancellationToken ct
    )
    {
        _words.Activate();

        // This reporter starts at 0 and serves both the load callback and Render. ImageToPdf
        // instead starts its reporter at 0.5, after spending the first half itself.
        var words = new WordsProgressReporter(progress, 0);
        var document = Guard(
            () => new global::Aspose.Words.Document(
                input,
                new global::Aspose.Words.Loading.LoadOptions
                {
                    Password = password,
                    ResourceLoadingCallback = WordsCore.ResourceLoading(input),
                    ProgressCallback = new OperationInterruptCallback(words, ct),
                })
        );

        // This runs on the loaded document before rendering, so whatever it changes appears in the
        // PDF.
        WordTableStyleColour.Apply(document, input);

        var notes = new List<string>();
        // Either tracked revisions or any comment node found by the deep search (the true flag)
        // gives the single note "markupShown".
        if (
            document.Revisions.Count > 0
            || document.GetChildNodes(global::Aspose.Words.NodeType.Comment, true).Count > 0
        )
            notes.Add("markupShown");

        // Any run formatted as hidden text.
        if (document.GetChildNodes(global::Aspose.Words.NodeType.Run, true).OfType<global::Aspose.Words.Run>().Any(r => r.Font.Hidden))
            notes.Add("hiddenContent");

        Render(document, output, words, ct);
        return notes;
    }

    // Each frame becomes an image on its own page, scaled down to fit within the margins.
    private static IReadOnlyList<string> ImageToPdf(
        string input, string output, ConvertProgress progress, CancellationToken ct)
    {
        _words.Activate();

        var document = new global::Aspose.Words.Document();
        var builder = new global::Aspose.Words.DocumentBuilder(document);
        var page = builder.PageSetup;
        // Usable area in points, taken from the default page setup of a new document.
        var width = page.PageWidth - page.LeftMargin - page.RightMargin;
        var height = page.PageHeight - page.TopMargin - page.BottomMargin;

        var frames = Guard(() => ImageFrames(input));
        for (var index = 0; index < frames.Count; index++)
        {
            // Cancellation is checked once per frame because inserting images has no interrupt
            // callback.
            ct.ThrowIfCancellationRequested();

            // A break goes before every frame except the first, so n frames give n pages.
            if (index > 0)
                builder.InsertBreak(global::Aspose.Words.BreakType.PageBreak);

            var shape = Guard(() => builder.InsertImage(frames[index]));
            // Example: a usable width of 451 and a shape 902 wide with ample height gives min(1,
            // 0.5, …) = 0.5. Both sides are scaled by the same factor, which keeps the aspect
            // ratio, and the cap of 1 means small images are never enlarged.
            var fit = Math.Min(1, Math.Min(width / shape.Width, height / shape.Height));
            shape.Width *= fit;
            shape.Height *= fit;

            // Frame insertion fills the first half of the range; for example, after 2 of 4 frames
            // the fraction passed is 0.5.
            progress.Within(0, 0.5, (index + 1.0) / frames.Count);
        }

        // Rendering continues from 0.5, after the frame insertion.
        Render(document, output, new WordsProgressReporter(progress, 0.5), ct);
        // Images never produce notes.
        return [];
    }

    // One encoded image per frame; only a TIFF contributes more than its first frame.
    private static List<byte[]> ImageFrames(string input)
    {
        // ImageSharp 2.1 keeps embedded colour profiles as they are (it has no profile conversion).
        using var image = SixLabors.ImageSharp.Image.Load(input, out var format);

        // When the format is unknown, count is 1. Only TIFF expands to all its frames, so a
        // multi-frame GIF yields just its first frame.
        var count = format?.Name == "TIFF" ? image.Frames.Count : 1;
        var frameToBytes = new List<byte[]>(count);

        for (var index = 0; index < count; index++)
        {
            // Cloning gives a standalone image of one frame, so AutoOrient applies that frame's
            // orientation metadata to its pixels.
            using var frame = image.Frames.CloneFrame(index);
            frame.Mutate(x => x.AutoOrient());
            using var buffer = new MemoryStream();

            // JPEG sources stay JPEG; everything else becomes PNG with alpha.
            if (format?.Name == "JPEG")
            {
                // Rgb24 has no alpha channel, which matches JPEG, and quality 92 is fixed.
                using var jpg = Pixels<SixLabors.ImageSharp.PixelFormats.Rgb24>(frame);
                jpg.SaveAsJpeg(buffer, new SixLabors.ImageSharp.Formats.Jpeg.JpegEncoder { Quality = 92 });
            }
            else
            {
                using var png = Pixels<SixLabors.ImageSharp.PixelFormats.Rgba32>(frame);
                png.SaveAsPng(buffer);
            }

            // ToArray copies the bytes out before the buffer is disposed at the end of the
            // iteration.
            frameToBytes.Add(buffer.ToArray());
        }

        return frameToBytes;

        // Copies the frame's pixels into a new image of the given pixel type.
        static SixLabors.ImageSharp.Image<T> Pixels<T>(SixLabors.ImageSharp.Image frame)
            where T : unmanaged, SixLabors.ImageSharp.PixelFormats.IPixel<T>
        {
            // CloneAs converts the pixel type. Rebuilding from raw pixels with LoadPixelData
            // passes only pixels, so no metadata from the source is carried into the encoded
            // frame.
            using var rgb = frame.CloneAs<T>();
            // The whole frame is held in one contiguous array of width × height pixels.
            var pixels = new T[rgb.Width * rgb.Height];
            rgb.CopyPixelDataTo(pixels);
            return SixLabors.ImageSharp.Image.LoadPixelData<T>(pixels, rgb.Width, rgb.Height);
        }
    }

    /// <summary>
    /// Shared final step for the Words-based paths.
    /// </summary>
    private static void Render(
        global::Aspose.Words.Document document,
        string output,
        IWordsProgress? progress,
        CancellationToken ct
    )
    {
        // Layout and saving get separate callbacks carrying the same progress and token, so
        // cancellation can stop either phase.
        document.LayoutOptions.Callback = new OperationInterruptCallback(progress, ct);

        // Fresh options are built per call, so setting the callback here never affects another
        // conversion.
        var options = WordsCore.PdfOptions();
        options.ProgressCallback = new OperationInterruptCallback(progress, ct);
        document.Save(output, options);
    }

    private static IReadOnlyList<string> CellsToPdf(
        string format,
        string input,
        string output,
        string? password,
        ConvertProgress progress,
        CancellationToken ct
    )
    {
        // Only the exact string "csv" forces CSV loading; every other format, including "CSV", is
        // auto-detected.
        var loadFormat = format == "csv"
            ? global::Aspose.Cells.LoadFormat.Csv
            : global::Aspose.Cells.LoadFormat.Auto;

        _cells.Activate();

        // Cancellation reaches Aspose through its InterruptMonitor.
        var monitor = new InterruptMonitor();
        // If the token is already cancelled, Register runs Interrupt at once. Disposing the
        // registration at method end keeps later cancellations from touching this monitor.
        using var cancellation = ct.Register(monitor.Interrupt);

        try
        {
            var options = new global::Aspose.Cells.LoadOptions(loadFormat)
            {
                InterruptMonitor = monitor,
                Password = password,
            };

            var workbook = Guard(() => CellsCore.Load(input, options));
            // The monitor is set on both the load options and the workbook, so loading and saving
            // can both be interrupted.
            workbook.InterruptMonitor = monitor;

            // Hidden sheets, rows or columns, or comments, count as hidden content.
            var blank = workbook.Worksheets.Any(sheet =>
                !sheet.IsVisible
                || sheet.Comments.Count > 0
                || sheet.Cells.Rows.Cast<global::Aspose.Cells.Row>().Any(row => row.IsHidden)
                || sheet.Cells.Columns.Cast<global::Aspose.Cells.Column>().Any(column => column.IsHidden)
            );

            // The fit is measured before RecalculateIfStale, so it reflects the workbook as
            // loaded.
            var fit = SinglePagePerSheet.Measure(workbook);
            StaleWorkbookRecalculator.RecalculateIfStale(workbook);
            // Loading, measuring and recalculating account for the first 30% of progress.
            progress.At(0.3);

            workbook.Save(
                output,
                new global::Aspose.Cells.PdfSaveOptions
                {
                    // A sheet is placed on one page only when both dimensions fit. If only the
                    // width fits, all columns go on one page width while the rows still run over
                    // several pages.
                    OnePagePerSheet = fit.HeightFits && fit.WidthFits,
                    AllColumnsInOnePagePerSheet = fit.WidthFits,
                    EmbedStandardWindowsFonts = true,
                    PageSavingCallback = progress.Reports ? new CellsPageProgress(progress) : null,
                }
            );

            // One or more hidden items give the single note "hiddenContent".
            return blank ? ["hiddenContent"] : [];
        }
        catch (CellsException exception) when (exception.Code == global::Aspose.Cells.ExceptionType.Interrupted)
        {
            // Only the interrupted code is mapped to cancellation; any other CellsException
            // propagates unchanged.
            throw new OperationCanceledException(ct);
        }
    }

    // Reports spreadsheet page rendering over the last 70% of the progress range.
    private sealed class CellsPageProgress(ConvertProgress progress) : global::Aspose.Cells.Rendering.IPageSavingCallback
    {
        /// <summary>
        /// Only page ends report progress, so nothing happens at page start.
        /// </summary>
        public void PageStartSaving(global::Aspose.Cells.Rendering.PageStartSavingArgs args) { }

        /// <summary>
        /// Math.Max guards against a zero page count. Example: page index 4 of 10 gives 0.5 within
        /// the 0.3 to 1 span.
        /// </summary>
        public void PageEndSaving(global::Aspose.Cells.Rendering.PageEndSavingArgs args) =>
            progress.Within(0.3, 1, (args.PageIndex + 1.0) / Math.Max(1, args.PageCount));
    }

    /// <summary>
    /// Grants the three Aspose libraries this class uses and refuses the other two licence kinds.
    /// </summary>
    private sealed class LicenseAccessControl : IThirdPartyLicenseAccessControl
    {
        public bool CanUseAsposeCellsLicense() => true;

        public bool CanUseAsposeSlidesLicense() => true;

        public bool CanUseAsposeWordsLicense() => true;

        public bool CanUseApryseLicense() => false;

        public bool CanUseTungstenLicense() => false;
    }

    // Speaker notes with text, or comments by any author.
    private static bool HasMarkup(Presentation presentation) =>
        presentation.Slides.Any(slide =>
            !string.IsNullOrWhiteSpace(slide.NotesSlideManager.NotesSlide?.NotesTextFrame?.Text)
        )
        || presentation.CommentAuthors.Any(author => author.Comments.Count > 0);
}
