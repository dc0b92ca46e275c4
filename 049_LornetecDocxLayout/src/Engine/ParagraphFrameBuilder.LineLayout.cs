using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Text;

namespace Lornetec.Docx.Layout.Engine;

internal static partial class ParagraphFrameBuilder
{
    /// <summary>
    /// A shaped image laid out on a line: its model plus the space it occupies.
    /// </summary>
    internal readonly partial record struct ImageLayout(
        ImageRunModel Image,
        double X,
        double Width,
        double Height)
    {
        /// <summary>Vertical offset from the line top to the image's top edge.</summary>
        public double AlignShift { get; init; }
    }

    /// <summary>An anchored float attached to the line of the paragraph that
    /// carries it. <paramref name="MarkerX"/> is the marker run's x.</summary>
    internal readonly record struct PlacedFloat(AnchoredObject Object, double MarkerX);

    /// <summary>
    /// One layout line: its text runs, inline images and floats with the line's extent.
    /// </summary>
    internal sealed partial record LineLayout
    {
        /// <summary>True when the line hosts no inline objects or leaders and
        /// its runs carry only expandable whitespace.</summary>
        public bool IsWhitespaceOnlySpacer =>
            Images.Count == 0 && TextBoxes.Count == 0 && Shapes.Count == 0 &&
            MathZones.Count == 0 && LeaderFills.Count == 0 &&
            Runs.Any(run => run.Text.Length > 0) &&
            Runs.All(run => run.Text.All(LayoutWhitespace.IsExpandable));

        /// <summary>
        /// This line with every x position — runs, inline objects, floats,
        /// leaders, decorations and bar rules, plus the line origin — moved by
        /// <paramref name="newX"/> - <see cref="X"/>.
        /// </summary>
        public LineLayout ShiftedTo(double newX)
        {
            // Every horizontal coordinate moves by the same delta, so the relative spacing between
            // runs, objects, leaders and tab marks is kept; shifting from 100 to 130 adds 30 to
            // each of them.
            double dx = newX - X;
            // Returning the same instance when nothing moves skips copying every collection, so
            // callers can get back the reference they passed in.
            if (dx == 0) return this;
            // Any x-bearing collection added to the line must also be shifted here, or it will
            // stay at the old position while the rest of the line moves.
            return this with
            {
                X = newX,
                Runs = Runs.Select(run => run with { X = run.X + dx }).ToArray(),
                Images = Images.Select(image => image with { X = image.X + dx }).ToArray(),
                TextBoxes = TextBoxes.Select(textBox => textBox with { X = textBox.X + dx })
                    .ToArray(),
                Shapes = Shapes.Select(shape => shape with { X = shape.X + dx })
                    .ToArray(),
                MathZones = MathZones.Select(zone => zone with { X = zone.X + dx })
                    .ToArray(),
                Floats = Floats.Select(f => f with { MarkerX = f.MarkerX + dx }).ToArray(),
                LeaderFills = LeaderFills
                    .Select(l => l with
                    {
                        StartX = l.StartX + dx,
                        EndX = l.EndX + dx,
                        AnchorX = l.AnchorX + dx
                    })
                    .ToArray(),
                TabDecorations = TabDecorations.Select(d => d with
                    {
                        StartX = d.StartX + dx,
                        EndX = d.EndX + dx
                    })
                    .ToArray(),
                BarRules = BarRules.Select(x => x + dx).ToArray()
            };
        }

        /// <summary>The forced break that ended this line (§17.3.3.1), or none.</summary>
        public BreakKind ForcedBreakKind { get; init; }

        /// <summary>
        /// Set from the break that ended the line. Its meaning rests on code not shown here, so it
        /// is described no further.
        /// </summary>
        public bool BreakIsParagraphFinal { get; init; }

        /// <summary><c>w:clear</c> of the break that ended this line (§17.3.3.1).</summary>
        public Lornetec.Docx.Layout.Model.BreakClear ClearFloats { get; init; }

        /// <summary>
        /// Only carried on the record. Nothing in this method reads it, and a shift leaves it
        /// unchanged.
        /// </summary>
        public bool NeedsWiderBand { get; init; }
    }
}
