/*
 * Compares an original slide collection with a result collection and writes the redline markup
 * into the result collection itself. Slides are first paired by SlidesAligner. Each matched pair
 * then has its speaker notes and shapes compared into a per-slide event registry. A slide found
 * only on the left is cloned into the result at its alignment position, while a slide found only
 * on the right stays where it is. Both kinds of unmatched slide are tinted, labelled and logged as
 * a whole-slide event. Statistics come back in the final order of the result slides.
 */
using System.Diagnostics;
using Aspose.Slides;
using Lornetec.Pptx.ChangeList.Events;
using Lornetec.Pptx.Redline.Extensions;
using Lornetec.Pptx.ChangeList;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.Pptx.Redline.Comparison
{
    /// <summary>
    /// Per-slide counts, where an unmatched slide counts as one whole inserted or deleted shape.
    /// </summary>
    public record SlideCompareStatistics(int InsertedShapes, int DeletedShapes, int MatchedShapes);

    public class SlidesComparer
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SlidesComparer));

        private readonly PowerPointRedlineConfig _config;
        private readonly ShapesComparer _comparer;
        private readonly SpeakerNotesComparer _noteComparer;

        public SlidesComparer(PowerPointRedlineConfig config)
        {
            _config = config;
            _comparer = new ShapesComparer(config);
            _noteComparer = new SpeakerNotesComparer(config);
        }

        /// <summary>
        /// Modifies rightResult in place, and the returned list has one entry per slide of
        /// rightResult after deleted slides have been cloned into it.
        /// </summary>
        public IList<SlideCompareStatistics> CompareSlides(
            ISlideCollection left, ISlideCollection rightResult,
            IEventRegistry registry)
        {
            var stopwatch = Stopwatch.StartNew();

            // ToList resolves every pair to slide objects before any clone is inserted. The
            // aligner indexes into rightResult lazily, so a later insert would shift those
            // indexes.
            var alignedSlides = SlidesAligner.Align(left, rightResult).ToList();

            Logger.Debug($"Aligning presentation slides: {stopwatch.ElapsedMilliseconds}ms");

            return CompareSlides(rightResult, alignedSlides, registry);
        }

        private IList<SlideCompareStatistics> CompareSlides(ISlideCollection slides,
            List<(ISlide? left, ISlide? right)> alignedSlides, IEventRegistry eventRegistry)
        {
            var statsDictionary = new Dictionary<ISlide, SlideCompareStatistics>();

            // Pairs are handled in alignment order, and each pair leaves exactly one slide in the
            // result at that point. So index matches the slide's position there, for example with
            // pairs (A,A'),(B,–),(C,C') the clone of B goes to position 1 and pushes C' to
            // position 2.
            alignedSlides.SelectWithIndex().ForEach(alignment =>
            {
                var stopwatch = Stopwatch.StartNew();

                var ((leftSlideOrNull, rightSlideOrNull), index) = alignment;

                stopwatch.Restart();

                if (leftSlideOrNull is { } left &&
                    rightSlideOrNull is { } right)
                {
                    // Compare the slides.

                    var registry = eventRegistry.GetSlideEventRegistry(SlideId.From(right));

                    SlideCompareStatistics stats = CompareSlide(left, right, registry);

                    // Keyed by the result-side slide, so the final lookup over the result
                    // collection finds it.
                    statsDictionary[right] = stats;

                    Logger.Debug($"Comparing slides [{left.SlideNumber}] and [{right.SlideNumber}]: {stopwatch.ElapsedMilliseconds}ms");
                    return;
                }

                if (leftSlideOrNull is { } slideLeft)
                {
                    // Slide will be deleted.

                    var slide = slides.InsertClone(index, slideLeft);

                    eventRegistry.Add(slide, EditEvent.Revision.Delete);

                    MarkSlide(slide, _config.MarkupSettings.TextDeletion);

                    InsertTextBox(slide, "This slide was deleted",
                        _config.MarkupSettings.TextDeletion.TextColor);

                    statsDictionary[slide] = new SlideCompareStatistics(InsertedShapes: 0,
                        DeletedShapes: 1,
                        MatchedShapes: 0);

                    Logger.Debug($"Deleting slide [{slideLeft.SlideNumber}]: {stopwatch.ElapsedMilliseconds}ms");
                    return;
                }

                if (rightSlideOrNull is { } slideRight)
                {
                    // Slide will be inserted.

                    eventRegistry.Add(slideRight, EditEvent.Revision.Insert);

                    MarkSlide(slideRight, _config.MarkupSettings.TextInsertion);

                    InsertTextBox(slideRight, "This slide was inserted",
                        _config.MarkupSettings.TextInsertion.TextColor);

                    statsDictionary[slideRight] = new SlideCompareStatistics(InsertedShapes: 1,
                        DeletedShapes: 0,
                        MatchedShapes: 0);

                    Logger.Debug($"Inserting slide [{slideRight.SlideNumber}]: {stopwatch.ElapsedMilliseconds}ms");
                }
            });

            // The indexer throws for any slide without an entry, so this relies on the alignment
            // covering every slide of the result collection.
            return slides.Select(slide => statsDictionary[slide]).ToList();
        }

        private SlideCompareStatistics CompareSlide(ISlide left, ISlide right,
            ISlideEventRegistry eventRegistry)
        {
            // Notes are compared first with their own registry, and the shape comparison supplies
            // the slide's statistics.
            var noteRegistry = eventRegistry.GetNoteRegistry();

            // Compare Speaker Notes.
            _noteComparer.Compare(left.NotesSlideManager, right.NotesSlideManager,
                noteRegistry);

            // Compare shapes.
            return _comparer.Compare(left.Shapes, right.Shapes, eventRegistry);
        }

        /// <summary>
        /// Does nothing when the style has no colour; otherwise it gives the slide its own solid
        /// background and lays a full-slide rectangle shaded at 0.5 with the style colour.
        /// </summary>
        private static void MarkSlide(ISlide slide, RedlineTextStyle style)
        {
            if (style.TextColor != null)
            {
                slide.Background.Type = BackgroundType.OwnBackground;

                slide.Background.FillFormat.SolidFillColor.Color = System.Drawing.Color.Empty;
                slide.Background.FillFormat.FillType = FillType.Solid;

                var tint = slide.Shapes.AddAutoShape(
                    ShapeType.Rectangle,
                    0,
                    0,
                    slide.Presentation.SlideSize.Size.Width,
                    slide.Presentation.SlideSize.Size.Height);

                tint.FillFormat.SetShading(style.TextColor, 0.5f);

                // Moving the tint to position 0 puts it behind all existing shapes, so slide
                // content stays visible over it.
                slide.Shapes.Reorder(0, tint);
            }
        }

        /// <summary>
        /// Adds a 200 by 30 label at the top-left corner, with white 14-point text on the given
        /// colour, or black when none is set, and no outline.
        /// </summary>
        private static void InsertTextBox(ISlide slide, string text, System.Drawing.Color? color)
        {
            var textBox = slide.Shapes.AddAutoShape(ShapeType.Rectangle, 0, 0, 200, 30);

            textBox.FillFormat.FillType = FillType.Solid;

            textBox.FillFormat.SolidFillColor.Color = color ?? System.Drawing.Color.Black;

            textBox.LineFormat.FillFormat.FillType = FillType.NoFill;

            var textPortion = textBox.AddTextFrame(text)
                .Paragraphs[0]
                .Portions[0];

            textPortion.PortionFormat.FontHeight = 14;
            textPortion.PortionFormat.FillFormat.FillType = FillType.Solid;
            textPortion.PortionFormat.FillFormat.SolidFillColor.Color = System.Drawing.Color.White;
        }
    }
}
