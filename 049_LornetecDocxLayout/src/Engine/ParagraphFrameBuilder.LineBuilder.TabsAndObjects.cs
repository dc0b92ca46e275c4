/*
 * Lays out the parts of a line that are not plain text: vertical shifts for inline objects,
 * horizontal rules, math zones, floats, and ordinary, positional and bar tabs. Each piece is
 * appended to _portions, and most of them also move _pen forward. LineMetrics later turns the
 * metric fields, and the extents of _alignedObjects when vertical alignment is on, into the line's
 * height. Center, right and decimal tabs are not placed in one step. PlaceTabStop records a
 * PendingTabStop, and ResolvePendingTab later shifts the portions added after it and resizes its
 * fills, so AddTab, AddPositionalTab and FitPositionalTab resolve first before reading _pen.
 */
using Lornetec.Docx.Layout.Engine.MathLayout;
using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

internal static partial class ParagraphFrameBuilder
{
    private sealed partial class LineBuilder
    {
        /// <summary>
        /// Returns the vertical offset for an object of the given height under the paragraph's
        /// vertical alignment, or 0 when none is set; a positive value raises the object. Top puts
        /// the object's top at the line ascent, Center centres it between ascent and descent, and
        /// every other value drops it by half the descent. Example: ascent 12, descent 4 and a
        /// centred object 20 high give (12 − 4) / 2 − 10 = −6.
        /// </summary>
        private double VerticalAlignShift(double objectHeight)
        {
            if (!HasVerticalAlignment())
            {
                return 0;
            }

            double lineAscent = mKHGAU0rPa;
            double descent = S6oGuHV1h8.Descent;
            double shift;
            switch (_verticalAlignment)
            {
                case global::Lornetec.Docx.Layout.Model.VerticalTextAlignment.Top:
                    shift = lineAscent - objectHeight;
                    break;
                case global::Lornetec.Docx.Layout.Model.VerticalTextAlignment.Center:
                    shift = ((lineAscent - descent) / 2) - (objectHeight / 2);
                    break;
                default:
                    shift = -descent / 2;
                    break;
            }

            return shift;
        }

        /// <summary>
        /// Measures how far the aligned objects reach above and below the baseline once shifted.
        /// Each object's bottom is its stored offset plus its shift. Ascent is the highest top,
        /// never below 0, and depth is the larger of the object's own descent and how far its
        /// bottom sits below the baseline. A null list yields (0, 0). Example: height 20, offset 0,
        /// shift −6 give bottom −6, ascent 14 and depth max(descent, 6).
        /// </summary>
        private (double Ascent, double Depth) AlignedObjectExtent()
        {
            double ascent = 0;
            double depth = 0;
            foreach ((double height, double offset, double descent) in _alignedObjects ?? new System.Collections.Generic.List<(double, double, double)>())
            {
                double bottom = offset + VerticalAlignShift(height);
                ascent = System.Math.Max(ascent, System.Math.Max(0, height + bottom));
                depth = System.Math.Max(depth, System.Math.Max(descent, -bottom));
            }

            return (ascent, depth);
        }

        /// <summary>
        /// Returns an image, text box or shape portion rebuilt with AlignShift set from
        /// VerticalAlignShift. All other portions and numbering-label images come back unchanged,
        /// as does every portion when no vertical alignment is set.
        /// </summary>
        private LineBuilder.Portion WithVerticalAlignShift(LineBuilder.Portion item)
        {
            if (!HasVerticalAlignment())
            {
                return item;
            }

            if (item is LineBuilder.ImagePortion imageItem)
            {
                ImageLayout image = imageItem.Image();
                if (image.Image.IsNumberingLabel)
                {
                    return item;
                }

                ImageLayout shiftedImage = image;
                // The image's height is measured with its top and bottom effect extents added, so
                // the shift accounts for the whole drawn area.
                shiftedImage.AlignShift = VerticalAlignShift(image.Height + image.Image.EffectExtentTopPoints + image.Image.EffectExtentBottomPoints);
                return new LineBuilder.ImagePortion(shiftedImage);
            }

            if (item is LineBuilder.TextBoxPortion textBoxItem)
            {
                TextBoxLayout textBox = textBoxItem.TextBox();
                TextBoxLayout shiftedTextBox = textBox;
                shiftedTextBox.AlignShift = VerticalAlignShift(textBox.Height);
                return new LineBuilder.TextBoxPortion(shiftedTextBox);
            }

            if (item is LineBuilder.ShapePortion shapeItem)
            {
                ShapeLayout shape = shapeItem.Shape();
                ShapeLayout shiftedShape = shape;
                shiftedShape.AlignShift = VerticalAlignShift(shape.Height);
                return new LineBuilder.ShapePortion(shiftedShape);
            }

            return item;
        }

