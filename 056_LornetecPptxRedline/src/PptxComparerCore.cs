using System.Diagnostics;
using System.Drawing;
using Aspose.Slides;
using Aspose.Slides.Export;
using Lornetec.Aspose.Slides;
using Lornetec.Pptx.ChangeList;
using Lornetec.Pptx.Redline.Comparison;
using Lornetec.Pptx.Redline.Extensions;
using Lornetec.Pptx.Redline.Preprocessing;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using JetBrains.Annotations;
using log4net;

namespace Lornetec.Pptx.Redline;

/// <summary>
/// Core logic for comparing and redlining PowerPoint files.
/// </summary>
public sealed class PptxComparerCore
{
    private static readonly ILog _log = LogManager.GetLogger(typeof(PptxComparerCore));

    private readonly PowerPointRedlineConfig _config;
    private readonly Preprocessor _preprocessor;
    private readonly SlidesComparer _slidesComparer;

    /// <summary>
    /// Initializes a new instance of the <see cref="PptxComparerCore"/> class.
    /// </summary>
    /// <param name="config">Configuration settings for the comparison and rendering.</param>
    public PptxComparerCore(PowerPointRedlineConfig config)
    {
        this._config = config;

        this._preprocessor = new Preprocessor(this._config);
        this._slidesComparer = new SlidesComparer(this._config);
    }

    /// <summary>
    /// Compares two presentations and produces a presentation that has been redlined to show all text
    /// as deleted and inserted.  This output presentation may then be processed by a separate utility
    /// which renders tracked changes.
    /// </summary>
    /// <param name="leftPath">The original presentation.</param>
    /// <param name="rightPath">The updated presentation.</param>
    /// <param name="registry">The registry to report changes to.</param>
    /// <param name="outputFilePath">The path to write the output presentation to.</param>
    /// <param name="cancellationToken">
    ///   An optional token used to cancel the entire comparison operation.
    /// </param>
    /// <exception cref="OperationCanceledException">Thrown if the comparison was cancelled.</exception>
    public void Compare(
        FilePath leftPath,
        FilePath rightPath,
        IEventRegistry registry,
        FilePath outputFilePath,
        CancellationToken? cancellationToken = default
    )
    {
        var sw = Stopwatch.StartNew();
        var swTotal = Stopwatch.StartNew();

        // A null token becomes CancellationToken.None, so the cancellation checks below never
        // throw when no token is given.
        var token = cancellationToken ?? CancellationToken.None;

        // Cancellation is checked only between stages; a load, compare or save already running is
        // not interrupted.
        token.ThrowIfCancellationRequested();
        using var left = PresentationLoader.ThreadSafeLoad(leftPath);
        // Both presentations go through the same preprocessing before comparison, so the comparer
        // sees them in matching form.
        this._preprocessor.Preprocess(left);

        _log.Debug($"Loading left presentation: {sw.ElapsedMilliseconds}ms");
        sw.Restart();

        token.ThrowIfCancellationRequested();

        using var right = PresentationLoader.ThreadSafeLoad(rightPath);
        this._preprocessor.Preprocess(right);

        _log.Debug($"Loading right presentation: {sw.ElapsedMilliseconds}ms");
        sw.Restart();

        token.ThrowIfCancellationRequested();

        // Only the right presentation gets the markup; the left is read for comparison and then
        // disposed.
        var stats = this._slidesComparer.CompareSlides(left.Slides, right.Slides, registry);

        _log.Debug($"Comparing slides: {sw.ElapsedMilliseconds}ms");

        // Overlaps are resolved before padding is computed, because moving shapes can change the
        // bounds that set the slide size.
        if (this._config.AutoAdjustLayoutToResolveOverlappingEdits)
        {
            sw.Restart();

            this.ResolveOverlapsAndAdjustLayout(right, stats);

            _log.Debug($"Resolving overlaps: {sw.ElapsedMilliseconds}ms");
        }

        // Padding runs whether or not overlap resolution is enabled, since marked content can
        // extend past the slide edge either way.
        AddPaddingAroundGraphicFramesToAvoidClippingEdits(right);

        token.ThrowIfCancellationRequested();

        sw.Restart();
        // Thumbnail refresh is off, so saving skips re-rendering a preview image.
        right.Save((string)outputFilePath, SaveFormat.Pptx, new PptxOptions { RefreshThumbnail = false });

        _log.Debug($"Saving presentation: {sw.ElapsedMilliseconds}ms");

        // The registry is flushed only after the save succeeds; a cancellation or failure above
        // leaves reported changes unflushed.
        registry.Flush();

        _log.Debug($"Total time taken: {swTotal.ElapsedMilliseconds}ms");
    }

