using Lornetec.Docx.Layout.Engine.MathLayout;
using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Text;

namespace Lornetec.Docx.Layout.Engine;

internal static partial class ParagraphFrameBuilder
{
    /// <summary>
    /// Builds one line (or one float-wrap segment of a line) left to right: text runs, inline
    /// objects, tabs with their leaders, and floats are kept as positioned portions, and
    /// <see cref="Finish"/> aligns or justifies them into a <see cref="LineLayout"/>.
    /// </summary>
    private sealed partial class LineBuilder
    {
        /// <summary>A placed piece of the line; shifting returns a moved copy.</summary>
        private abstract record Portion
        {
            public abstract Portion ShiftedBy(double dx);
        }

        /// <summary>A right, centre or decimal tab waiting for the text after it.</summary>
        private readonly record struct PendingTabStop(
            TabAlignment Alignment,
            double StopX,
            double StartX,
            int PortionStart,
            TabLeader Leader,
            RunProperties? Style);

        private readonly double _x;
        private readonly double _width;
        private readonly TextAlignment _alignment;
        private readonly FontMetrics _markMetrics;
        private readonly RunProperties _markStyle;
        private readonly ResolvedFont _markFont;
        private readonly LayoutContext _ctx;
        private readonly double? _hangingTab;
        private readonly double _originX;
        private readonly double _marginWidth;
        private readonly IReadOnlyList<double> _barTabPositions;
        private readonly bool _bidi;
        private readonly bool _hangPunctuation;
        private readonly bool _hangTrailingPunctuation;
        private readonly VerticalTextAlignment _verticalAlignment;
        private readonly bool _constrained;

        private readonly List<Portion> _portions = [];
        private double _pen;
        private FontMetrics _metrics;
        private bool _hasMetrics;
        private bool _hasObject;
        private double _objectAscent;
        private double _objectDescent;
        private bool _hasContent;
        private bool _hasText;
        private double _trailingSpace;
        private double _justifiableSpace;
        private int _justifyStart;
        private bool _closeRun;
        private PendingTabStop? _pendingTab;
        private RunProperties? _breakStyle;

        public LineBuilder(
            double x,
            double width,
            TextAlignment alignment,
            FontMetrics markMetrics,
            RunProperties markStyle,
            ResolvedFont markFont,
            LayoutContext ctx,
            double? hangingTab,
            double? marginX,
            double? marginWidth,
            IReadOnlyList<double> barTabPositions,
            bool bidi,
            bool hangPunctuation,
            bool hangTrailingPunctuation,
            VerticalTextAlignment verticalAlignment,
            bool constrained)
        {
            _x = x;
            _width = width;
            _alignment = alignment;
            _markMetrics = markMetrics;
            _markStyle = markStyle;
            _markFont = markFont;
            _ctx = ctx;
            _hangingTab = hangingTab;
            // Tab stop positions are measured from the text column edge (the margin), not from
            // the paragraph indent.
            _originX = marginX ?? x;
            _marginWidth = marginWidth ?? width;
            _barTabPositions = barTabPositions;
            _bidi = bidi;
            _hangPunctuation = hangPunctuation;
            _hangTrailingPunctuation = hangTrailingPunctuation;
            _verticalAlignment = verticalAlignment;
            _constrained = constrained;
            _pen = x;
        }

        private double Right => _x + _width;

        /// <summary>The room left between the pen and the line's right edge, never negative.</summary>
        public double AvailableWidth => Math.Max(0d, Right - _pen);

        /// <summary>True while the pen is still left of the hanging-indent tab stop.</summary>
        public bool InHangingIndent => _hangingTab is { } hanging && _pen < _x + hanging - 0.01;

        /// <summary>True once anything (text, whitespace, tab, object) sits on the line.</summary>
        public bool HasContent => _hasContent;

        public bool HasPendingTab => _pendingTab is not null;

        /// <summary>True when a tab is pending and nothing has been placed after it yet.</summary>
        public bool PendingTabAtEnd => _pendingTab is { } tab && tab.PortionStart >= _portions.Count;

        /// <summary>The outcome of the last <see cref="TryFitWord"/> while a probe observer is attached.</summary>
        public JustifyFitDecision? PendingJustifyDecision { get; set; }

        public bool Fits(double width) => _pen + width <= Right + 0.01;