        /// <summary>
        /// Places a horizontal rule as a rectangle shape portion, as wide as the rule's resolved
        /// width. It registers the thickness and style as object metrics and moves _pen to the
        /// rule's right edge, never moving it backward.
        /// </summary>
        public void AddRule(global::Lornetec.Docx.Layout.Model.HorizontalRuleModel rule)
        {
            double availableWidth = LineWidth();
            double width;
            double offset;
            double left;
            Lornetec.Docx.Layout.Model.InlineShapeModel shape;
            global::Lornetec.Docx.Layout.Model.HorizontalRuleWidth ruleWidth = rule.Width;
            width = ruleWidth.Resolve(availableWidth);
            // A width that is zero, negative or wider than the line falls back to the full line
            // width.
            if (width <= 0 || width > availableWidth)
            {
                width = availableWidth;
            }

            double alignmentOffset;
            switch (rule.Alignment)
            {
                case global::Lornetec.Docx.Layout.Model.HorizontalRuleAlignment.Center:
                    // Example: available width 400 and rule width 100 give a centred offset of 150
                    // or a right offset of 300.
                    alignmentOffset = (availableWidth - width) / 2;
                    break;
                case global::Lornetec.Docx.Layout.Model.HorizontalRuleAlignment.Right:
                    alignmentOffset = availableWidth - width;
                    break;
                default:
                    alignmentOffset = 0;
                    break;
            }

            offset = alignmentOffset;
            // The Max keeps the rule from starting left of X.
            left = X + System.Math.Max(0, offset);
            Lornetec.Docx.Layout.Model.InlineShapeModel ruleShape = new Lornetec.Docx.Layout.Model.InlineShapeModel(new Lornetec.Docx.Layout.Model.AnchoredShapeContent("rect", rule.FillColorHex, null)
            {
                Geometry = global::Lornetec.Docx.Layout.Model.ShapeGeometry.Preset("rect"),
                Fill = global::Lornetec.Docx.Layout.Model.ShapeFill.Solid(rule.FillColorHex)
            }, width, rule.ThicknessPoints);
            ruleShape.Style = rule.Style;
            shape = ruleShape;
            _portions.Add(new LineBuilder.ShapePortion(new global::Lornetec.Docx.Layout.Engine.ParagraphFrameBuilder.ShapeLayout(shape, left, width, rule.ThicknessPoints)));
            // The rule's thickness and style feed both the registered object height and
            // hjYGStevcJ, which gI2ti62JFU may combine into the line metrics.
            RegisterObject(rule.ThicknessPoints, rule.Style);
            CombineObjectLineMetrics(rule.Style);
            _pen = System.Math.Max(_pen, left + width);
        }

        /// <summary>
        /// Appends a math zone at the current pen and folds the fragment's ascent and descent into
        /// IpdGJdLMc1 and S6oGuHV1h8. When a style is given, those metrics are first combined with
        /// Qsd86VP69E's result for that style. It raises _minHeight to the fragment's full height
        /// and advances the pen by the given width.
        /// </summary>
        public void AddMath(global::Lornetec.Docx.Layout.Engine.MathLayout.MathFragment fragment, double width, global::Lornetec.Docx.Layout.Model.RunProperties? style)
        {
            _portions.Add(new LineBuilder.MathPortion(new global::Lornetec.Docx.Layout.Engine.ParagraphFrameBuilder.MathZoneLayout(fragment, _pen, width, style)));
            FontMetrics metrics = new FontMetrics(fragment.Ascent, fragment.Descent);
            if (style is not null)
            {
                metrics = Combine(metrics, ParagraphFrameBuilder.Qsd86VP69E(style, _ctx));
            }

            IpdGJdLMc1 = Combine(IpdGJdLMc1, metrics);
            S6oGuHV1h8 = Combine(S6oGuHV1h8, metrics);
            // Once ohiGhbgrcT is true, gI2ti62JFU returns S6oGuHV1h8 as the line's base metrics.
            ohiGhbgrcT = true;
            _hasText = true;
            _minHeight = System.Math.Max(_minHeight, fragment.Ascent + fragment.Descent);
            _pen += width;
        }

