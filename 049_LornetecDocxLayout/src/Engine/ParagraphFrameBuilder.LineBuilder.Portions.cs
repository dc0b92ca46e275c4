/*
 * Defines the positioned pieces a line is built from: text runs, images, text boxes, shapes, math
 * zones, float markers, tab leaders and tab decorations, each wrapping one layout value. Each
 * piece can produce a copy of itself moved horizontally by dx through ShiftedBy. ShiftedBy leaves
 * the piece it is called on untouched and returns a new one built from a `with` copy, so a line
 * can hold both old and moved positions.
 */
namespace Lornetec.Docx.Layout.Engine;

internal static partial class ParagraphFrameBuilder
{
    private sealed partial class LineBuilder
    {
        #region portion

        /// <summary>
        /// Only X moves; every other field of the run comes over unchanged in the `with` copy. For
        /// example, X = 12 with dx = 3.5 gives a run at X = 15.5, and a negative dx moves it left.
        /// </summary>
        private sealed record RunPortion(RunLayout Run) : Portion
        {
            #region geometry

            /// <inheritdoc />
            public override Portion ShiftedBy(double dx) => new RunPortion(
                Run with
                {
                    X = Run.X + dx
                }
            );

            #endregion geometry
        };

        private sealed record ImagePortion(ImageLayout Image) : Portion
        {
            #region geometry

            /// <inheritdoc />
            public override Portion ShiftedBy(double dx) => new ImagePortion(
                Image with
                {
                    X = Image.X + dx
                }
            );

            #endregion geometry
        };

        private sealed record TextBoxPortion(TextBoxLayout TextBox) : Portion
        {
            #region geometry

            /// <inheritdoc />
            public override Portion ShiftedBy(double dx) => new TextBoxPortion(
                TextBox with
                {
                    X = TextBox.X + dx
                }
            );

            #endregion geometry
        };

        private sealed record ShapePortion(ShapeLayout Shape) : Portion
        {
            #region geometry

            /// <inheritdoc />
            public override Portion ShiftedBy(double dx) => new ShapePortion(
                Shape with
                {
                    X = Shape.X + dx
                }
            );

            #endregion geometry
        };

        private sealed record MathPortion(MathZoneLayout Zone) : Portion
        {
            #region geometry

            /// <inheritdoc />
            public override Portion ShiftedBy(double dx) => new MathPortion(
                Zone with
                {
                    X = Zone.X + dx
                }
            );

            #endregion geometry
        };

        /// <summary>
        /// Only MarkerX moves here; any other coordinates the placed float holds are copied
        /// unchanged, so the float's own placement is not moved with the line.
        /// </summary>
        private sealed record FloatPortion(PlacedFloat Float) : Portion
        {
            #region geometry

            /// <inheritdoc />
            public override Portion ShiftedBy(double dx) => new FloatPortion(
                Float with
                {
                    MarkerX = Float.MarkerX + dx
                }
            );

            #endregion geometry
        };

        /// <summary>
        /// Moves the whole leader: StartX, EndX and AnchorX all get dx, and a null AnchorX stays
        /// null. For example, StartX 40, EndX 90, AnchorX 90 with dx 10 become 50, 100 and 100.
        /// </summary>
        private sealed record LeaderPortion(LeaderFill Fill) : Portion
        {
            #region geometry

            /// <inheritdoc />
            public override Portion ShiftedBy(double dx)
            {
                // Unlike the record-wrapping portions, which copy with a `with` expression, the
                // fill is cloned and then mutated, so the original fill held by this portion stays
                // at its old position.
                // LeaderFill is an immutable record here, so the copy is made with `with`.
                var shifted = Fill with
                {
                    StartX = Fill.StartX + dx,
                    EndX = Fill.EndX + dx,
                    AnchorX = Fill.AnchorX is null
                        ? null
                        : Fill.AnchorX + dx,
                };

                return new LeaderPortion(shifted);
            }

            #endregion geometry
        };

        /// <summary>
        /// Unlike the leader, a decoration has no anchor to carry, so only its two ends move.
        /// </summary>
        private sealed record DecorationPortion(TabDecorationFill Fill) : Portion
        {
            #region geometry

            /// <inheritdoc />
            public override Portion ShiftedBy(double dx)
            {
                // Both ends get the same dx, so the width EndX − StartX stays the same; for
                // example, 20..60 with dx 5 becomes 25..65.
                var shifted = Fill with
                {
                    StartX = Fill.StartX + dx,
                    EndX = Fill.EndX + dx,
                };

                return new DecorationPortion(shifted);
            }

            #endregion geometry
        };

        #endregion portion
    }
}