        /// <summary>
        /// Whether a word of <paramref name="width"/> fits: outright, or on a justified line by
        /// compressing the line's interior spaces up to the compatibility shrink limit.
        /// </summary>
        public bool TryFitWord(double width, bool justifiable)
        {
            double overflow = _pen + width - Right;
            double cap = _ctx.Compatibility.JustificationShrinkLimit * _justifiableSpace;
            JustifyFitOutcome outcome;
            bool fits;
            if (overflow <= 0.01)
            {
                (outcome, fits) = (JustifyFitOutcome.FitsOutright, true);
            }
            else if (_alignment != TextAlignment.Justify || !justifiable || _pendingTab is not null)
            {
                (outcome, fits) = (JustifyFitOutcome.NotJustifyEligible, false);
            }
            else if (_justifiableSpace <= 0.01)
            {
                (outcome, fits) = (JustifyFitOutcome.WrappedNoWhitespace, false);
            }
            else if (overflow > cap + 0.01)
            {
                (outcome, fits) = (JustifyFitOutcome.WrappedByCap, false);
            }
            else
            {
                (outcome, fits) = (JustifyFitOutcome.KeptByCompression, true);
            }

            // The decision record is only built while a diagnostic observer listens.
            PendingJustifyDecision = JustifyFitProbe.Observer is null
                ? null
                : new JustifyFitDecision(outcome, overflow, _justifiableSpace, Right - _pen,
                    Math.Max(0d, _justifiableSpace - _trailingSpace), cap, "", "")
                {
                    NaturalLineWidth = _pen - _x,
                    CandidateWidth = width,
                    ExactJustifiableWs = _justifiableSpace,
                    ExactTrailingWs = _trailingSpace,
                    MeasureWidth = _width,
                };
            return fits;
        }

        public string LineText() =>
            string.Concat(_portions.OfType<RunPortion>().Select(static portion => portion.Run.Text));

        public void AddText(
            string text,
            double width,
            RunProperties style,
            FontMetrics metrics,
            ResolvedFont font,
            double fontSize,
            int? footnoteId,
            int? footnoteNumber,
            byte bidiLevel,
            bool isRightToLeft,
            bool isComplexScript,
            bool isNumberingLabel)
        {
            CombineMetrics(metrics);
            bool isSpace = text.Length > 0 && text.All(LayoutWhitespace.IsExpandable);
            // A run continues the previous one when nothing separates them: same formatting,
            // typeface and level, no note reference, and no tab or marker in between.
            if (!_closeRun
                && footnoteId is null
                && _portions.Count > 0
                && _portions[^1] is RunPortion { Run: { FootnoteId: null } last }
                && last.Style == style
                && last.Level == bidiLevel
                && ReferenceEquals(last.Font.Typeface, font.Typeface)
                && Math.Abs(last.X + last.Width - _pen) < 0.01)
            {
                _portions[^1] = new RunPortion(last with { Text = last.Text + text, Width = last.Width + width });
            }
            else
            {
                _portions.Add(new RunPortion(new RunLayout(text, _pen, width, style, font, footnoteId, footnoteNumber)
                {
                    NominalFontSize = fontSize,
                    Level = bidiLevel,
                    Metrics = metrics,
                }));
            }

            _closeRun = false;
            _hasContent = true;
            if (isSpace)
            {
                _trailingSpace += width;
                // Only spaces that follow content can stretch or shrink under justification.
                if (_hasText)
                {
                    _justifiableSpace += width;
                }
            }
            else
            {
                _trailingSpace = 0;
                _hasText = true;
            }

            _pen += width;
        }

        public void AddImage(ImageRunModel image)
        {
            var (width, height) = InlineObjectFootprint.Of(image, _ctx);
            _portions.Add(new ImagePortion(new ImageLayout(image, _pen, width, height)));
            // A numbering picture takes width but leaves the line height to the text.
            if (!image.IsNumberingLabel)
            {
                RegisterObject(height + image.EffectExtentTopPoints + image.EffectExtentBottomPoints, image.Style);
            }

            AdvanceOverObject(width);
        }

        public void AddTextBox(InlineTextBoxModel textBox)
        {
            var (width, height) = InlineObjectFootprint.Of(textBox, _ctx);
            _portions.Add(new TextBoxPortion(new TextBoxLayout(textBox, _pen, width, height)
            {
                ContentHeight = InlineObjectFootprint.ContentHeight(textBox, _ctx),
            }));
            RegisterObject(height, textBox.Style);
            AdvanceOverObject(width);
        }

        public void AddShape(InlineShapeModel shape)
        {
            var (width, height) = InlineObjectFootprint.Of(shape, _ctx);
            _portions.Add(new ShapePortion(new ShapeLayout(shape, _pen, width, height)));
            RegisterObject(height, shape.Style);
            AdvanceOverObject(width);
        }