        /// <summary>
        /// Folds object-line metrics into hjYGStevcJ. When the compatibility flag
        /// ObjectLineUsesRunFont is set and a style is given, the run's font is measured with its
        /// vertical position zeroed, so raised or lowered text does not change the result.
        /// Otherwise LluGZYs8KF is used.
        /// </summary>
        private void CombineObjectLineMetrics(global::Lornetec.Docx.Layout.Model.RunProperties? style)
        {
            FontMetrics resolved;
            if (_ctx.Compatibility.ObjectLineUsesRunFont && style is not null)
            {
                Lornetec.Docx.Layout.Model.RunProperties unshifted = style.zx();
                unshifted.VerticalPositionPoints = 0;
                resolved = Lornetec.Docx.Layout.Engine.ParagraphFrameBuilder.Qsd86VP69E(unshifted, _ctx);
            }
            else
            {
                resolved = LluGZYs8KF;
            }

            global::Lornetec.Docx.Layout.Fonts.FontMetrics metrics = resolved;
            hjYGStevcJ = Combine(hjYGStevcJ, metrics);
        }

        /// <summary>
        /// Chooses the line's base metrics. S6oGuHV1h8 is used once ohiGhbgrcT is set. Otherwise
        /// IpdGJdLMc1 is used alone when _currentRunIndex is non-negative, or when _minHeight is at
        /// most 0 and vLuGp04nDe is false. In the remaining cases IpdGJdLMc1 is combined with the
        /// object metrics in hjYGStevcJ.
        /// </summary>
        private global::Lornetec.Docx.Layout.Fonts.FontMetrics gI2ti62JFU()
            => ohiGhbgrcT ? S6oGuHV1h8 : ((_currentRunIndex >= 0 || (_minHeight <= 0 && !vLuGp04nDe)) ? IpdGJdLMc1 : Combine(IpdGJdLMc1, hjYGStevcJ));

        /// <summary>
        /// Returns the line's vertical metrics and an optional line height. It starts from the base
        /// ascent plus line gap, raised to PTJGkg7L1o's when CdkG9j2i3A is set. Ascent and descent
        /// are then widened by the aligned-object extent or, without vertical alignment but with
        /// vLuGp04nDe, by yUfG8QgJHO and t3TGNSNuSn. A null height means nothing outgrew the base
        /// metrics.
        /// </summary>
        private (global::Lornetec.Docx.Layout.Fonts.FontMetrics VerticalMetrics, double? LineHeight) LineMetrics
        {
            get
            {
                // With vLuGp04nDe set and CJgGQvZYcu clear, ShgtdMZCEF supplies the whole result.
                if (vLuGp04nDe && !CJgGQvZYcu)
                {
                    return ShgtdMZCEF;
                }

                global::Lornetec.Docx.Layout.Fonts.FontMetrics metrics = gI2ti62JFU();
                double textAscent = metrics.Ascent + metrics.LineGap;
                double ascent = textAscent;
                if (CdkG9j2i3A)
                {
                    ascent = System.Math.Max(ascent, PTJGkg7L1o.Ascent + PTJGkg7L1o.LineGap);
                }

                double descent = metrics.Descent;
                if (HasVerticalAlignment())
                {
                    (double objectAscent, double objectDepth) = AlignedObjectExtent();
                    ascent = System.Math.Max(ascent, objectAscent);
                    descent = System.Math.Max(descent, objectDepth);
                }
                else if (vLuGp04nDe)
                {
                    ascent = System.Math.Max(ascent, yUfG8QgJHO);
                    descent = System.Math.Max(descent, t3TGNSNuSn);
                }

                // With zero base height, any object extents computed above are dropped.
                if (metrics.Height <= 0)
                {
                    return CdkG9j2i3A ? (Combine(metrics, PTJGkg7L1o), null) : (metrics, null);
                }

                // Growth of 0.01 or less counts as none. Example: base ascent 10, gap 2 and
                // descent 3, with an aligned object reaching 16 above, give metrics (16, 3) and
                // line height 15.
                return ascent <= textAscent + 0.01 && descent <= metrics.Descent + 0.01 ? (metrics, null) : (new global::Lornetec.Docx.Layout.Fonts.FontMetrics(ascent, descent), metrics.Height);
            }
        }

