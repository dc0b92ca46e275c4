/*
 * Lays out a justified line by spreading the spare width over the expandable whitespace of runs at
 * or after the justification start. Each later run or inline object is shifted right by the
 * expansion gathered before it. Leading whitespace, counted by _leadingSpaceCount, and the
 * whitespace closing the line are not expanded, and a run holding both leading whitespace and body
 * text is split in two. Vertical-alignment shifts come after all positions are fixed, and the
 * portions are then grouped by kind into a LineLayout. The same partial class also finds tab
 * stops, with an indent acting as an implicit stop, and builds plain leader run properties.
 */
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Text;

namespace Lornetec.Docx.Layout.Engine;

internal static partial class ParagraphFrameBuilder
{
    private sealed partial class LineBuilder
    {
        /// <summary>
        /// Builds the line with <paramref name="extraWidth"/> spread evenly over
        /// the expandable whitespace of the justified portions. Leading and
        /// trailing whitespace is not expanded. Returns <c>false</c> when the
        /// line has no whitespace to expand.
        /// </summary>
        private bool TryBuildJustifiedLine(double extraWidth, out LineLayout? line)
        {
            // line stays null on every path that returns false.
            line = null;
            // Starts negative so trailing whitespace and the _leadingSpaceCount leading characters are
            // excluded from the total that the justified runs then add up.
            int expandable = -TrailingExpandableCount() - _leadingSpaceCount;
            foreach (RunLayout run in Runs())
            {
                if (IsJustified(run.X))
                {
                    expandable += CountExpandable(run.Text);
                }
            }
            // A count of zero or less means only leading or trailing whitespace, or none at all,
            // so there is nothing to divide extraWidth over.
            if (expandable <= 0)
            {
                return false;
            }

            // Example: extraWidth 12 over one justified run "a b c " with no leading space gives 3
            // - 1 trailing = 2 expandable, so perSpace is 6.
            double perSpace = extraWidth / expandable;
            // expanded counts expandable characters already widened, and perSpace * expanded is
            // how far the next portion must move right.
            int expanded = 0;
            int leadingToSkip = _leadingSpaceCount;
            // leadingWidth is the width of leading whitespace not yet passed, and it shrinks as
            // whole-whitespace runs are consumed.
            double leadingWidth = _leadingSpaceWidth;
            var portions = new List<Portion>(_portions.Count);
            foreach (Portion portion in _portions)
            {
                if (portion is RunPortion { Run: var run })
                {
                    if (!IsJustified(run.X))
                    {
                        portions.Add(portion);
                        continue;
                    }
                    if (leadingToSkip > 0)
                    {
                        int skipped = LeadingExpandableCount(run.Text, leadingToSkip);
                        // A run made only of leading whitespace keeps its position and width, and
                        // the skip count and width carry on into the next run.
                        if (skipped == run.Text.Length)
                        {
                            portions.Add(portion);
                            leadingToSkip -= skipped;
                            leadingWidth -= run.Width;
                            continue;
                        }
                        // Example: "  ab cd" with two leading spaces worth 10, Width 40, perSpace
                        // 3 and expanded 0 becomes "  " of width 10 plus "ab cd" at X + 10 with
                        // width 30 + 3.
                        if (skipped > 0)
                        {
                            string rest = run.Text.Substring(skipped);
                            int restExpandable = CountExpandable(rest);
                            portions.Add(new RunPortion(run with
                            {
                                Text = run.Text.Substring(0, skipped),
                                Width = leadingWidth
                            }));
                            portions.Add(new RunPortion(run with
                            {
                                Text = rest,
                                X = run.X + leadingWidth + perSpace * expanded,
                                Width = run.Width - leadingWidth + perSpace * restExpandable,
                                SpaceExpansion = perSpace
                            }));
                            expanded += restExpandable;
                            leadingToSkip = 0;
                            leadingWidth = 0d;
                            continue;
                        }
                    }
                    // A run with no leading whitespace left to skip has its expandable characters
                    // widened, up to the count not yet used, so trailing whitespace is left out.
                    int count = Math.Max(0, Math.Min(CountExpandable(run.Text), expandable - expanded));
                    // Continuing the "a b c " example, count is min(3, 2) = 2, so the width grows
                    // by 12, X is unchanged, and the final space gets nothing because the count is
                    // used up.
                    portions.Add(new RunPortion(run with
                    {
                        X = run.X + perSpace * expanded,
                        Width = run.Width + perSpace * count,
                        SpaceExpansion = perSpace
                    }));
                    expanded += count;
                    continue;
                }

                // Inline objects past the justification start move with the text, while floats,
                // leaders and decorations keep their positions.
                if (portion is ImagePortion or TextBoxPortion or ShapePortion or MathPortion
                    && IsJustified(PortionX(portion)))
                {
                    portions.Add(portion.ShiftedBy(perSpace * expanded));
                    continue;
                }
                portions.Add(portion);
            }

            // WithVerticalAlignShift is applied only after every position has been fixed, so it sees the final
            // expanded coordinates.
            if (HasVerticalAlignment())
            {
                portions = portions.Select(WithVerticalAlignShift).ToList();
            }

            // LineMetrics yields the line's metrics together with the height that line spacing is
            // based on.
            var (metrics, spacingBasisHeight) = LineMetrics;
            // Each list takes the portions of one kind in their existing order.
            line = new LineLayout(X, LineWidth(), [.. portions.OfType<RunPortion>().Select(p => p.Run)], metrics)
            {
                SpacingBasisHeight = spacingBasisHeight,
                Images = [.. portions.OfType<ImagePortion>().Select(p => p.Image)],
                TextBoxes = [.. portions.OfType<TextBoxPortion>().Select(p => p.TextBox)],
                Shapes = [.. portions.OfType<ShapePortion>().Select(p => p.Shape)],
                MathZones = [.. portions.OfType<MathPortion>().Select(p => p.Zone)],
                Floats = [.. portions.OfType<FloatPortion>().Select(p => p.Float)],
                LeaderFills = [.. portions.OfType<LeaderPortion>().Select(p => p.Leader)],
                TabDecorations = [.. portions.OfType<DecorationPortion>().Select(p => p.Decoration)],
                BarRules = BarRulePositions(),
                MinHeight = _minHeight
            };
            return true;
        }

