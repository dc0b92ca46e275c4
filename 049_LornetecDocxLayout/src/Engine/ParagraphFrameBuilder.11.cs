using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine
{
    internal static partial class ParagraphFrameBuilder
    {
        private sealed partial class jJ5Ft77uBNmdu3vwDLX
        {
            private RunLayout pQxG1UYKrL
            {
                get
                {
                    // A negative index means the line has no current text run yet.
                    if (IotGfwRaKC < 0)
                    {
                        return null;
                    }
                    return ((HB8F1y1lfcRVnbp4KsKD)bMpGHChHZM[IotGfwRaKC]).Run;
                }
            }

            /// <summary>
            /// When the laid-out size differs from NominalFontSize, the style is taken from zx and
            /// its FontSize is reset to the nominal value. The returned style therefore always
            /// reports the nominal size. With no current run, the defaults Wu4GRVK6no/Cr6GWdTxmg
            /// are used.
            /// </summary>
            private (RunProperties RunStyle, ResolvedFont RunFont) RM1tRjoVSu()
            {
                RunLayout runLayout = pQxG1UYKrL;
                if (runLayout == null)
                {
                    return (Wu4GRVK6no, Cr6GWdTxmg);
                }
                
                RunProperties runStyle;
                if (runLayout.Style.FontSize != runLayout.NominalFontSize)
                {
                    runStyle = runLayout.Style.zx();
                    runStyle.FontSize = runLayout.NominalFontSize;
                }
                else
                {
                    runStyle = runLayout.Style;
                }
                
                return (runStyle, runLayout.Font);
            }

            private bool lYmtWq3IpG()
            {
                byte b = 0;
                foreach (ooZiqV1lHcYU6Nr1EOnl runPart in bMpGHChHZM)
                {
                    if (!(runPart is HB8F1y1lfcRVnbp4KsKD run))
                    {
                        // Any part that is not a text run cancels reordering for the whole line,
                        // so mixed lines keep their logical order.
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
                
                int count = bMpGHChHZM.Count;
                byte[] array = new byte[count];
                byte b2 = byte.MaxValue;
                
                for (int i = 0; i < count; i++)
                {
                    byte level = ((HB8F1y1lfcRVnbp4KsKD)bMpGHChHZM[i]).Run.Level;
                    array[i] = level;
                    
                    if ((level & 1) == 1 && level < b2)
                    {
                        b2 = level;
                    }
                }
                // If the line has levels above zero but none of them is odd, no visual reversal is
                // needed.
                if (b2 == byte.MaxValue)
                {
                    return false;
                }
                
                int[] array2 = new int[count];
                for (int j = 0; j < count; j++)
                {
                    array2[j] = j;
                }
                
                // The reversal goes from the highest level down to the lowest odd level. Each pass
                // reverses every maximal stretch at or above that level, which is the standard
                // bidi line-reordering rule. For example, levels 0,1,1,2 become run order 0,3,2,1.
                for (byte level2 = b; level2 >= b2; level2--)
                {
                    int num = 0;
                    while (num < count)
                    {
                        if (array[array2[num]] < level2)
                        {
                            num++;
                            continue;
                        }
                        
                        int num2 = num;
                        while (num2 < count && array[array2[num2]] >= level2)
                        {
                            num2++;
                        }
                        
                        Array.Reverse(array2, num, num2 - num);
                        num = num2;
                    }
                }
                
                List<ooZiqV1lHcYU6Nr1EOnl> list = new List<ooZiqV1lHcYU6Nr1EOnl>(count);
                // X values are rebuilt left to right from X, using each run's width in the new
                // visual order. Shifted copies are made instead of moving the existing runs.
                double num3 = X;
                
                foreach (int index in array2)
                {
                    RunLayout run2 = ((HB8F1y1lfcRVnbp4KsKD)bMpGHChHZM[index]).Run;
                    RunLayout item = run2.ahh();
                    item.X = num3;
                    list.Add(new HB8F1y1lfcRVnbp4KsKD(item));
                    num3 += run2.Width;
                }
                
                bMpGHChHZM.Clear();
                bMpGHChHZM.AddRange(list);
                // After reordering, the last part is a text run, so the current-run index points
                // at the final element.
                IotGfwRaKC = count - 1;
                return true;
            }

            public LineLayout EL0tbjCbLI(bool a = false, bool b = false)
            {
                j0ltlG4hxt(b);
                
                bool flag = lYmtWq3IpG();
                
                bool flag2 = bMpGHChHZM.Any(part => part is HB8F1y1lfcRVnbp4KsKD);
                bool flag3 = bMpGHChHZM.Any(part => part is kS1XhX1lEfPwiMEPawPo);
                bool flag4 = IotGfwRaKC >= 0 | flag2 | flag3;
                bool flag5 = bMpGHChHZM.Any(part => part is EGk26c1lj9jdKUn8EamG);
                
                // Shrinking is tried before any other justification, and only when the line is not
                // bidi-reordered and is not flagged by oTnGvMSaJo. If neither shrink path fits,
                // the line falls through to normal alignment.
                if (!flag && o3YGlf8S8J == TextAlignment.Justify && flag4 && !oTnGvMSaJo)
                {
                    if (C65tjtg1ev(out LineLayout item))
                    {
                        return item;
                    }
                    if (woBtrNsx4X(out LineLayout item2))
                    {
                        return item2;
                    }
                }
                
                // Stretching happens only when the caller passes a, and never on a line holding a
                // text box. An overflowing line is never stretched, because KKctLuUjg1 needs
                // positive free space.
                if (!flag && a && o3YGlf8S8J == TextAlignment.Justify && flag4 && !oTnGvMSaJo && !flag5 && KKctLuUjg1(out LineLayout item3))
                {
                    return item3;
                }
                
                // A line with no current run, text run or image gets no alignment offset.
                if (!flag4)
                {
                    return zdqtBYNTpW(0.0);
                }
                
                if (o3YGlf8S8J == TextAlignment.Center)
                {
                    // The offset is clamped at zero so that an overflowing centred line is never
                    // shifted left of X.
                    return zdqtBYNTpW(Math.Max(0.0, (NMjt9qHSgo() - nvpt3GAJF3()) / 2.0));
                }
                
                bool flag6;
                // When DSpG2iIrgq is set, Start and Justify push the line to the far edge, as End
                // does otherwise. Justify reaches this point only when no justification path
                // succeeded.
                if (DSpG2iIrgq)
                {
                    TextAlignment tbv = o3YGlf8S8J;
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
                    flag6 = o3YGlf8S8J == TextAlignment.End;
                }
                
                if (!flag6)
                {
                    return zdqtBYNTpW(0.0);
                }
                
                return zdqtBYNTpW(Math.Max(0.0, NMjt9qHSgo() - nvpt3GAJF3()));
            }
            
            private LineLayout zdqtBYNTpW(double a)
            {
                // An offset of zero reuses the parts list as is. Otherwise every part is replaced
                // by its shifted copy.
                IReadOnlyList<ooZiqV1lHcYU6Nr1EOnl> runs = (a == 0.0) ? bMpGHChHZM : bMpGHChHZM.Select(part => part.caT1237jKwT(a)).ToList();
                
                if (lNRtaKvGZg())
                {
                    var list = new List<ooZiqV1lHcYU6Nr1EOnl>();
                    list.AddRange(runs.Select(JO277mCHCA));
                    runs = new q<ooZiqV1lHcYU6Nr1EOnl>(list);
                }
                
                var (fontMetrics, num) = Vjmtt3eaIl;
                double x = X;
                double metricsOnLine = NMjt9qHSgo();
                
                var list2 = new List<RunLayout>();
                list2.AddRange(runs.OfType<HB8F1y1lfcRVnbp4KsKD>().Select<HB8F1y1lfcRVnbp4KsKD, RunLayout>((run) => run.Run));
                
                var lineLayout = new LineLayout(x, metricsOnLine, new q<RunLayout>(list2), fontMetrics) 
                { 
                    SpacingBasisHeight = num 
                };
                
                var list3 = new List<ImageLayout>();
                list3.AddRange(runs.OfType<kS1XhX1lEfPwiMEPawPo>().Select<kS1XhX1lEfPwiMEPawPo, ImageLayout>((img) => img.Image));
                lineLayout.Images = new q<ImageLayout>(list3);
                
                var list4 = new List<TextBoxLayout>();
                list4.AddRange(runs.OfType<EGk26c1lj9jdKUn8EamG>().Select<EGk26c1lj9jdKUn8EamG, TextBoxLayout>((tb) => tb.TextBox));
                lineLayout.TextBoxes = new q<TextBoxLayout>(list4);
                
                var list5 = new List<ShapeLayout>();
                list5.AddRange(runs.OfType<r1ig5H1l6k4K6ldol5rr>().Select<r1ig5H1l6k4K6ldol5rr, ShapeLayout>((s) => s.Shape));
                lineLayout.Shapes = new q<ShapeLayout>(list5);
                
                var list6 = new List<MathZoneLayout>();
                list6.AddRange(runs.OfType<LRgiiK1lv96bWhLT5AHA>().Select<LRgiiK1lv96bWhLT5AHA, MathZoneLayout>((m) => m.Math));
                lineLayout.MathZones = new q<MathZoneLayout>(list6);
                
                var list7 = new List<PlacedFloat>();
                list7.AddRange(runs.OfType<XDiSm01lkWsadlBO6XQ9>().Select<XDiSm01lkWsadlBO6XQ9, PlacedFloat>((f) => f.Float));
                lineLayout.Floats = new q<PlacedFloat>(list7);
                
                var list8 = new List<LeaderFill>();
                list8.AddRange(runs.OfType<byuBMA1lqu1USDeE6oaN>().Select<byuBMA1lqu1USDeE6oaN, LeaderFill>((l) => l.Fill));
                lineLayout.LeaderFills = new q<LeaderFill>(list8);
                
                var list9 = new List<TabDecorationFill>();
                list9.AddRange(runs.OfType<eenqD61lY6jZxuHMwcH2>().Select<eenqD61lY6jZxuHMwcH2, TabDecorationFill>((d) => d.Fill));
                lineLayout.TabDecorations = new q<TabDecorationFill>(list9);
                
                lineLayout.BarRules = jw5tEcRwn0();
                lineLayout.MinHeight = KGrGVENRVr;
                
                return lineLayout;
            }
            
            private bool KKctLuUjg1(out LineLayout a)
            {
                a = null;
                // Free space of 0.01 or less is treated as an already full line.
                double num = NMjt9qHSgo() - nvpt3GAJF3();
                if (num <= 0.01)
                {
                    return false;
                }
                return f1MtZKdVlv(num, out a);
            }

            private bool C65tjtg1ev(out LineLayout a)
            {
                a = null;
                // The overflow is content width minus available width. Shrinking is attempted only
                // when the overflow is more than 0.01 and no more than the allowed compression.
                // The 0.01 tolerance absorbs rounding.
                double num = nvpt3GAJF3() - NMjt9qHSgo();
                if (num <= 0.01)
                {
                    return false;
                }
                if (num > vcBtUqR0NW() + 0.01)
                {
                    return false;
                }
                return f1MtZKdVlv(-num, out a);
            }

            private double vcBtUqR0NW()
            {
                // The compressible amount is tnXthodYY0() times the non-negative difference
                // oZZGPko2v6 - si5Gn4SdeR.
                double num = Math.Max(0.0, oZZGPko2v6 - si5Gn4SdeR);
                double num2 = tnXthodYY0() * num;
                if (!CaKGbRtPGM.Compatibility.FitToExpandedWidthJustification)
                {
                    return num2;
                }
                
                // Under FitToExpandedWidthJustification, the limit is at least 0.0390277… of the
                // available width. For example, 468 gives about 18.27.
                return Math.Max(num2, NMjt9qHSgo() * 0.03902777777777778);
            }

            private bool woBtrNsx4X(out LineLayout a)
            {
                a = null;
                // The R6PtmC2oR4 amount is taken off the overflow before measuring what is left
                // against the limit. The path is skipped if that amount is 0.01 or less.
                double num = R6PtmC2oR4();
                if (num <= 0.01)
                {
                    return false;
                }
                
                double num2 = nvpt3GAJF3() - NMjt9qHSgo();
                if (num2 <= 0.01)
                {
                    return false;
                }
                
                double num3 = Math.Max(0.0, num2 - num);
                if (num3 > vcBtUqR0NW() + 0.01)
                {
                    return false;
                }
                
                // Only the remaining overflow is passed as a negative adjustment.
                return f1MtZKdVlv(-num3, out a);
            }
        }
    }
}