        /// <summary>
        /// Builds metrics from yUfG8QgJHO as ascent and t3TGNSNuSn as descent. A zero-height base
        /// is replaced by IpdGJdLMc1 combined with hjYGStevcJ. The total height is the larger of
        /// the base height and ascent plus descent, with the descent kept fixed. Example: base
        /// height 14, ascent 10 and descent 2 give total 14, returned as (12, 2) with line height
        /// 14.
        /// </summary>
        private (global::Lornetec.Docx.Layout.Fonts.FontMetrics VerticalMetrics, double? LineHeight) ShgtdMZCEF
        {
            get
            {
                FontMetrics metrics = gI2ti62JFU();
                if (metrics.Height <= 0)
                {
                    metrics = Combine(IpdGJdLMc1, hjYGStevcJ);
                }

                double ascent = yUfG8QgJHO;
                if (CdkG9j2i3A)
                {
                    ascent = System.Math.Max(ascent, PTJGkg7L1o.Ascent + PTJGkg7L1o.LineGap);
                }

                double descent = t3TGNSNuSn;
                return (new global::Lornetec.Docx.Layout.Fonts.FontMetrics(System.Math.Max(metrics.Height, ascent + descent) - descent, descent), metrics.Height);
            }
        }

        /// <summary>
        /// Records the anchored object at the current pen; neither the pen nor the line metrics
        /// change.
        /// </summary>
        public void AddFloat(global::Lornetec.Docx.Layout.Model.AnchoredObject anchoredObject)
        {
            _portions.Add(new LineBuilder.FloatPortion(new global::Lornetec.Docx.Layout.Engine.ParagraphFrameBuilder.PlacedFloat(anchoredObject, _pen)));
        }

        /// <summary>
        /// Resolves any pending tab, then asks NextTabStop for the next stop after the pen,
        /// measured from _marginX or X when that is unset. When no position comes back the call
        /// does nothing. Without an explicit TabStop the tab is placed left-aligned with no leader,
        /// and fromTabStop tells PlaceTabStop whether an explicit stop was found.
        /// </summary>
        public void AddTab(System.Collections.Generic.IReadOnlyList<global::Lornetec.Docx.Layout.Model.TabStop> tabStops, double defaultTabStop, global::Lornetec.Docx.Layout.Model.RunProperties? runStyle = null, global::Lornetec.Docx.Layout.Fonts.ResolvedFont? font = null)
        {
            ResolvePendingTab();
            double origin = _marginX ?? X;
            double offset = _pen - origin;
            // _hangingTab is measured from X, so it is moved into the same origin. Example: X 36,
            // _marginX 0 and _hangingTab 18 give a limit of 54.
            double? lineLimit = _hangingTab is { } limit ? limit + (X - origin) : null;
            (double? Position, TabStop? StopForLeader) next = NextTabStop(offset, tabStops, defaultTabStop, lineLimit);
            double? position = next.Position;
            TabStop? stop = next.StopForLeader;
            if (!position.HasValue)
            {
                return;
            }

            double distance = position.GetValueOrDefault();
            PlaceTabStop(origin + distance, (!stop.HasValue) ? Lornetec.Docx.Layout.Model.TabAlignment.Left : stop.GetValueOrDefault().Alignment, stop?.Leader ?? TabLeader.None, runStyle, font, stop.HasValue);
        }

        /// <summary>
        /// Predicts, without changing any state, whether the next tab plus trailingWidth would pass
        /// RightLimit by more than 0.01. It returns false while a tab is pending, when no stop is
        /// found, when BeyondMargin applies, and when the stop is not a left stop without a leader.
        /// </summary>
        public bool TabOverflows(System.Collections.Generic.IReadOnlyList<global::Lornetec.Docx.Layout.Model.TabStop> tabStops, double defaultTabStop, double trailingWidth = 0)
        {
            if (_pendingTab is not null)
            {
                return false;
            }

            double origin = _marginX ?? X;
            double offset = _pen - origin;
            double? lineLimit = (_hangingTab is double limit) ? (limit + (X - origin)) : null;
            (double? Position, TabStop? StopForLeader) next = NextTabStop(offset, tabStops, defaultTabStop, lineLimit);
            double? position = next.Position;
            TabStop? stop = next.StopForLeader;
            if (!position.HasValue)
            {
                return false;
            }

            double distance = position.GetValueOrDefault();
            // These are lifted nullable comparisons: with no explicit stop, null != Left is true,
            // so a default stop always returns false here.
            if ((stop.HasValue ? new Lornetec.Docx.Layout.Model.TabAlignment?(stop.GetValueOrDefault().Alignment) : null) != Lornetec.Docx.Layout.Model.TabAlignment.Left || (stop.HasValue ? new Lornetec.Docx.Layout.Model.TabLeader?(stop.GetValueOrDefault().Leader) : null) != Lornetec.Docx.Layout.Model.TabLeader.None)
            {
                return false;
            }

            if (BeyondMargin(origin + distance, stop.HasValue))
            {
                return false;
            }

            return origin + distance + trailingWidth > RightLimit() + 0.01;
        }