    /// <summary>
    /// For all slides with shape changes, try to resolve overlapping edited shapes and adjust the layout on slides
    /// as necessary.
    /// </summary>
    ///
    /// <param name="presentation">The presentation to apply changes to.</param>
    /// <param name="statistics">The statistics for the comparison.</param>
    private void ResolveOverlapsAndAdjustLayout(Presentation presentation, IList<SlideCompareStatistics> statistics)
    {
        // Slides are paired with statistics by position, and Zip stops at the shorter sequence.
        // Only slides with at least one deleted shape get overlap resolution.
        Enumerable.Zip(presentation.Slides, statistics)
            .Where(s => s.Item2.DeletedShapes > 0)
            .Select(s => s.Item1)
            .ToList()
            .ForEach(x => this.ResolveOverlapsAndAdjustLayout(x));
    }

    private void ResolveOverlapsAndAdjustLayout(ISlide slide)
    {
        OverlapResolver.ResolveOverlaps(slide, this._config.MarkupSettings);
    }

    /// <summary>
    /// Adjust a presentation appropriately so that deleted shapes don't get clipped.  This involves making
    /// the presentation slightly larger.
    /// </summary>
    /// <param name="presentation">The presentation to adjust.</param>
    private static void AddPaddingAroundGraphicFramesToAvoidClippingEdits(Presentation presentation)
    {
        presentation.Slides.ForEach(AddPaddingAroundTopShapesInSlide);

        var shapes = presentation.Slides.SelectMany(s => s.Shapes).ToList();

        // MaxOrDefault gives the default value when the presentation has no shapes, and that never
        // exceeds a real slide size, so the size is left alone.
        var maxBottom = shapes.Select(s => (float)s.BoundingBox().Bottom).MaxOrDefault() ?? 0f;
        var maxRight = shapes.Select(s => (float)s.BoundingBox().Right).MaxOrDefault() ?? 0f;

        var size = presentation.SlideSize.Size;
        // The 0.5-point tolerance keeps rounding in the bounding boxes from growing the slide. For
        // example, a height of 540 with a bottom of 540.4 stays 540, and a bottom of 541 makes it
        // 541.
        if (size.Height < maxBottom - 0.5f || size.Width < maxRight - 0.5f)
        {
            // Each dimension grows only when it overflows, so a slide that overflows only on the
            // right keeps its height.
            var maxPresBottom = size.Height < maxBottom - 0.5f ? maxBottom : size.Height;
            var maxPresRight = size.Width < maxRight - 0.5f ? maxRight : size.Width;
            // DoNotScale changes the canvas without rescaling existing shapes, so their positions
            // stay as computed.
            presentation.SlideSize.SetSize(
                maxPresRight,
                maxPresBottom,
                SlideSizeScaleType.DoNotScale
            );
        }
    }

    private static void AddPaddingAroundTopShapesInSlide([NotNull] ISlide slide)
    {
        // The most negative padding value says how far above the slide top the content starts, or
        // 0 if nothing sticks out.
        var topShape = slide.Shapes.Select(s => PaddingForTopShape(s, s.Y, s.Height)).MinOrDefault() ?? 0f;

        // Shifting every shape by the same amount keeps their relative layout and brings the top
        // shape to about y = 0.
        if (topShape < -0.5)
        {
            foreach (var shape in slide.Shapes)
            {
                shape.SetYPreservingFlip(shape.Y - topShape);
            }
        }
    }

    /// <summary>
    /// If some of the shape is visible and positioned above the presentation, then extend the padding.
    /// </summary>
    private static float PaddingForTopShape([NotNull] IShape shape, float y, float height) =>
        y < 0
            ? shape.ExtractText().IsNullOrEmpty()
                ? y + height < 20
                    ? y + Math.Max(0, height - 20)
                    : 0
                : y
            : 0;
}
