using Lornetec.Bind.Pdf.Verify;
using Lornetec.Bind.Worker.Contracts;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace Lornetec.Bind.Worker;

// render.thumbs renders pages from..to of inputs[0] (the S2 PDF) as PNGs `width` pixels wide, one
// "<TaskId>-p<N>.png" per page in outDir; the engine reads the page number back from "-p<N>.png".
internal static class ThumbRenderer
{
    /// <summary>Width used when the task gives none.</summary>
    public const int DefaultWidth = 200;

    /// <summary>Opens the fixture and renders its first page small, so PDFium's first real page
    /// is not also its first load. A missing fixture is skipped.</summary>
    public static void WarmUp(string fixture)
    {
        if (!File.Exists(fixture)) return;
        using var doc = PdfiumFile.Open(fixture);
        if (doc.PageCount == 0) return;
        using var page = doc.Page(1);
        _ = page.Render(0.1);
    }

    /// <summary>PDFium's gate is a thread-affine lock, so the whole render stays on one pool
    /// thread; cancellation is observed between pages.</summary>
    public static Task<TaskEvent.Completed> RunAsync(TaskSpec spec, Action<int, int> progress, CancellationToken ct) =>
        Task.Run(() => Run(spec, progress, ct), CancellationToken.None);

    private static TaskEvent.Completed Run(TaskSpec spec, Action<int, int> progress, CancellationToken ct)
    {
        if (spec.Inputs.Length == 0) throw new TaskFailure("internal", "render.thumbs needs an input");
        if (!spec.Options.TryGetValue("outDir", out string? outDir))
            throw new TaskFailure("internal", "render.thumbs needs an outDir");
        int from = spec.Number("from", 1);
        int width = spec.Number("width", DefaultWidth);
        if (from < 1 || width < 1)
            throw new TaskFailure("internal", $"render.thumbs from {from}, width {width}");

        Directory.CreateDirectory(outDir);
        using var report = new ProgressThrottle(progress);
        var outputs = new List<TaskOutput>();
        PdfiumFile doc;
        try
        {
            doc = PdfiumFile.Open(spec.Inputs[0].Path);
        }
        catch (InvalidDataException e)
        {
            throw new TaskFailure("corrupt", e.Message);
        }
        using (doc)
        {
            // Without "to" the range runs to the last page; a range past the end is clipped to it.
            int to = Math.Min(spec.Number("to", doc.PageCount), doc.PageCount);
            for (int n = from; n <= to; n++)
            {
                ct.ThrowIfCancellationRequested();
                string file = Path.Combine(outDir, $"{spec.TaskId}-p{n}.png");
                using (var page = doc.Page(n))
                {
                    // A first pass at 72 dpi gives the page's pixel width; a thumbnail wider than
                    // that is rendered again at the scale that reaches it, then both are fitted to
                    // the width exactly.
                    Raster raster = page.Render(1.0);
                    if (raster.Width < width) raster = page.Render((double)width / raster.Width);
                    using var image = Image.LoadPixelData<Bgra32>(raster.Bgra, raster.Width, raster.Height);
                    if (image.Width != width) image.Mutate(x => x.Resize(width, 0));
                    image.SaveAsPng(file);
                }
                outputs.Add(TaskOutput.Of(file));
                report.Report(n - from + 1, to - from + 1);
            }
        }
        report.Finish();
        return new TaskEvent.Completed(spec.TaskId, outputs.ToArray(), []);
    }
}