        /// <summary>
        /// True only for an explicit stop, with bVktedLb9v() true, xneGUlFSRh false and the
        /// compatibility flag TabStopsExtendPastMargin on, and only when the position reaches the
        /// indented right edge X + LineWidth() within 0.01.
        /// </summary>
        private bool BeyondMargin(double position, bool fromTabStop)
            => fromTabStop && bVktedLb9v() && !xneGUlFSRh && _ctx.Compatibility.TabStopsExtendPastMargin
                && position >= X + LineWidth() - 0.01;

        /// <summary>
        /// Resolves any pending tab and computes the target X. If the pen is already at or past it,
        /// within 0.01, it records the tab as satisfied, sets oTnGvMSaJo and places nothing.
        /// Otherwise it places the stop with fromTabStop left false, so BeyondMargin never applies
        /// to positional tabs.
        /// </summary>
        public void AddPositionalTab(global::Lornetec.Docx.Layout.Model.PositionalTabBase tabBase, global::Lornetec.Docx.Layout.Model.TabAlignment alignment, global::Lornetec.Docx.Layout.Model.TabLeader leader, global::Lornetec.Docx.Layout.Model.RunProperties? runStyle = null, global::Lornetec.Docx.Layout.Fonts.ResolvedFont? font = null)
        {
            ResolvePendingTab();
            double position = PositionalTabX(tabBase, alignment);
            SetPositionalTabSatisfied(position <= _pen + 0.01);
            if (PositionalTabSatisfied())
            {
                oTnGvMSaJo = true;
                return;
            }

            PlaceTabStop(position, alignment, leader, runStyle, font);
        }

        /// <summary>
        /// Reports the result of the last AddPositionalTab, which is the only shown code that
        /// writes the flag.
        /// </summary>
        public bool PositionalTabSatisfied()
            => _positionalTabSatisfied;

        private void SetPositionalTabSatisfied(bool value)
            => _positionalTabSatisfied = value;

        /// <summary>
        /// Classifies a positional tab without placing it. More than 0.01 before the pen gives
        /// BackwardOrPending, within 0.01 gives Satisfied, and anything further gives
        /// ForwardUnsatisfied. It resolves any pending tab first, so it can still move the pen.
        /// </summary>
        public global::Lornetec.Docx.Layout.Engine.ParagraphFrameBuilder.PositionalTabFit FitPositionalTab(global::Lornetec.Docx.Layout.Model.PositionalTabBase tabBase, global::Lornetec.Docx.Layout.Model.TabAlignment alignment)
        {
            ResolvePendingTab();
            double position = PositionalTabX(tabBase, alignment);
            return position < _pen - 0.01
                ? global::Lornetec.Docx.Layout.Engine.ParagraphFrameBuilder.PositionalTabFit.BackwardOrPending
                : (position <= _pen + 0.01
                    ? global::Lornetec.Docx.Layout.Engine.ParagraphFrameBuilder.PositionalTabFit.Satisfied
                    : global::Lornetec.Docx.Layout.Engine.ParagraphFrameBuilder.PositionalTabFit.ForwardUnsatisfied);
        }

        /// <summary>
        /// The Indent base uses X and LineWidth(); every other base uses the margin origin and
        /// width, falling back to the same two values. Center picks the midpoint, Right the end,
        /// and any other alignment the start. Example: margin 0 and width 468 give 234 for Center.
        /// </summary>
        private double PositionalTabX(global::Lornetec.Docx.Layout.Model.PositionalTabBase tabBase, global::Lornetec.Docx.Layout.Model.TabAlignment alignment)
        {
            double start;
            double width;
            if (tabBase == global::Lornetec.Docx.Layout.Model.PositionalTabBase.Indent)
            {
                start = X;
                width = LineWidth();
            }
            else
            {
                start = _marginX ?? X;
                width = _marginWidth ?? LineWidth();
            }

            return alignment switch
            {
                global::Lornetec.Docx.Layout.Model.TabAlignment.Center => start + (width / 2),
                global::Lornetec.Docx.Layout.Model.TabAlignment.Right => start + width,
                _ => start,
            };
        }

