/*
 * Completes one laid-out line of a paragraph. It reorders bidirectional runs into visual order,
 * picks an alignment or justification path, and assembles a LineLayout from the collected
 * portions. Finish is the entry point: it resolves any pending tab, then tries bidi reordering,
 * and a reordered line skips every justification path. For Justify it tries TryShrink, then
 * woBtrNsx4X, then, if the caller allows it, TryStretch; each hands a signed width change to
 * TryBuildJustifiedLine. Otherwise BuildLine shifts the portions by an alignment offset and sorts
 * them by kind into the line's lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine
{
    internal static partial class ParagraphFrameBuilder
    {
        private sealed partial class LineBuilder
        {
            private RunLayout CurrentRun
            {
                get
                {
                    // A negative index means no run has been added; a non-negative index is cast
                    // straight to RunPortion, so it must point at a run portion.
                    if (_currentRunIndex < 0)
                    {
                        return null;
                    }
                    return ((RunPortion)_portions[_currentRunIndex]).Run;
                }
            }

            /// <summary>
            /// When the laid-out size differs from NominalFontSize, the style is taken from zx and
            /// its FontSize is reset to the nominal value. The returned style therefore always
            /// reports the nominal size. With no current run, the defaults _defaultStyle/_defaultFont
            /// are used.
            /// </summary>
            private (RunProperties RunStyle, ResolvedFont RunFont) CurrentRunStyle()
            {
                RunLayout runLayout = CurrentRun;
                if (runLayout == null)
                {
                    return (_defaultStyle, _defaultFont);
                }
                
                RunProperties runStyle;
                if (runLayout.Style.FontSize != runLayout.NominalFontSize)
                {
                    runStyle = runLayout.Style.zx();
                    runStyle.FontSize = runLayout.NominalFontSize;
                }
                else
                {
                    // When the sizes match, the run's own Style object is returned unchanged; only
                    // the other branch sets FontSize, and it does so on the object returned by zx.
                    runStyle = runLayout.Style;
                }
                
                return (runStyle, runLayout.Font);
            }

            /// <summary>
            /// Returns false and leaves _portions untouched when any portion is not a run, when
            /// every level is 0, or when no level is odd. Otherwise it reverses spans level by
            /// level, from the highest level down to the lowest odd one, and rebuilds the portions
            /// in visual order.
            /// </summary>
            private bool ReorderBidiRuns()
            {
                // b ends as the highest embedding level on the line, which is where the reversal
                // passes start.
                byte b = 0;
                foreach (Portion runPart in _portions)
                {
                    if (!(runPart is RunPortion run))
                    {
                        return false;
                    }
                    
                    if (run.Run.Level > b)
                    {
                        b = run.Run.Level;
                    }
                }
                if (b == 0)
                {
                    return false;
                }
                
                int count = _portions.Count;
                byte[] array = new byte[count];
                // byte.MaxValue marks that no odd level has been seen yet; b2 becomes the lowest
                // odd level, where the passes stop.
                byte b2 = byte.MaxValue;
                
                for (int i = 0; i < count; i++)
                {
                    byte level = ((RunPortion)_portions[i]).Run.Level;
                    array[i] = level;
                    
                    if ((level & 1) == 1 && level < b2)
                    {
                        b2 = level;
                    }
                }
                // With only even levels, for example [0,2,2], the method reports no reordering and
                // the line keeps logical order.
                if (b2 == byte.MaxValue)
                {
                    return false;
                }
                
                // array2 maps visual position to logical index and starts as the identity,
                // [0,1,2,...].
                int[] array2 = new int[count];
                for (int j = 0; j < count; j++)
                {
                    array2[j] = j;
                }
                
                // b2 is odd and at least 1, so the byte counter stops at b2-1 and never wraps
                // below zero.
                for (byte level2 = b; level2 >= b2; level2--)
                {
                    int num = 0;
                    while (num < count)
                    {
                        // Levels are read through array2 because earlier passes have already
                        // permuted the positions. Example: levels [0,1,1,2] give no visible change
                        // at level 2, and at level 1 positions 1..3 reverse, so array2 becomes
                        // [0,3,2,1].
                        if (array[array2[num]] < level2)
                        {
                            num++;
                            continue;
                        }
                        
                        int num2 = num;
                        // num2 advances to the end of the run of positions at or above level2, and
                        // that whole span is reversed as one block.
                        while (num2 < count && array[array2[num2]] >= level2)
                        {
                            num2++;
                        }
                        
                        Array.Reverse(array2, num, num2 - num);
                        num = num2;
                    }
                }
                
                List<Portion> list = new List<Portion>(count);
                // X values are reassigned from the line start, left to right, by adding each run's
                // Width. Each run is replaced by the result of ahh() carrying the new X.
                double num3 = X;
                
                foreach (int index in array2)
                {
                    RunLayout run2 = ((RunPortion)_portions[index]).Run;
                    RunLayout item = run2.ahh();
                    item.X = num3;
                    list.Add(new RunPortion(item));
                    num3 += run2.Width;
                }
                
                _portions.Clear();
                _portions.AddRange(list);
                // After reordering, the current run is the visually last one.
                _currentRunIndex = count - 1;
                return true;
            }

            public LineLayout Finish(bool a = false, bool b = false)
            {
                // Pending tabs are resolved before reordering and measuring, because a resolved
                // tab changes the portions and their widths.
                ResolvePendingTab(b);
                
                bool flag = ReorderBidiRuns();
                
                bool flag2 = _portions.Any(part => part is RunPortion);
                bool flag3 = _portions.Any(part => part is ImagePortion);
                // flag4 means the line has content: a current run, any run portion or any image
                // portion. Text boxes, shapes and other portions alone do not count.
                bool flag4 = _currentRunIndex >= 0 | flag2 | flag3;
                bool flag5 = _portions.Any(part => part is TextBoxPortion);
                
                // Shrinking is tried before stretching, so an overflowing justified line is first
                // compressed into the available width.
                if (!flag && _alignment == TextAlignment.Justify && flag4 && !oTnGvMSaJo)
                {
                    if (TryShrink(out LineLayout item))
                    {
                        return item;
                    }
                    // This second compression path counts the amount from R6PtmC2oR4() against the
                    // overflow before applying the compression limit.
                    if (woBtrNsx4X(out LineLayout item2))
                    {
                        return item2;
                    }
                }
                
                // Stretching happens only when the caller passes a, and never on a line holding a
                // text box. An overflowing line is never stretched, because TryStretch needs
                // positive free space.
                if (!flag && a && _alignment == TextAlignment.Justify && flag4 && !oTnGvMSaJo && !flag5 && TryStretch(out LineLayout item3))
                {
                    return item3;
                }
                
                if (!flag4)
                {
                    // A line without content is placed at offset 0 whatever the alignment.
                    return BuildLine(0.0);
                }
                
                if (_alignment == TextAlignment.Center)
                {
                    // Example: LineWidth 400 and ContentWidth 300 give an offset of 50. Content
                    // wider than the line is clamped to offset 0, not shifted left.
                    return BuildLine(Math.Max(0.0, (LineWidth() - ContentWidth()) / 2.0));
                }
                
                bool flag6;
                // When _bidi is set, Start and Justify push the line to the far edge, as End
                // does otherwise. Justify reaches this point only when no justification path
                // succeeded.
                if (_bidi)
                {
                    TextAlignment tbv = _alignment;
                    bool flag7;
                    if (tbv == TextAlignment.Start || tbv == TextAlignment.Justify)
                    {
                        flag7 = true;
                    }
                    else
                    {
                        flag7 = false;
                    }
                    flag6 = flag7;
                }
                else
                {
                    flag6 = _alignment == TextAlignment.End;
                }
                
                if (!flag6)
                {
                    return BuildLine(0.0);
                }
                
                // Example: LineWidth 400 and ContentWidth 300 give an offset of 100, pushing the
                // content to the far edge.
                return BuildLine(Math.Max(0.0, LineWidth() - ContentWidth()));
            }
            
            /// <summary>
            /// a is a horizontal offset added to every portion. An offset of exactly zero reuses
            /// _portions as they are.
            /// </summary>
            private LineLayout BuildLine(double a)
            {
                IReadOnlyList<Portion> runs = (a == 0.0) ? _portions : _portions.Select(part => part.ShiftedBy(a)).ToList();
                
                // The vertical-align shift is applied after the horizontal shift, to the already
                // shifted portions.
                if (HasVerticalAlignment())
                {
                    var list = new List<Portion>();
                    list.AddRange(runs.Select(WithVerticalAlignShift));
                    runs = new q<Portion>(list);
                }
                
                // The second value of LineMetrics becomes SpacingBasisHeight; the first is passed
                // to the LineLayout constructor.
                var (fontMetrics, num) = LineMetrics;
                double x = X;
                double metricsOnLine = LineWidth();
                
                var list2 = new List<RunLayout>();
                // Each list keeps the portions' order. Portions of kinds not matched below do not
                // appear in any list of the line.
                list2.AddRange(runs.OfType<RunPortion>().Select<RunPortion, RunLayout>((run) => run.Run));
                
                var lineLayout = new LineLayout(x, metricsOnLine, new q<RunLayout>(list2), fontMetrics) 
                { 
                    SpacingBasisHeight = num 
                };
                
                var list3 = new List<ImageLayout>();
                list3.AddRange(runs.OfType<ImagePortion>().Select<ImagePortion, ImageLayout>((img) => img.Image));
                lineLayout.Images = new q<ImageLayout>(list3);
                
                var list4 = new List<TextBoxLayout>();
                list4.AddRange(runs.OfType<TextBoxPortion>().Select<TextBoxPortion, TextBoxLayout>((tb) => tb.TextBox));
                lineLayout.TextBoxes = new q<TextBoxLayout>(list4);
                
                var list5 = new List<ShapeLayout>();
                list5.AddRange(runs.OfType<ShapePortion>().Select<ShapePortion, ShapeLayout>((s) => s.Shape));
                lineLayout.Shapes = new q<ShapeLayout>(list5);
                
                var list6 = new List<MathZoneLayout>();
                list6.AddRange(runs.OfType<MathPortion>().Select<MathPortion, MathZoneLayout>((m) => m.Math));
                lineLayout.MathZones = new q<MathZoneLayout>(list6);
                
                var list7 = new List<PlacedFloat>();
                list7.AddRange(runs.OfType<FloatPortion>().Select<FloatPortion, PlacedFloat>((f) => f.Float));
                lineLayout.Floats = new q<PlacedFloat>(list7);
                
                var list8 = new List<LeaderFill>();
                list8.AddRange(runs.OfType<LeaderPortion>().Select<LeaderPortion, LeaderFill>((l) => l.Fill));
                lineLayout.LeaderFills = new q<LeaderFill>(list8);
                
                var list9 = new List<TabDecorationFill>();
                list9.AddRange(runs.OfType<DecorationPortion>().Select<DecorationPortion, TabDecorationFill>((d) => d.Fill));
                lineLayout.TabDecorations = new q<TabDecorationFill>(list9);
                
                // Bar rules come from BarRulePositions rather than from the portions.
                lineLayout.BarRules = BarRulePositions();
                lineLayout.MinHeight = _minHeight;
                
                return lineLayout;
            }
            
            private bool TryStretch(out LineLayout a)
            {
                a = null;
                // Free space must exceed a 0.01 tolerance. Example: 400 - 390 = 10, so the
                // justified line is built with +10.
                double num = LineWidth() - ContentWidth();
                if (num <= 0.01)
                {
                    return false;
                }
                return TryBuildJustifiedLine(num, out a);
            }

            private bool TryShrink(out LineLayout a)
            {
                a = null;
                // Example: content 405 on a 400-wide line overflows by 5. If MaxCompression
                // returns 6, the line is built with -5; if it returns 4, shrinking fails.
                double num = ContentWidth() - LineWidth();
                if (num <= 0.01)
                {
                    return false;
                }
                if (num > MaxCompression() + 0.01)
                {
                    return false;
                }
                return TryBuildJustifiedLine(-num, out a);
            }

            private double MaxCompression()
            {
                // The compressible amount is tnXthodYY0() times the non-negative difference
                // _justifiableSpace - _trailingSpace.
                double num = Math.Max(0.0, _justifiableSpace - _trailingSpace);
                double num2 = tnXthodYY0() * num;
                // Without this compatibility option, only the space-based limit applies. With it,
                // the limit is the larger of that value and a fixed fraction of LineWidth.
                if (!_ctx.Compatibility.FitToExpandedWidthJustification)
                {
                    return num2;
                }
                
                return Math.Max(num2, LineWidth() * 0.03902777777777778);
            }

            private bool woBtrNsx4X(out LineLayout a)
            {
                a = null;
                // A result at or below 0.01 disables this path entirely.
                double num = R6PtmC2oR4();
                if (num <= 0.01)
                {
                    return false;
                }
                
                double num2 = ContentWidth() - LineWidth();
                if (num2 <= 0.01)
                {
                    return false;
                }
                
                // Example: R6PtmC2oR4() returns 3 and the overflow is 8, so only the remaining 5
                // is checked against MaxCompression and passed as -5. If the overflow is 3 or
                // less, zero is passed.
                double num3 = Math.Max(0.0, num2 - num);
                if (num3 > MaxCompression() + 0.01)
                {
                    return false;
                }
                
                return TryBuildJustifiedLine(-num3, out a);
            }
        }
    }
}