        /// <summary>
        /// A horizontal rule becomes a solid rectangle of its resolved width, aligned within the
        /// line; a width of zero or wider than the line takes the full line.
        /// </summary>
        public void AddRule(HorizontalRuleModel rule)
        {
            double width = rule.Width.Resolve(_width);
            if (width <= 0 || width > _width)
            {
                width = _width;
            }

            double offset = rule.Alignment switch
            {
                HorizontalRuleAlignment.Center => (_width - width) / 2,
                HorizontalRuleAlignment.Right => _width - width,
                _ => 0,
            };
            double left = _x + Math.Max(0, offset);
            var shape = new InlineShapeModel(new AnchoredShapeContent("rect", rule.FillColorHex, null)
            {
                Geometry = ShapeGeometry.Preset("rect"),
                Fill = ShapeFill.Solid(rule.FillColorHex),
            }, width, rule.ThicknessPoints)
            {
                Style = rule.Style,
            };
            _portions.Add(new ShapePortion(new ShapeLayout(shape, left, width, rule.ThicknessPoints)));
            RegisterObject(rule.ThicknessPoints, rule.Style);
            _closeRun = true;
            _trailingSpace = 0;
            _pen = Math.Max(_pen, left + width);
        }

        public void AddMath(MathFragment fragment, double width, RunProperties? style)
        {
            _portions.Add(new MathPortion(new MathZoneLayout(fragment, _pen, width, style ?? _markStyle)));
            CombineMetrics(new FontMetrics(fragment.Ascent, fragment.Descent, 0d));
            if (style is not null)
            {
                CombineMetrics(ResolveMetrics(style, _ctx).Metrics);
            }

            _hasContent = true;
            _hasText = true;
            _closeRun = true;
            _trailingSpace = 0;
            _pen += width;
        }

        /// <summary>Records a float anchored at the pen; it takes no room on the line.</summary>
        public void AddFloat(AnchoredObject anchored) =>
            _portions.Add(new FloatPortion(new PlacedFloat(anchored, _pen)));

        /// <summary>A zero-width marker splits the text runs around it.</summary>
        public void AddMarker(Inline marker) => _closeRun = true;

        /// <summary>
        /// Sets the pen back by <paramref name="offset"/>, so a centred or right-aligned numbering
        /// label is centred on, or ends at, the indent.
        /// </summary>
        public void Indent(double offset) => _pen -= offset;

        /// <summary>A forced break joins the line height in the formatting of the run it sits in.</summary>
        public void AddForcedBreak(RunProperties? properties)
        {
            ResolvePendingTab();
            CombineMetrics(properties is null ? _markMetrics : ResolveVertAlign(properties, _ctx).Metrics);
        }

        /// <summary>The paragraph mark's formatting joins the height of the paragraph's last line.</summary>
        public void AddParagraphMark() => CombineMetrics(_markMetrics);

        /// <summary>The formatting of the tab a line wrapped at; it sizes a line with no text.</summary>
        public void SetBreakStyle(RunProperties? style) => _breakStyle = style;

        public bool TabOverflows(IReadOnlyList<TabStop> tabStops, double defaultTabStop, double followingWidth)
        {
            var (position, stop) = NextTabStop(tabStops, defaultTabStop);
            if (position is not { } x)
            {
                return false;
            }

            if (x > Right + 0.01)
            {
                return true;
            }

            // Inside a hanging indent the tab is judged together with the text it introduces.
            bool leftAligned = stop is null || stop.Value.Alignment == TabAlignment.Left;
            return followingWidth > 0 && leftAligned && x + followingWidth > Right + 0.01;
        }

        public void AddTab(IReadOnlyList<TabStop> tabStops, double defaultTabStop, RunProperties? properties, FontMetrics? metrics)
        {
            ResolvePendingTab();
            if (metrics is { } tabMetrics)
            {
                CombineMetrics(tabMetrics);
            }

            BeginTabSegment();
            var (position, stop) = NextTabStop(tabStops, defaultTabStop);
            if (position is not { } x)
            {
                return;
            }

            var alignment = stop?.Alignment ?? TabAlignment.Left;
            var leader = stop?.Leader ?? TabLeader.None;
            PlaceTabStop(x, alignment, leader, properties);
        }