        /// <summary>
        /// Moves the pen to the stop and adds leader and decoration fills over the gap. Center,
        /// right and decimal stops become a PendingTabStop, so ResolvePendingTab can later align
        /// the content that follows. Left stops reset the justification state instead.
        /// previousState keeps oTnGvMSaJo as it was before this call.
        /// </summary>
        private void PlaceTabStop(double position, global::Lornetec.Docx.Layout.Model.TabAlignment alignment, global::Lornetec.Docx.Layout.Model.TabLeader leader, global::Lornetec.Docx.Layout.Model.RunProperties? runStyle = null, global::Lornetec.Docx.Layout.Fonts.ResolvedFont? font = null, bool fromTabStop = false)
        {
            double startX = _pen;
            bool previousState = oTnGvMSaJo;
            bool beyondMargin = BeyondMargin(position, fromTabStop);
            bool stopsExtendPastMargin = fromTabStop && !xneGUlFSRh && _ctx.Compatibility.TabStopsExtendPastMargin;
            bool clamped = false;
            int leaderIndex;
            int decorationIndex;
            bool aligned;
            double rightEdge;
            double limit;
            double clampedPosition;
            if (alignment is global::Lornetec.Docx.Layout.Model.TabAlignment.Center or global::Lornetec.Docx.Layout.Model.TabAlignment.Right or global::Lornetec.Docx.Layout.Model.TabAlignment.Decimal)
            {
                aligned = true;
            }
            else
            {
                aligned = false;
            }

            // An aligned stop past the limit is clamped, unless explicit stops may extend past the
            // margin. The limit is the larger of the margin's and the indent's right edge while
            // xneGUlFSRh is false, otherwise the margin's edge. Example: X 36, LineWidth 400,
            // margin 0 width 468 and position 500 give limit 468 and a clamped position of 436.
            // The clamp never lands left of startX.
            if (aligned && !stopsExtendPastMargin)
            {
                rightEdge = (_marginX ?? X) + (_marginWidth ?? LineWidth());
                if (!xneGUlFSRh)
                {
                    limit = System.Math.Max(rightEdge, X + LineWidth());
                    clampedPosition = X + LineWidth();
                }
                else
                {
                    limit = rightEdge;
                    clampedPosition = rightEdge;
                }

                if (position > limit)
                {
                    clamped = true;
                    position = System.Math.Max(clampedPosition, startX);
                }
            }

            if (beyondMargin && alignment == Lornetec.Docx.Layout.Model.TabAlignment.Left)
            {
                // A left stop past the margin raises _extendedRightLimit to at least the margin
                // origin plus a fixed 1584.
                _extendedRightLimit = System.Math.Max(_extendedRightLimit ?? double.MinValue, (_marginX ?? X) + 1584);
                oTnGvMSaJo = true;
            }

            if (position > startX + 0.01)
            {
                // Once the pen moves forward, space typed before the tab no longer counts as
                // trailing space.
                _trailingSpace = 0;
            }

            _pen = position;
            leaderIndex = -1;
            // A leader is added only over a gap wider than 0.01. It uses the given style and font
            // only when both are supplied, else CurrentRunStyle(). Its index is kept so
            // ResolvePendingTab can resize it.
            if (leader != Lornetec.Docx.Layout.Model.TabLeader.None && _pen > startX + 0.01)
            {
                global::Lornetec.Docx.Layout.Model.RunProperties leaderStyle;
                global::Lornetec.Docx.Layout.Fonts.ResolvedFont leaderFont;
                if (runStyle is not null && font is not null)
                {
                    leaderStyle = runStyle;
                    leaderFont = font;
                }
                else
                {
                    (global::Lornetec.Docx.Layout.Model.RunProperties Item1, global::Lornetec.Docx.Layout.Fonts.ResolvedFont Item2) current = CurrentRunStyle();
                    leaderStyle = current.Item1;
                    leaderFont = current.Item2;
                }

                leaderIndex = _portions.Count;
                _portions.Add(new LineBuilder.LeaderPortion(new global::Lornetec.Docx.Layout.Engine.LeaderFill(startX, _pen, leader, leaderStyle, leaderFont, _pen)));
                if (!clamped)
                {
                    oTnGvMSaJo = true;
                }
            }

            decorationIndex = -1;
            // A decoration fill needs both runStyle and font, an underline or strikethrough in the
            // style, and a gap wider than 0.01.
            if (runStyle is not null)
            {
                global::Lornetec.Docx.Layout.Model.RunProperties decorationStyle = runStyle;
                if (font is not null)
                {
                    global::Lornetec.Docx.Layout.Fonts.ResolvedFont decorationFont = font;
                    if (decorationStyle.HasUnderline || decorationStyle.Strikethrough || decorationStyle.DoubleStrikethrough)
                    {
                        if (_pen > startX + 0.01)
                        {
                            decorationIndex = _portions.Count;
                            _portions.Add(new LineBuilder.DecorationPortion(new global::Lornetec.Docx.Layout.Engine.TabDecorationFill(startX, _pen, decorationStyle, decorationFont)));
                        }
                    }
                }
            }

            if (alignment is global::Lornetec.Docx.Layout.Model.TabAlignment.Center or global::Lornetec.Docx.Layout.Model.TabAlignment.Right or global::Lornetec.Docx.Layout.Model.TabAlignment.Decimal)
            {
                aligned = true;
            }
            else
            {
                aligned = false;
            }

            if (aligned)
            {
                if (!clamped)
                {
                    oTnGvMSaJo = true;
                }

                // PortionStart is the current count, so only portions added after this tab are
                // shifted when it resolves.
                _pendingTab = new LineBuilder.PendingTabStop(alignment, _pen, startX, _portions.Count, leaderIndex, decorationIndex, clamped, previousState);
                return;
            }

            // Past _justifyStartX, a left tab clears the justifiable-space counts and _hasText, so
            // justification stretches only spaces after it; _justifyStartX never moves back.
            if (_pen > _justifyStartX + 0.01)
            {
                _justifiableSpace = 0;
                _leadingSpaceWidth = 0;
                _leadingSpaceCount = 0;
                _hasText = false;
            }

            _justifyStartX = System.Math.Max(_justifyStartX, _pen);
        }