        /// <summary>The number of expandable characters opening <paramref name="text"/>, at most <paramref name="limit"/>.</summary>
        private static int LeadingExpandableCount(string text, int limit)
        {
            int count = 0;
            // Stops at the first non-expandable character, the end of the text or the limit,
            // whichever comes first; "  x" with limit 1 gives 1.
            while (count < text.Length && count < limit && LayoutWhitespace.IsExpandable(text[count]))
            {
                count++;
            }
            return count;
        }

        private static int CountExpandable(string text)
        {
            int count = 0;
            // Counts expandable characters anywhere in the text, not just at its ends.
            foreach (char c in text)
            {
                if (LayoutWhitespace.IsExpandable(c))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Yields the runs in the same order as _portions.
        /// </summary>
        private IEnumerable<RunLayout> Runs() =>
            _portions.OfType<RunPortion>().Select(p => p.Run);

        /// <summary>The number of expandable characters closing the line's text.</summary>
        private int TrailingExpandableCount()
        {
            int count = 0;
            // Walks the portions backwards. Non-run portions are passed over without ending the
            // count, empty runs add nothing, and the first non-expandable character ends the walk.
            for (int i = _portions.Count - 1; i >= 0; i--)
            {
                if (_portions[i] is RunPortion runPortion)
                {
                    string text = runPortion.Run.Text;
                    for (int j = text.Length - 1; j >= 0; j--)
                    {
                        if (!LayoutWhitespace.IsExpandable(text[j]))
                        {
                            return count;
                        }
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Distance from the line start to the pen, less trailing space, floored at zero.
        /// </summary>
        private double RemainingWidth() =>
            Math.Max(0d, _pen - X - _trailingSpace);

        /// <summary>
        /// The next tab position after <paramref name="position"/>, where a
        /// hanging indent ahead of the next stop acts as an implicit stop.
        /// </summary>
        private static (double?, TabStop?) NextTabStop(double position, IReadOnlyList<TabStop> tabStops, double defaultTabWidth, double? indentStop)
        {
            // indentStop is passed as the minimum, so any default stop lies beyond the indent as
            // well.
            var (stopPosition, stop) = FindTabStop(position, tabStops, defaultTabWidth, 0.01, indentStop);
            // Example: position 100, indent 300, default width 720 and no explicit stops gives a
            // default stop of 720, and 300 lies between, so (300, null) is returned.
            if (indentStop is { } indent
                && indent > position + 0.01
                && (!stopPosition.HasValue || indent < stopPosition.Value - 0.01))
            {
                return (indent, null);
            }
            return (stopPosition, stop);
        }

        /// <summary>
        /// The first non-bar stop past <paramref name="position"/>, or the next
        /// default stop beyond the last explicit one when that comes sooner.
        /// </summary>
        private static (double?, TabStop?) FindTabStop(double position, IReadOnlyList<TabStop> tabStops, double defaultTabWidth, double tolerance, double? minimum = null)
        {
            TabStop? next = null;
            foreach (TabStop stop in tabStops)
            {
                // Takes the first match in list order, which is the nearest stop only if tabStops
                // is sorted by position.
                if (stop.Alignment != TabAlignment.Bar && stop.Position > position + tolerance)
                {
                    next = stop;
                    break;
                }
            }

            // Without a positive default width, only an explicit stop can be returned, otherwise
            // (null, null).
            if (defaultTabWidth <= 0d)
            {
                return (next?.Position, next);
            }

            // lastStop stays 0 when every stop is a bar stop or the list is empty.
            double lastStop = 0d;
            for (int i = tabStops.Count - 1; i >= 0; i--)
            {
                if (tabStops[i].Alignment != TabAlignment.Bar)
                {
                    lastStop = tabStops[i].Position;
                    break;
                }
            }

            // The next multiple of defaultTabWidth strictly past the largest of position, lastStop
            // and minimum; position 100 and lastStop 500 with width 720 give floor(500.01 / 720) +
            // 1 = 1 multiple, so 720.
            double defaultStop = (Math.Floor((Math.Max(Math.Max(position, lastStop), minimum.GetValueOrDefault()) + tolerance) / defaultTabWidth) + 1d) * defaultTabWidth;
            // The explicit stop wins unless the default stop lies strictly before it; with no
            // explicit stop, the default is used.
            return next is { } explicitStop && !(defaultStop < explicitStop.Position)
                ? (explicitStop.Position, next)
                : (defaultStop, null);
        }

        /// <summary>
        /// Plain run properties for a tab leader: fonts, colours and caps are
        /// reset, and with <paramref name="withoutLines"/> the underline and
        /// strikethrough are dropped too.
        /// </summary>
        internal static RunProperties LeaderRunProperties(RunProperties source, bool withoutLines) =>
            source with
            {
                FontFamily = string.Empty,
                EastAsianFontFamily = null,
                ComplexScriptFontFamily = null,
                FontHint = FontHint.Default,
                BoldComplexScript = null,
                ItalicComplexScript = null,
                FontSizeComplexScript = null,
                KerningThreshold = null,
                Color = ColorRgb.Black,
                AutomaticColor = true,
                HighlightColor = null,
                ShadingColor = null,
                UnderlineColor = null,
                Caps = false,
                Underline = withoutLines ? UnderlineStyle.None : source.Underline,
                Strikethrough = !withoutLines && source.Strikethrough,
                DoubleStrikethrough = !withoutLines && source.DoubleStrikethrough
            };

        /// <summary>
        /// Offsets are measured from _marginX when it is set, otherwise from the line's X.
        /// </summary>
        private double AbsoluteX(double offset) =>
            (_marginX ?? X) + offset;

        /// <summary>
        /// The 0.01 tolerance lets a portion starting at _justifyStartX count as justified despite
        /// rounding.
        /// </summary>
        private bool IsJustified(double x) =>
            x >= _justifyStartX - 0.01;

        /// <summary>
        /// Other portion kinds give negative infinity, so IsJustified is false for them.
        /// </summary>
        private static double PortionX(Portion portion) => portion switch
        {
            ImagePortion image => image.Image.X,
            TextBoxPortion textBox => textBox.TextBox.X,
            ShapePortion shape => shape.Shape.X,
            MathPortion mathZone => mathZone.Zone.X,
            _ => double.NegativeInfinity
        };

        /// <summary>
        /// Portions are records, so ShiftedBy returns a moved copy and leaves the original
        /// unchanged.
        /// </summary>
        private abstract record Portion
        {
            public abstract Portion ShiftedBy(double offset);
        }

        private sealed partial record RunPortion(RunLayout Run) : Portion
        {
            /// <summary>
            /// Only the run's X changes; its width and text stay the same.
            /// </summary>
            public override Portion ShiftedBy(double offset) =>
                new RunPortion(Run with { X = Run.X + offset });
        }
    }
}