        public PositionalTabFit FitPositionalTab(TabAlignment alignment, PositionalTabBase relativeTo)
        {
            double x = PositionalTabX(alignment, relativeTo);
            if (x < _pen - 0.01)
            {
                return PositionalTabFit.Overflows;
            }

            return x <= _pen + 0.01 ? PositionalTabFit.Marginal : PositionalTabFit.Fits;
        }

        public void AddPositionalTab(
            TabAlignment alignment,
            PositionalTabBase relativeTo,
            TabLeader leader,
            RunProperties? properties,
            FontMetrics? metrics)
        {
            ResolvePendingTab();
            if (metrics is { } tabMetrics)
            {
                CombineMetrics(tabMetrics);
            }

            BeginTabSegment();
            PlaceTabStop(Math.Max(_pen, PositionalTabX(alignment, relativeTo)), alignment, leader, properties);
        }

        /// <summary>
        /// Whether the text after the pending tab, grown by <paramref name="width"/>, would run
        /// past the line's right edge once aligned to the tab.
        /// </summary>
        public bool PendingTabOverflows(double width)
        {
            if (_pendingTab is not { } tab)
            {
                return false;
            }

            double contentWidth = _pen + width - tab.StartX;
            double start = Math.Max(tab.StartX, AlignedStart(tab, contentWidth));
            return start + contentWidth > Right + 0.01;
        }

        /// <summary>Whether the rest of the paragraph, aligned to the pending tab, would be clipped at the right edge.</summary>
        public bool PendingTabClips(double restWidth)
        {
            if (_pendingTab is not { } tab)
            {
                return false;
            }

            double start = Math.Max(tab.StartX, AlignedStart(tab, restWidth));
            return start + restWidth > Right + 0.01;
        }

        /// <summary>Drops a pending tab that has nothing after it; the pen returns to where the tab began.</summary>
        public void DiscardPendingTab()
        {
            if (_pendingTab is not { } tab)
            {
                return;
            }

            _portions.RemoveRange(tab.PortionStart, _portions.Count - tab.PortionStart);
            _pen = tab.StartX;
            _pendingTab = null;
        }

        /// <summary>
        /// Moves the text after a pending right, centre or decimal tab so it ends at, centres on,
        /// or puts its decimal point at the stop, and fills the gap with the tab's leader.
        /// </summary>
        public void ResolvePendingTab()
        {
            if (_pendingTab is not { } tab)
            {
                return;
            }

            _pendingTab = null;
            double contentWidth = _pen - tab.StartX;
            double shift = Math.Max(0d, AlignedStart(tab, contentWidth, DecimalOffset(tab)) - tab.StartX);
            if (shift <= 0d)
            {
                return;
            }

            for (int i = tab.PortionStart; i < _portions.Count; i++)
            {
                _portions[i] = _portions[i].ShiftedBy(shift);
            }

            _portions.InsertRange(tab.PortionStart, GapPortions(tab.StartX, tab.StartX + shift, tab.Leader, tab.Style));
            _pen += shift;
        }