        /// <summary>
        /// Finishes a pending aligned tab by sliding the content typed since its stop into place.
        /// The content width is how far the pen has moved past the stop. Passing collapse for a
        /// clamped tab sends the content back to where the tab began.
        /// </summary>
        private void ResolvePendingTab(bool collapse = false)
        {
            LineBuilder.PendingTabStop pending;
            if (_pendingTab is LineBuilder.PendingTabStop value)
            {
                pending = value;
            }
            else
            {
                return;
            }

            // The pending tab is cleared first, so each tab is resolved at most once.
            _pendingTab = null;
            bool revert = pending.Clamped() && collapse;
            double contentWidth = _pen - pending.StopX();
            Lornetec.Docx.Layout.Model.TabAlignment alignment = pending.Alignment();
            bool trimsTrailing;
            if (alignment == Lornetec.Docx.Layout.Model.TabAlignment.Right || alignment == Lornetec.Docx.Layout.Model.TabAlignment.Decimal)
            {
                trimsTrailing = true;
            }
            else
            {
                trimsTrailing = false;
            }

            // Right and decimal tabs leave a trailing run of width _trailingSpace out of the aligned
            // width, clamped to the range 0 to contentWidth. Example: content 50 wide with 6
            // trailing gives 44, so the right tab places the content 44 to the left of the stop.
            double alignedWidth = trimsTrailing ? contentWidth - System.Math.Min(System.Math.Max(0, _trailingSpace), System.Math.Max(0, contentWidth)) : contentWidth;

            if (contentWidth <= 0.01)
            {
                // Empty content leaves everything in place, except a collapsed clamped tab: its
                // fills are emptied and the pen returns to StartX.
                if (revert)
                {
                    CollapseTabFills(pending);
                    _pen = pending.StartX();
                }

                return;
            }

            double target;
            if (pending.Alignment() == Lornetec.Docx.Layout.Model.TabAlignment.Decimal && DecimalPointX(pending.PortionStart()) is { } decimalX)
            {
                // The content starts at the stop, so shifting by StopX − decimalX puts the first
                // '.' on the stop. Example: stop 300 and a dot at 320 give target 280, a shift of
                // −20.
                target = pending.StopX() + (pending.StopX() - decimalX);
            }
            else
            {
                // Example: stop 300 and aligned width 44 give 256 for Right or 278 for Center.
                target = pending.Alignment() == Lornetec.Docx.Layout.Model.TabAlignment.Center ? pending.StopX() - (alignedWidth / 2) : (pending.StopX() - alignedWidth);
            }

            if (revert)
            {
                target = pending.StartX();
            }
            else if (target < pending.StartX() - 0.01)
            {
                // Content too wide to fit after the tab's start stays at the stop. Example: StartX
                // 200, stop 300 and width 120 right-aligned give 180, which falls back to 300, a
                // shift of 0.
                target = pending.StopX();
            }
            else if (pending.Clamped())
            {
                // A clamped tab whose content fits sets oTnGvMSaJo here, since PlaceTabStop
                // skipped it for clamped stops.
                oTnGvMSaJo = true;
            }

            double shift = target - pending.StopX();
            // Shifts within 0.01 leave the portions and pen untouched.
            if (shift < -0.01 || shift > 0.01)
            {
                for (int index = pending.PortionStart(); index < _portions.Count; index++)
                {
                    _portions[index] = _portions[index].ShiftedBy(shift);
                }

                _pen += shift;
            }

            if (pending.LeaderIndex() >= 0)
            {
                LeaderFill leaderFill = ((LineBuilder.LeaderPortion)_portions[pending.LeaderIndex()]).Fill();
                System.Collections.Generic.List<LineBuilder.Portion> items = _portions;
                int leaderIndex = pending.LeaderIndex();
                LeaderFill resizedLeader = leaderFill.age();
                // The leader now ends where the content begins, but never before its own start;
                // the decoration fill below is resized the same way.
                resizedLeader.EndX = System.Math.Max(target, leaderFill.StartX);
                items[leaderIndex] = new LineBuilder.LeaderPortion(resizedLeader);
            }

            if (pending.DecorationIndex() >= 0)
            {
                TabDecorationFill decorationFill = ((LineBuilder.DecorationPortion)_portions[pending.DecorationIndex()]).Fill();
                System.Collections.Generic.List<LineBuilder.Portion> items = _portions;
                int decorationIndex = pending.DecorationIndex();
                TabDecorationFill resizedDecoration = decorationFill.agf();
                resizedDecoration.EndX = System.Math.Max(target, decorationFill.StartX);
                items[decorationIndex] = new LineBuilder.DecorationPortion(resizedDecoration);
            }
        }

