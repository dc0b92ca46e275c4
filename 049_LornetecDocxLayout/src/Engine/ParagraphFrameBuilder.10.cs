using Lornetec.Docx.Layout.Engine.MathLayout;
using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

internal static partial class ParagraphFrameBuilder
{
    private sealed partial class jJ5Ft77uBNmdu3vwDLX
    {
        private double S9l7igeE5E(double objectHeight)
        {
            if (!lNRtaKvGZg())
            {
                return 0;
            }

            double lineAscent = mKHGAU0rPa;
            double descent = S6oGuHV1h8.Descent;
            double shift;
            switch (TXUGq0T9c5)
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

        private (double Ascent, double Depth) z027COhmMq()
        {
            double ascent = 0;
            double depth = 0;
            foreach ((double height, double offset, double descent) in rojGKk588N ?? new System.Collections.Generic.List<(double, double, double)>())
            {
                double bottom = offset + S9l7igeE5E(height);
                ascent = System.Math.Max(ascent, System.Math.Max(0, height + bottom));
                depth = System.Math.Max(depth, System.Math.Max(descent, -bottom));
            }

            return (ascent, depth);
        }

        private jJ5Ft77uBNmdu3vwDLX.ooZiqV1lHcYU6Nr1EOnl JO277mCHCA(jJ5Ft77uBNmdu3vwDLX.ooZiqV1lHcYU6Nr1EOnl item)
        {
            if (!lNRtaKvGZg())
            {
                return item;
            }

            if (item is jJ5Ft77uBNmdu3vwDLX.kS1XhX1lEfPwiMEPawPo imageItem)
            {
                ImageLayout image = imageItem.rBJ1lWv5khT();
                if (image.Image.IsNumberingLabel)
                {
                    return item;
                }

                ImageLayout shiftedImage = image;
                // Effect extents count toward the height, so the shift uses the picture's full
                // visual extent.
                shiftedImage.AlignShift = S9l7igeE5E(image.Height + image.Image.EffectExtentTopPoints + image.Image.EffectExtentBottomPoints);
                return new jJ5Ft77uBNmdu3vwDLX.kS1XhX1lEfPwiMEPawPo(shiftedImage);
            }

            if (item is jJ5Ft77uBNmdu3vwDLX.EGk26c1lj9jdKUn8EamG textBoxItem)
            {
                TextBoxLayout textBox = textBoxItem.FU01lrJRJBP();
                TextBoxLayout shiftedTextBox = textBox;
                shiftedTextBox.AlignShift = S9l7igeE5E(textBox.Height);
                return new jJ5Ft77uBNmdu3vwDLX.EGk26c1lj9jdKUn8EamG(shiftedTextBox);
            }

            if (item is jJ5Ft77uBNmdu3vwDLX.r1ig5H1l6k4K6ldol5rr shapeItem)
            {
                ShapeLayout shape = shapeItem.r6m1lPJrHLc();
                ShapeLayout shiftedShape = shape;
                shiftedShape.AlignShift = S9l7igeE5E(shape.Height);
                return new jJ5Ft77uBNmdu3vwDLX.r1ig5H1l6k4K6ldol5rr(shiftedShape);
            }

            return item;
        }

        public void zru7toWxcx(global::Lornetec.Docx.Layout.Model.HorizontalRuleModel rule)
        {
            double availableWidth = NMjt9qHSgo();
            double width;
            double offset;
            double left;
            Lornetec.Docx.Layout.Model.InlineShapeModel shape;
            global::Lornetec.Docx.Layout.Model.HorizontalRuleWidth ruleWidth = rule.Width;
            width = ruleWidth.Resolve(availableWidth);
            // A width that is zero or negative, or wider than the space available, falls back to
            // the full available width.
            if (width <= 0 || width > availableWidth)
            {
                width = availableWidth;
            }

            double alignmentOffset;
            switch (rule.Alignment)
            {
                case global::Lornetec.Docx.Layout.Model.HorizontalRuleAlignment.Center:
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
            // The left edge is never placed before X.
            left = X + System.Math.Max(0, offset);
            Lornetec.Docx.Layout.Model.InlineShapeModel ruleShape = new Lornetec.Docx.Layout.Model.InlineShapeModel(new Lornetec.Docx.Layout.Model.AnchoredShapeContent("rect", rule.FillColorHex, null)
            {
                Geometry = global::Lornetec.Docx.Layout.Model.ShapeGeometry.Preset("rect"),
                Fill = global::Lornetec.Docx.Layout.Model.ShapeFill.Solid(rule.FillColorHex)
            }, width, rule.ThicknessPoints);
            ruleShape.Style = rule.Style;
            shape = ruleShape;
            bMpGHChHZM.Add(new jJ5Ft77uBNmdu3vwDLX.r1ig5H1l6k4K6ldol5rr(new global::Lornetec.Docx.Layout.Engine.ParagraphFrameBuilder.ShapeLayout(shape, left, width, rule.ThicknessPoints)));
            jJ37TvVFV9(rule.ThicknessPoints, rule.Style);
            HUY7dDdRSs(rule.Style);
            V06G6NNyCe = System.Math.Max(V06G6NNyCe, left + width);
        }

        public void xT97G7dtt6(global::Lornetec.Docx.Layout.Engine.MathLayout.MathFragment fragment, double width, global::Lornetec.Docx.Layout.Model.RunProperties? style)
        {
            // The math zone starts at the current pen, so it is added before the pen advances by
            // width at the end.
            bMpGHChHZM.Add(new jJ5Ft77uBNmdu3vwDLX.LRgiiK1lv96bWhLT5AHA(new global::Lornetec.Docx.Layout.Engine.ParagraphFrameBuilder.MathZoneLayout(fragment, V06G6NNyCe, width, style)));
            FontMetrics metrics = new FontMetrics(fragment.Ascent, fragment.Descent);
            if (style is not null)
            {
                metrics = Ig57cByqgV(metrics, ParagraphFrameBuilder.Qsd86VP69E(style, CaKGbRtPGM));
            }

            IpdGJdLMc1 = Ig57cByqgV(IpdGJdLMc1, metrics);
            S6oGuHV1h8 = Ig57cByqgV(S6oGuHV1h8, metrics);
            ohiGhbgrcT = true;
            Dg4GOMqZZx = true;
            KGrGVENRVr = System.Math.Max(KGrGVENRVr, fragment.Ascent + fragment.Descent);
            V06G6NNyCe += width;
        }

        private void HUY7dDdRSs(global::Lornetec.Docx.Layout.Model.RunProperties? style)
        {
            FontMetrics resolved;
            if (CaKGbRtPGM.Compatibility.ObjectLineUsesRunFont && style is not null)
            {
                Lornetec.Docx.Layout.Model.RunProperties unshifted = style.zx();
                unshifted.VerticalPositionPoints = 0;
                resolved = Lornetec.Docx.Layout.Engine.ParagraphFrameBuilder.Qsd86VP69E(unshifted, CaKGbRtPGM);
            }
            else
            {
                resolved = LluGZYs8KF;
            }

            global::Lornetec.Docx.Layout.Fonts.FontMetrics metrics = resolved;
            hjYGStevcJ = Ig57cByqgV(hjYGStevcJ, metrics);
        }

        private global::Lornetec.Docx.Layout.Fonts.FontMetrics gI2ti62JFU()
            => ohiGhbgrcT ? S6oGuHV1h8 : ((IotGfwRaKC >= 0 || (KGrGVENRVr <= 0 && !vLuGp04nDe)) ? IpdGJdLMc1 : Ig57cByqgV(IpdGJdLMc1, hjYGStevcJ));

        private (global::Lornetec.Docx.Layout.Fonts.FontMetrics VerticalMetrics, double? LineHeight) Vjmtt3eaIl
        {
            get
            {
                if (vLuGp04nDe && !CJgGQvZYcu)
                {
                    return ShgtdMZCEF;
                }

                global::Lornetec.Docx.Layout.Fonts.FontMetrics metrics = gI2ti62JFU();
                double textAscent = metrics.Ascent + metrics.LineGap;
                double ascent = textAscent;
                // The line height is returned only when objects push ascent or descent above the
                // text by more than 0.01. Otherwise the plain text metrics stand.
                if (CdkG9j2i3A)
                {
                    ascent = System.Math.Max(ascent, PTJGkg7L1o.Ascent + PTJGkg7L1o.LineGap);
                }

                double descent = metrics.Descent;
                if (lNRtaKvGZg())
                {
                    (double objectAscent, double objectDepth) = z027COhmMq();
                    ascent = System.Math.Max(ascent, objectAscent);
                    descent = System.Math.Max(descent, objectDepth);
                }
                else if (vLuGp04nDe)
                {
                    ascent = System.Math.Max(ascent, yUfG8QgJHO);
                    descent = System.Math.Max(descent, t3TGNSNuSn);
                }

                if (metrics.Height <= 0)
                {
                    return CdkG9j2i3A ? (Ig57cByqgV(metrics, PTJGkg7L1o), null) : (metrics, null);
                }

                return ascent <= textAscent + 0.01 && descent <= metrics.Descent + 0.01 ? (metrics, null) : (new global::Lornetec.Docx.Layout.Fonts.FontMetrics(ascent, descent), metrics.Height);
            }
        }

        private (global::Lornetec.Docx.Layout.Fonts.FontMetrics VerticalMetrics, double? LineHeight) ShgtdMZCEF
        {
            get
            {
                FontMetrics metrics = gI2ti62JFU();
                if (metrics.Height <= 0)
                {
                    metrics = Ig57cByqgV(IpdGJdLMc1, hjYGStevcJ);
                }

                double ascent = yUfG8QgJHO;
                if (CdkG9j2i3A)
                {
                    ascent = System.Math.Max(ascent, PTJGkg7L1o.Ascent + PTJGkg7L1o.LineGap);
                }

                double descent = t3TGNSNuSn;
                // The ascent is made up so that ascent plus descent is never less than the text
                // line height.
                return (new global::Lornetec.Docx.Layout.Fonts.FontMetrics(System.Math.Max(metrics.Height, ascent + descent) - descent, descent), metrics.Height);
            }
        }

        public void Xma7yY6ySq(global::Lornetec.Docx.Layout.Model.AnchoredObject anchoredObject)
        {
            bMpGHChHZM.Add(new jJ5Ft77uBNmdu3vwDLX.XDiSm01lkWsadlBO6XQ9(new global::Lornetec.Docx.Layout.Engine.ParagraphFrameBuilder.PlacedFloat(anchoredObject, V06G6NNyCe)));
        }

        public void ske7oewoUe(System.Collections.Generic.IReadOnlyList<global::Lornetec.Docx.Layout.Model.TabStop> tabStops, double defaultTabStop, global::Lornetec.Docx.Layout.Model.RunProperties? runStyle = null, global::Lornetec.Docx.Layout.Fonts.ResolvedFont? font = null)
        {
            // Any pending aligned tab is resolved first so that the offset is taken from the final
            // pen position.
            j0ltlG4hxt();
            double origin = UswGLgRHLa ?? X;
            double offset = V06G6NNyCe - origin;
            // The line limit is measured from X but offsets are measured from the tab origin, so
            // the difference between the two is added.
            double? lineLimit = RjtGBIV5Y5 is { } limit ? limit + (X - origin) : null;
            (double? Position, TabStop? StopForLeader) next = snKt5ypg12(offset, tabStops, defaultTabStop, lineLimit);
            double? position = next.Position;
            TabStop? stop = next.StopForLeader;
            if (!position.HasValue)
            {
                return;
            }

            double distance = position.GetValueOrDefault();
            Llttxdo9uv(origin + distance, (!stop.HasValue) ? Lornetec.Docx.Layout.Model.TabAlignment.Left : stop.GetValueOrDefault().Alignment, stop?.Leader ?? TabLeader.None, runStyle, font, stop.HasValue);
        }

        public bool uoO7z18eQM(System.Collections.Generic.IReadOnlyList<global::Lornetec.Docx.Layout.Model.TabStop> tabStops, double defaultTabStop, double trailingWidth = 0)
        {
            if (p0BGelBgw4 is not null)
            {
                return false;
            }

            double origin = UswGLgRHLa ?? X;
            double offset = V06G6NNyCe - origin;
            double? lineLimit = (RjtGBIV5Y5 is double limit) ? (limit + (X - origin)) : null;
            (double? Position, TabStop? StopForLeader) next = snKt5ypg12(offset, tabStops, defaultTabStop, lineLimit);
            double? position = next.Position;
            TabStop? stop = next.StopForLeader;
            if (!position.HasValue)
            {
                return false;
            }

            double distance = position.GetValueOrDefault();
            if ((stop.HasValue ? new Lornetec.Docx.Layout.Model.TabAlignment?(stop.GetValueOrDefault().Alignment) : null) != Lornetec.Docx.Layout.Model.TabAlignment.Left || (stop.HasValue ? new Lornetec.Docx.Layout.Model.TabLeader?(stop.GetValueOrDefault().Leader) : null) != Lornetec.Docx.Layout.Model.TabLeader.None)
            {
                return false;
            }

            if (Xdft0wwj3o(origin + distance, stop.HasValue))
            {
                return false;
            }

            return origin + distance + trailingWidth > LfBtwal4DZ() + 0.01;
        }

        private bool Xdft0wwj3o(double position, bool fromTabStop)
            => fromTabStop && bVktedLb9v() && !xneGUlFSRh && CaKGbRtPGM.Compatibility.TabStopsExtendPastMargin
                && position >= X + NMjt9qHSgo() - 0.01;

        public void IyVt14bPBS(global::Lornetec.Docx.Layout.Model.PositionalTabBase tabBase, global::Lornetec.Docx.Layout.Model.TabAlignment alignment, global::Lornetec.Docx.Layout.Model.TabLeader leader, global::Lornetec.Docx.Layout.Model.RunProperties? runStyle = null, global::Lornetec.Docx.Layout.Fonts.ResolvedFont? font = null)
        {
            j0ltlG4hxt();
            double position = du0tfAxBmu(tabBase, alignment);
            // A positional tab at or behind the pen by no more than 0.01 sets the flag and ends
            // without moving the pen.
            lqWtov0Xpt(position <= V06G6NNyCe + 0.01);
            if (RUXtyB7geY())
            {
                oTnGvMSaJo = true;
                return;
            }

            Llttxdo9uv(position, alignment, leader, runStyle, font);
        }

        public bool RUXtyB7geY()
            => gcDG4an1fx;

        private void lqWtov0Xpt(bool value)
            => gcDG4an1fx = value;

        public global::Lornetec.Docx.Layout.Engine.ParagraphFrameBuilder.sCFCWX7J1wdsXioqWrA Hq0tHZ1oAE(global::Lornetec.Docx.Layout.Model.PositionalTabBase tabBase, global::Lornetec.Docx.Layout.Model.TabAlignment alignment)
        {
            j0ltlG4hxt();
            double position = du0tfAxBmu(tabBase, alignment);
            return position < V06G6NNyCe - 0.01
                ? global::Lornetec.Docx.Layout.Engine.ParagraphFrameBuilder.sCFCWX7J1wdsXioqWrA.BackwardOrPending
                : (position <= V06G6NNyCe + 0.01
                    ? global::Lornetec.Docx.Layout.Engine.ParagraphFrameBuilder.sCFCWX7J1wdsXioqWrA.Satisfied
                    : global::Lornetec.Docx.Layout.Engine.ParagraphFrameBuilder.sCFCWX7J1wdsXioqWrA.ForwardUnsatisfied);
        }

        private double du0tfAxBmu(global::Lornetec.Docx.Layout.Model.PositionalTabBase tabBase, global::Lornetec.Docx.Layout.Model.TabAlignment alignment)
        {
            double start;
            double width;
            if (tabBase == global::Lornetec.Docx.Layout.Model.PositionalTabBase.Indent)
            {
                start = X;
                width = NMjt9qHSgo();
            }
            else
            {
                start = UswGLgRHLa ?? X;
                width = bZiGjhFFFi ?? NMjt9qHSgo();
            }

            return alignment switch
            {
                global::Lornetec.Docx.Layout.Model.TabAlignment.Center => start + (width / 2),
                global::Lornetec.Docx.Layout.Model.TabAlignment.Right => start + width,
                _ => start,
            };
        }

        private void Llttxdo9uv(double position, global::Lornetec.Docx.Layout.Model.TabAlignment alignment, global::Lornetec.Docx.Layout.Model.TabLeader leader, global::Lornetec.Docx.Layout.Model.RunProperties? runStyle = null, global::Lornetec.Docx.Layout.Fonts.ResolvedFont? font = null, bool fromTabStop = false)
        {
            double startX = V06G6NNyCe;
            bool previousState = oTnGvMSaJo;
            bool beyondMargin = Xdft0wwj3o(position, fromTabStop);
            bool stopsExtendPastMargin = fromTabStop && !xneGUlFSRh && CaKGbRtPGM.Compatibility.TabStopsExtendPastMargin;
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

            if (aligned && !stopsExtendPastMargin)
            {
                rightEdge = (UswGLgRHLa ?? X) + (bZiGjhFFFi ?? NMjt9qHSgo());
                if (!xneGUlFSRh)
                {
                    limit = System.Math.Max(rightEdge, X + NMjt9qHSgo());
                    clampedPosition = X + NMjt9qHSgo();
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
                // A left tab past the margin lets the line run to 1584 points beyond the tab
                // origin. Max keeps a larger limit already set.
                b7VGrVxVoH = System.Math.Max(b7VGrVxVoH ?? double.MinValue, (UswGLgRHLa ?? X) + 1584);
                oTnGvMSaJo = true;
            }

            if (position > startX + 0.01)
            {
                si5Gn4SdeR = 0;
            }

            V06G6NNyCe = position;
            leaderIndex = -1;
            // Leaders and decorations are only added when the tab advances the pen by more than
            // 0.01. Their item indexes are kept so a later alignment can resize them.
            if (leader != Lornetec.Docx.Layout.Model.TabLeader.None && V06G6NNyCe > startX + 0.01)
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
                    (global::Lornetec.Docx.Layout.Model.RunProperties Item1, global::Lornetec.Docx.Layout.Fonts.ResolvedFont Item2) current = RM1tRjoVSu();
                    leaderStyle = current.Item1;
                    leaderFont = current.Item2;
                }

                leaderIndex = bMpGHChHZM.Count;
                bMpGHChHZM.Add(new jJ5Ft77uBNmdu3vwDLX.byuBMA1lqu1USDeE6oaN(new global::Lornetec.Docx.Layout.Engine.LeaderFill(startX, V06G6NNyCe, leader, leaderStyle, leaderFont, V06G6NNyCe)));
                if (!clamped)
                {
                    oTnGvMSaJo = true;
                }
            }

            decorationIndex = -1;
            if (runStyle is not null)
            {
                global::Lornetec.Docx.Layout.Model.RunProperties decorationStyle = runStyle;
                if (font is not null)
                {
                    global::Lornetec.Docx.Layout.Fonts.ResolvedFont decorationFont = font;
                    if (decorationStyle.HasUnderline || decorationStyle.Strikethrough || decorationStyle.DoubleStrikethrough)
                    {
                        if (V06G6NNyCe > startX + 0.01)
                        {
                            decorationIndex = bMpGHChHZM.Count;
                            bMpGHChHZM.Add(new jJ5Ft77uBNmdu3vwDLX.eenqD61lY6jZxuHMwcH2(new global::Lornetec.Docx.Layout.Engine.TabDecorationFill(startX, V06G6NNyCe, decorationStyle, decorationFont)));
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

                p0BGelBgw4 = new jJ5Ft77uBNmdu3vwDLX.bBuIDu1lFuVSCNfo9QnO(alignment, V06G6NNyCe, startX, bMpGHChHZM.Count, leaderIndex, decorationIndex, clamped, previousState);
                return;
            }

            if (V06G6NNyCe > cA1Gg7eWZ4 + 0.01)
            {
                oZZGPko2v6 = 0;
                dKTG3N66LE = 0;
                WQOG5YTicq = 0;
                Dg4GOMqZZx = false;
            }

            cA1Gg7eWZ4 = System.Math.Max(cA1Gg7eWZ4, V06G6NNyCe);
        }

        private void j0ltlG4hxt(bool collapse = false)
        {
            jJ5Ft77uBNmdu3vwDLX.bBuIDu1lFuVSCNfo9QnO pending;
            if (p0BGelBgw4 is jJ5Ft77uBNmdu3vwDLX.bBuIDu1lFuVSCNfo9QnO value)
            {
                pending = value;
            }
            else
            {
                return;
            }

            p0BGelBgw4 = null;
            bool revert = pending.DYf12RWEPe2() && collapse;
            double contentWidth = V06G6NNyCe - pending.gut1lt9yEFO();
            Lornetec.Docx.Layout.Model.TabAlignment alignment = pending.El91liwaI6r();
            bool trimsTrailing;
            if (alignment == Lornetec.Docx.Layout.Model.TabAlignment.Right || alignment == Lornetec.Docx.Layout.Model.TabAlignment.Decimal)
            {
                trimsTrailing = true;
            }
            else
            {
                trimsTrailing = false;
            }

            // Right and decimal tabs leave a trailing run of width si5Gn4SdeR out of the aligned
            // width, clamped to the range 0 to contentWidth. Example: content 50 wide with 6
            // trailing gives 44, so the right tab places the content 44 to the left of the stop.
            double alignedWidth = trimsTrailing ? contentWidth - System.Math.Min(System.Math.Max(0, si5Gn4SdeR), System.Math.Max(0, contentWidth)) : contentWidth;

            // With no content after the tab nothing moves. On collapse, a clamped tab also shrinks
            // its leader and decoration to zero width and returns the pen to the tab's start.
            if (contentWidth <= 0.01)
            {
                if (revert)
                {
                    MFAt2obf9f(pending);
                    V06G6NNyCe = pending.owr1lysXMRQ();
                }

                return;
            }

            double target;
            if (pending.El91liwaI6r() == Lornetec.Docx.Layout.Model.TabAlignment.Decimal && UactXTLV7e(pending.rsm120NQXHV()) is { } decimalX)
            {
                // Decimal alignment moves the content by the distance from the stop to the found
                // dot. Example: a stop at 200 and a dot found at 230 give a target of 170, a shift
                // of -30, which puts the dot on 200.
                target = pending.gut1lt9yEFO() + (pending.gut1lt9yEFO() - decimalX);
            }
            else
            {
                target = pending.El91liwaI6r() == Lornetec.Docx.Layout.Model.TabAlignment.Center ? pending.gut1lt9yEFO() - (alignedWidth / 2) : (pending.gut1lt9yEFO() - alignedWidth);
            }

            if (revert)
            {
                target = pending.owr1lysXMRQ();
            }
            else if (target < pending.owr1lysXMRQ() - 0.01)
            {
                target = pending.gut1lt9yEFO();
            }
            else if (pending.DYf12RWEPe2())
            {
                oTnGvMSaJo = true;
            }

            double shift = target - pending.gut1lt9yEFO();
            if (shift < -0.01 || shift > 0.01)
            {
                for (int index = pending.rsm120NQXHV(); index < bMpGHChHZM.Count; index++)
                {
                    bMpGHChHZM[index] = bMpGHChHZM[index].ShiftedBy(shift);
                }

                V06G6NNyCe += shift;
            }

            if (pending.bV012fbUxdO() >= 0)
            {
                LeaderFill leaderFill = ((jJ5Ft77uBNmdu3vwDLX.byuBMA1lqu1USDeE6oaN)bMpGHChHZM[pending.bV012fbUxdO()]).upx1lKSSBpM();
                System.Collections.Generic.List<jJ5Ft77uBNmdu3vwDLX.ooZiqV1lHcYU6Nr1EOnl> items = bMpGHChHZM;
                int leaderIndex = pending.bV012fbUxdO();
                // The leader never ends before its own start, so a target left of the start gives
                // a zero-width leader and never a negative one.
                LeaderFill resizedLeader = leaderFill.age();
                resizedLeader.EndX = System.Math.Max(target, leaderFill.StartX);
                items[leaderIndex] = new jJ5Ft77uBNmdu3vwDLX.byuBMA1lqu1USDeE6oaN(resizedLeader);
            }

            if (pending.C77122yCfre() >= 0)
            {
                TabDecorationFill decorationFill = ((jJ5Ft77uBNmdu3vwDLX.eenqD61lY6jZxuHMwcH2)bMpGHChHZM[pending.C77122yCfre()]).ssp1l4kxqmC();
                System.Collections.Generic.List<jJ5Ft77uBNmdu3vwDLX.ooZiqV1lHcYU6Nr1EOnl> items = bMpGHChHZM;
                int decorationIndex = pending.C77122yCfre();
                TabDecorationFill resizedDecoration = decorationFill.agf();
                resizedDecoration.EndX = System.Math.Max(target, decorationFill.StartX);
                items[decorationIndex] = new jJ5Ft77uBNmdu3vwDLX.eenqD61lY6jZxuHMwcH2(resizedDecoration);
            }
        }

        private void MFAt2obf9f(jJ5Ft77uBNmdu3vwDLX.bBuIDu1lFuVSCNfo9QnO pending)
        {
            if (pending.bV012fbUxdO() >= 0)
            {
                LeaderFill leaderFill = ((jJ5Ft77uBNmdu3vwDLX.byuBMA1lqu1USDeE6oaN)bMpGHChHZM[pending.bV012fbUxdO()]).upx1lKSSBpM();
                System.Collections.Generic.List<jJ5Ft77uBNmdu3vwDLX.ooZiqV1lHcYU6Nr1EOnl> items = bMpGHChHZM;
                int leaderIndex = pending.bV012fbUxdO();
                LeaderFill emptyLeader = leaderFill.age();
                emptyLeader.EndX = leaderFill.StartX;
                items[leaderIndex] = new jJ5Ft77uBNmdu3vwDLX.byuBMA1lqu1USDeE6oaN(emptyLeader);
            }

            if (pending.C77122yCfre() >= 0)
            {
                TabDecorationFill decorationFill = ((jJ5Ft77uBNmdu3vwDLX.eenqD61lY6jZxuHMwcH2)bMpGHChHZM[pending.C77122yCfre()]).ssp1l4kxqmC();
                System.Collections.Generic.List<jJ5Ft77uBNmdu3vwDLX.ooZiqV1lHcYU6Nr1EOnl> items = bMpGHChHZM;
                int decorationIndex = pending.C77122yCfre();
                TabDecorationFill emptyDecoration = decorationFill.agf();
                emptyDecoration.EndX = decorationFill.StartX;
                items[decorationIndex] = new jJ5Ft77uBNmdu3vwDLX.eenqD61lY6jZxuHMwcH2(emptyDecoration);
            }
        }

        private double? UactXTLV7e(int startIndex)
        {
            for (int index = startIndex; index < bMpGHChHZM.Count; index++)
            {
                global::Lornetec.Docx.Layout.Engine.ParagraphFrameBuilder.RunLayout run;
                int dotIndex;
                string beforeDot;
                if (bMpGHChHZM[index] is jJ5Ft77uBNmdu3vwDLX.HB8F1y1lfcRVnbp4KsKD value)
                {
                    run = value.Run;
                    dotIndex = run.Text.IndexOf('.');
                    if (dotIndex >= 0)
                    {
                        beforeDot = run.Text.Substring(0, dotIndex);
                        return run.X + (beforeDot.Length == 0 ? 0 : CaKGbRtPGM.MeasureText(beforeDot, run.Style, run.Font, run.Level));
                    }
                }
            }

            return null;
        }

        private System.Collections.Generic.IReadOnlyList<double> jw5tEcRwn0()
        {
            System.Collections.Generic.IReadOnlyList<double> result;
            if (oi4Gm2TuFu.Count != 0)
            {
                System.Collections.Generic.List<double> values = new System.Collections.Generic.List<double>();
                values.AddRange(System.Linq.Enumerable.Select<double, double>(oi4Gm2TuFu, VektgGbkit));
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