        /// <summary>
        /// Aligns or justifies the placed portions and returns the line. <paramref name="justify"/>
        /// allows justification (a paragraph's last line passes false); <paramref name="wrapped"/>
        /// tells a line ended by wrapping from one ended by a break or the paragraph end.
        /// </summary>
        public LineLayout Finish(bool justify, bool wrapped)
        {
            ResolvePendingTab();
            var metrics = _hasMetrics
                ? _metrics
                : _breakStyle is { } breakStyle ? ResolveVertAlign(breakStyle, _ctx).Metrics : _markMetrics;
            if (_hasObject)
            {
                metrics = metrics.CombineLine(new FontMetrics(_objectAscent, _objectDescent, 0d));
            }

            // Trailing whitespace hangs past the edge and never takes part in alignment.
            double contentEnd = _pen - _trailingSpace;
            if (contentEnd > Right + 0.01 && (_hangPunctuation || _hangTrailingPunctuation)
                && _portions.Count > 0 && _portions[^1] is RunPortion { Run: var lastRun })
            {
                double hang = HangingPunctuation.TrailingHangAdvance(lastRun.Text, false, false,
                    text => _ctx.MeasureText(text, lastRun.Style, lastRun.Font, lastRun.Level));
                contentEnd = Math.Max(Right, contentEnd - hang);
            }

            double slack = Right - contentEnd;
            var alignment = _alignment;
            if (_bidi)
            {
                alignment = alignment switch
                {
                    TextAlignment.Start => TextAlignment.End,
                    TextAlignment.End => TextAlignment.Start,
                    _ => alignment,
                };
            }

            bool justified = alignment == TextAlignment.Justify && justify && Math.Abs(slack) > 0.01 && Justify(slack);
            if (!justified)
            {
                double shift = alignment switch
                {
                    TextAlignment.Center => slack / 2d,
                    TextAlignment.End => slack,
                    TextAlignment.Justify when _bidi && !justify => slack,
                    _ => 0d,
                };
                if (shift > 0d)
                {
                    for (int i = 0; i < _portions.Count; i++)
                    {
                        _portions[i] = _portions[i].ShiftedBy(shift);
                    }
                }
            }

            var runs = new List<RunLayout>();
            var images = new List<ImageLayout>();
            var textBoxes = new List<TextBoxLayout>();
            var shapes = new List<ShapeLayout>();
            var mathZones = new List<MathZoneLayout>();
            var floats = new List<PlacedFloat>();
            var leaders = new List<LeaderFill>();
            var decorations = new List<TabDecorationFill>();
            foreach (var portion in _portions)
            {
                switch (portion)
                {
                    case RunPortion run: runs.Add(run.Run); break;
                    case ImagePortion image: images.Add(image.Image); break;
                    case TextBoxPortion textBox: textBoxes.Add(textBox.TextBox); break;
                    case ShapePortion shape: shapes.Add(shape.Shape); break;
                    case MathPortion math: mathZones.Add(math.Zone); break;
                    case FloatPortion floating: floats.Add(floating.Float); break;
                    case LeaderPortion leader: leaders.Add(leader.Fill); break;
                    case DecorationPortion decoration: decorations.Add(decoration.Fill); break;
                }
            }

            return new LineLayout(_x, _width, runs, metrics)
            {
                Images = images,
                TextBoxes = textBoxes,
                Shapes = shapes,
                MathZones = mathZones,
                Floats = floats,
                LeaderFills = leaders,
                TabDecorations = decorations,
                BarRules = [.. _barTabPositions.Select(position => _originX + position)],
            };
        }

        /// <summary>
        /// Spreads <paramref name="slack"/> (negative to compress) over the interior spaces after
        /// the last tab: leading spaces and the line's trailing spaces keep their width. Returns
        /// false when there is no interior space to take it.
        /// </summary>
        private bool Justify(double slack)
        {
            var interior = new int[_portions.Count];
            int total = 0;
            bool seenContent = false;
            var pending = new List<(int Portion, int Count)>();
            for (int i = _justifyStart; i < _portions.Count; i++)
            {
                if (_portions[i] is not RunPortion { Run: var run })
                {
                    if (_portions[i] is FloatPortion)
                    {
                        continue;
                    }

                    // An object is content: spaces before it become interior.
                    Commit();
                    seenContent = true;
                    continue;
                }

                foreach (char c in run.Text)
                {
                    if (LayoutWhitespace.IsExpandable(c))
                    {
                        if (seenContent)
                        {
                            pending.Add((i, 1));
                        }
                    }
                    else
                    {
                        Commit();
                        seenContent = true;
                    }
                }
            }

            if (total == 0)
            {
                return false;
            }

            double perSpace = slack / total;
            double offset = 0d;
            for (int i = _justifyStart; i < _portions.Count; i++)
            {
                if (_portions[i] is RunPortion { Run: var run } && interior[i] > 0)
                {
                    double extra = perSpace * interior[i];
                    _portions[i] = new RunPortion(run with
                    {
                        X = run.X + offset,
                        Width = run.Width + extra,
                        SpaceExpansion = perSpace,
                    });
                    offset += extra;
                }
                else if (offset != 0d)
                {
                    _portions[i] = _portions[i].ShiftedBy(offset);
                }
            }

            return true;

            void Commit()
            {
                foreach (var (portion, count) in pending)
                {
                    interior[portion] += count;
                    total += count;
                }

                pending.Clear();
            }
        }

        private void CombineMetrics(FontMetrics metrics)
        {
            _metrics = _hasMetrics ? _metrics.CombineLine(metrics) : metrics;
            _hasMetrics = true;
        }

        /// <summary>
        /// An inline object sits on the baseline, raised or lowered by its run's position: height
        /// 20 with a position of -5 reaches 15 above and 5 below the baseline.
        /// </summary>
        private void RegisterObject(double height, RunProperties? style)
        {
            double offset = style?.VerticalPositionPoints ?? 0d;
            _objectAscent = Math.Max(_objectAscent, Math.Max(0d, height + offset));
            _objectDescent = Math.Max(_objectDescent, Math.Max(0d, -offset));
            _hasObject = true;
        }