        /// <summary>
        /// Shrinks the tab's leader and decoration fills to zero width at their start. Their slots
        /// in _portions stay in place, so stored indices remain valid.
        /// </summary>
        private void CollapseTabFills(LineBuilder.PendingTabStop pending)
        {
            if (pending.LeaderIndex() >= 0)
            {
                LeaderFill leaderFill = ((LineBuilder.LeaderPortion)_portions[pending.LeaderIndex()]).Fill();
                System.Collections.Generic.List<LineBuilder.Portion> items = _portions;
                int leaderIndex = pending.LeaderIndex();
                LeaderFill emptyLeader = leaderFill.age();
                emptyLeader.EndX = leaderFill.StartX;
                items[leaderIndex] = new LineBuilder.LeaderPortion(emptyLeader);
            }

            if (pending.DecorationIndex() >= 0)
            {
                TabDecorationFill decorationFill = ((LineBuilder.DecorationPortion)_portions[pending.DecorationIndex()]).Fill();
                System.Collections.Generic.List<LineBuilder.Portion> items = _portions;
                int decorationIndex = pending.DecorationIndex();
                TabDecorationFill emptyDecoration = decorationFill.agf();
                emptyDecoration.EndX = decorationFill.StartX;
                items[decorationIndex] = new LineBuilder.DecorationPortion(emptyDecoration);
            }
        }

        /// <summary>
        /// Returns the X of the first '.' in the first run portion at or after startIndex that
        /// contains one. That X is the run's X plus the measured width of the text before the dot.
        /// Non-run portions are skipped, and null means no run has a dot.
        /// </summary>
        private double? DecimalPointX(int startIndex)
        {
            for (int index = startIndex; index < _portions.Count; index++)
            {
                global::Lornetec.Docx.Layout.Engine.ParagraphFrameBuilder.RunLayout run;
                int dotIndex;
                string beforeDot;
                if (_portions[index] is LineBuilder.RunPortion value)
                {
                    run = value.Run;
                    dotIndex = run.Text.IndexOf('.');
                    if (dotIndex >= 0)
                    {
                        beforeDot = run.Text.Substring(0, dotIndex);
                        return run.X + (beforeDot.Length == 0 ? 0 : _ctx.MeasureText(beforeDot, run.Style, run.Font, run.Level));
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Converts each recorded bar-tab position through AbsoluteX, in order; with none recorded
        /// it returns an empty array.
        /// </summary>
        private System.Collections.Generic.IReadOnlyList<double> BarRulePositions()
        {
            System.Collections.Generic.IReadOnlyList<double> result;
            if (_barTabPositions.Count != 0)
            {
                System.Collections.Generic.List<double> values = new System.Collections.Generic.List<double>();
                values.AddRange(System.Linq.Enumerable.Select<double, double>(_barTabPositions, AbsoluteX));
                result = new q<double>(values);
            }
            else
            {
                result = global::System.Array.Empty<double>();
            }

            return result;
        }
    }
}