        private void AdvanceOverObject(double width)
        {
            _hasContent = true;
            _hasText = true;
            _closeRun = true;
            _trailingSpace = 0;
            _pen += width;
        }

        /// <summary>Justification only stretches the text after the last tab.</summary>
        private void BeginTabSegment()
        {
            _hasContent = true;
            _closeRun = true;
            _trailingSpace = 0;
            _justifiableSpace = 0;
            _hasText = false;
            _justifyStart = _portions.Count;
        }

        private void PlaceTabStop(double x, TabAlignment alignment, TabLeader leader, RunProperties? properties)
        {
            if (alignment is TabAlignment.Left or TabAlignment.Bar)
            {
                _portions.AddRange(GapPortions(_pen, x, leader, properties));
                _pen = Math.Max(_pen, x);
                _justifyStart = _portions.Count;
                return;
            }

            _pendingTab = new PendingTabStop(alignment, x, _pen, _portions.Count, leader, properties);
            _justifyStart = _portions.Count;
        }

        /// <summary>The leader and the underline decoration drawn across a tab's gap.</summary>
        private IEnumerable<Portion> GapPortions(double start, double end, TabLeader leader, RunProperties? style)
        {
            if (end - start <= 0.01)
            {
                yield break;
            }

            var gapStyle = style ?? _markStyle;
            var font = style is null ? _markFont : ResolveMetrics(style, _ctx).Resolved;
            if (leader != TabLeader.None)
            {
                yield return new LeaderPortion(new LeaderFill(start, end, leader, gapStyle, font));
            }

            if (gapStyle.HasUnderline)
            {
                yield return new DecorationPortion(new TabDecorationFill(start, end, gapStyle, font));
            }
        }

        /// <summary>
        /// The next tab stop after the pen: the nearest custom stop (bar tabs are not stops), the
        /// hanging-indent stop when it comes first, else the next default stop.
        /// </summary>
        private (double? Position, TabStop? Stop) NextTabStop(IReadOnlyList<TabStop> tabStops, double defaultTabStop)
        {
            double? best = null;
            TabStop? bestStop = null;
            foreach (var stop in tabStops)
            {
                if (stop.Alignment == TabAlignment.Bar)
                {
                    continue;
                }

                double x = _originX + stop.Position;
                if (x > _pen + 0.01 && (best is null || x < best))
                {
                    best = x;
                    bestStop = stop;
                }
            }

            if (_hangingTab is { } hanging && _x + hanging > _pen + 0.01 && (best is null || _x + hanging < best))
            {
                best = _x + hanging;
                bestStop = null;
            }

            if (best is null && defaultTabStop > 0)
            {
                double steps = Math.Floor((_pen - _originX + 0.01) / defaultTabStop) + 1;
                best = _originX + steps * defaultTabStop;
            }

            return (best, bestStop);
        }

        private double PositionalTabX(TabAlignment alignment, PositionalTabBase relativeTo)
        {
            double start = relativeTo == PositionalTabBase.Margin ? _originX : _x;
            double width = relativeTo == PositionalTabBase.Margin ? _marginWidth : _width;
            return alignment switch
            {
                TabAlignment.Center => start + width / 2d,
                TabAlignment.Right => start + width,
                _ => start,
            };
        }

        /// <summary>Where text of <paramref name="contentWidth"/> starts when aligned to the tab.</summary>
        private static double AlignedStart(PendingTabStop tab, double contentWidth, double? decimalOffset = null) =>
            tab.Alignment switch
            {
                TabAlignment.Center => tab.StopX - contentWidth / 2d,
                TabAlignment.Decimal => tab.StopX - (decimalOffset ?? contentWidth),
                _ => tab.StopX - contentWidth,
            };

        /// <summary>
        /// The width of the text after a decimal tab up to its first decimal point, or null when
        /// there is none (the text then ends at the stop).
        /// </summary>
        private double? DecimalOffset(PendingTabStop tab)
        {
            if (tab.Alignment != TabAlignment.Decimal)
            {
                return null;
            }

            for (int i = tab.PortionStart; i < _portions.Count; i++)
            {
                if (_portions[i] is RunPortion { Run: var run } && run.Text.IndexOf('.') is var index and >= 0)
                {
                    return run.X - tab.StartX + _ctx.MeasureText(run.Text[..index], run.Style, run.Font, run.Level);
                }
            }

            return null;
        }
    }
}
