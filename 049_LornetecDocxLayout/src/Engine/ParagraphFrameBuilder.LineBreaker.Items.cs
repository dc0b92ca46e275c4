using Lornetec.Docx.Layout.Engine.MathLayout;
using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Parsing;
using Lornetec.Docx.Layout.Text;

namespace Lornetec.Docx.Layout.Engine;

internal static partial class ParagraphFrameBuilder
{
    /// <summary>
    /// The breaker's item list and the word-level steps <see cref="ParagraphLineBreaker.NextLine"/>
    /// is made of: measuring words, placing items, hyphenating, and splitting words that fit no line.
    /// </summary>
    internal sealed partial class ParagraphLineBreaker
    {
        /// <summary>
        /// A paragraph holding a single math paragraph (besides hidden runs, blank runs, field
        /// delimiters and soft hyphens) is aligned by the equation's justification: left, right,
        /// or centred for any other value.
        /// </summary>
        private static bool TryGetMathAlignment(ParagraphModel paragraph, MathProperties math, out TextAlignment alignment)
        {
            alignment = TextAlignment.Start;
            OMathParaModel? found = null;
            foreach (var inline in paragraph.Inlines)
            {
                if (inline is OMathParaModel para && found is null)
                {
                    found = para;
                    continue;
                }

                if (inline is TextRun run && (run.Properties?.Vanish == true || string.IsNullOrWhiteSpace(run.Text)))
                {
                    continue;
                }

                if (inline is FieldStartModel or FieldEndModel or SoftHyphen)
                {
                    continue;
                }

                return false;
            }

            if (found is null)
            {
                return false;
            }

            alignment = (found.Justification ?? math.DefaultJustification) switch
            {
                MathJustification.Left => TextAlignment.Start,
                MathJustification.Right => TextAlignment.End,
                _ => TextAlignment.Center,
            };
            return true;
        }

        private static (ResolvedFont Font, FontMetrics Metrics) ResolveFontAndMetrics(RunProperties style, LayoutContext ctx)
        {
            var (resolved, metrics) = ResolveMetrics(style, ctx);
            return (resolved, metrics);
        }

        /// <summary>
        /// Flattens the paragraph's inlines into line items: run text becomes wrap units measured
        /// in their font (caps and small caps applied), and tabs, breaks, objects, math and floats
        /// become single items. Hidden runs and breaks are left out; a soft hyphen marks the word
        /// piece before it.
        /// </summary>
        private static List<LineItem> BuildItems(ParagraphModel paragraph, LayoutContext ctx)
        {
            var items = new List<LineItem>();
            var bidiLevels = ParagraphBidi.Resolve(paragraph);
            MathComposer? composer = null;
            foreach (var inline in paragraph.Inlines)
            {
                switch (inline)
                {
                    case TextRun run:
                    {
                        if (run.Properties?.Vanish == true || string.IsNullOrEmpty(run.Text))
                        {
                            break;
                        }

                        byte level = bidiLevels is not null && bidiLevels.TryGetValue(run, out var runLevel) ? runLevel : (byte)0;
                        int labelStart = items.Count;
                        foreach (var piece in RunsOf(run.Properties, run.Text, run.Properties.FontSize))
                        {
                            AddTextItems(items, piece, run, level, ctx);
                        }

                        // A centred or right-aligned numbering label is preceded by its total width,
                        // so the line can set the label back from the indent.
                        if (run.IsNumberingLabel && run.LabelAlignment != NumberAlignment.Left)
                        {
                            double labelWidth = 0;
                            for (int i = labelStart; i < items.Count; i++)
                            {
                                labelWidth += items[i] is TextItem label ? label.Width : 0;
                            }

                            items.Insert(labelStart, new NumberItem(run.LabelAlignment, labelWidth));
                        }

                        break;
                    }

                    case NoteReferenceModel note:
                    {
                        var (effects, font, metrics) = ResolveVertAlign(note.Properties, ctx);
                        // A custom mark is written by the author as run text, so the reference
                        // itself shows nothing.
                        string text = note.CustomMark
                            ? string.Empty
                            : OrdinalFormatter.FormatValue(note.Format, note.Number, ctx.Diagnostics, note.SourcePath);
                        items.Add(new TextItem(text, ctx.MeasureText(text, effects, font), effects, metrics, font,
                            note.Properties.FontSize, false)
                        {
                            FootnoteId = note.IsEndnote ? null : note.Id,
                            FootnoteNumber = note.IsEndnote ? null : note.Number,
                        });
                        break;
                    }

                    case Break lineBreak:
                        if (lineBreak.RunProperties?.Vanish != true)
                        {
                            items.Add(new BreakItem(lineBreak.Kind, lineBreak.RunProperties, lineBreak.Clear));
                        }

                        break;

                    case Tab tab:
                        if (tab.RunProperties is { } tabStyle)
                        {
                            var (tabFont, tabMetrics) = ResolveFontAndMetrics(tabStyle, ctx);
                            items.Add(new TabItem(tabStyle, tabFont, tabMetrics));
                        }
                        else
                        {
                            items.Add(new TabItem(null, null, null));
                        }

                        break;

                    case PositionalTab positionalTab:
                        if (positionalTab.RunProperties is { } ptabStyle)
                        {
                            var (ptabFont, ptabMetrics) = ResolveFontAndMetrics(ptabStyle, ctx);
                            items.Add(new PositionalTabItem(positionalTab.Alignment, positionalTab.RelativeTo,
                                positionalTab.Leader, ptabStyle, ptabFont, ptabMetrics));
                        }
                        else
                        {
                            items.Add(new PositionalTabItem(positionalTab.Alignment, positionalTab.RelativeTo,
                                positionalTab.Leader, null, null, null));
                        }

                        break;

                    case FloatingAnchor floating:
                        items.Add(new FloatingObjectItem(floating.Object));
                        break;

                    case ImageRunModel image:
                        items.Add(new InlineObjectItem(image, InlineObjectFootprint.Of(image, ctx).Width));
                        break;

                    case InlineTextBoxModel textBox:
                        items.Add(new InlineObjectItem(textBox, InlineObjectFootprint.Of(textBox, ctx).Width));
                        break;

                    case InlineShapeModel shape:
                        items.Add(new InlineObjectItem(shape, InlineObjectFootprint.Of(shape, ctx).Width));
                        break;

                    case HorizontalRuleModel rule:
                        // A rule takes whatever width its line has, so it is measured as zero.
                        items.Add(new InlineObjectItem(rule, 0));
                        break;

                    case OMathModel math:
                    {
                        composer ??= new MathComposer(ctx.Fonts, ctx.Document.Math, ctx.Diagnostics);
                        var fragment = composer.ComposeZone(math.Children, math.Style?.FontSize ?? paragraph.MarkRunProperties.FontSize, false);
                        items.Add(new InlineObjectItem(math, fragment.Width) { Fragment = fragment, Style = math.Style });
                        break;
                    }

                    case OMathParaModel mathPara:
                    {
                        composer ??= new MathComposer(ctx.Fonts, ctx.Document.Math, ctx.Diagnostics);
                        double size = mathPara.Style?.FontSize ?? paragraph.MarkRunProperties.FontSize;
                        // Each equation of a math paragraph sits on its own line.
                        for (int k = 0; k < mathPara.Equations.Count; k++)
                        {
                            if (k > 0)
                            {
                                items.Add(new BreakItem(BreakKind.Line, null, BreakClear.None));
                            }

                            var equation = mathPara.Equations[k];
                            var fragment = composer.ComposeZone(equation.Children, size, true);
                            items.Add(new InlineObjectItem(equation, fragment.Width) { Fragment = fragment, Style = equation.Style });
                        }

                        break;
                    }

                    case SoftHyphen:
                        // The soft hyphen offers a hyphenated break after the word piece before it.
                        if (items.Count > 0 && items[^1] is TextItem { IsSpace: false } before)
                        {
                            items[^1] = before with { HyphenAt = before.Text.Length };
                        }

                        break;

                    case CommentAnchor or FieldStartModel or FieldEndModel:
                        items.Add(new MarkerItem(inline));
                        break;
                }
            }

            return items;
        }

        private static void AddTextItems(List<LineItem> items, CasePiece piece, TextRun run, byte level, LayoutContext ctx)
        {
            var (effects, font, metrics) = ResolveVertAlign(piece.ShapeStyle, ctx);
            bool eastAsian = piece.Text.Any(static c => EastAsianScript.IsEastAsian(c));
            bool complex = ComplexScript.RequiresShaping(piece.Text);
            foreach (var unit in TextTokenizer.WrapUnits(piece.Text, eastAsian,
                         ctx.Compatibility.UnicodeDashLineBreaks, ctx.Compatibility.NbspGluesAdjacentSpaces))
            {
                items.Add(new TextItem(unit.Text, ctx.MeasureText(unit.Text, effects, font, level), effects, metrics, font,
                    piece.MetricsFontSize, unit.IsWhitespace)
                {
                    BreakBefore = unit.BreakBefore,
                    BidiLevel = level,
                    IsRightToLeft = (level & 1) != 0,
                    IsComplexScript = complex,
                    IsNumberingLabel = run.IsNumberingLabel,
                    CanHyphenate = !run.IsNoBreakHyphen,
                });
            }
        }

        private static double MeasureItem(LineItem item) => item switch
        {
            TextItem text => text.Width,
            InlineObjectItem inlineObject => inlineObject.Width,
            _ => 0d,
        };

        /// <summary>Finishes the current segment's part of the line and moves to the next segment.</summary>
        private bool TryAdvanceSegment(ref LineState state)
        {
            if (state.SegmentIndex + 1 >= state.Segments.Count)
            {
                return false;
            }

            if (state.Line.HasContent)
            {
                (state.Completed ??= []).Add(state.Line.Finish(true, true));
            }

            state.SegmentIndex++;
            return true;
        }

        private void StartSegment(ref LineState state)
        {
            state.Line = CreateLineBuilder(in state.Constraint, state.Segments[state.SegmentIndex]);
            state.MovedToNextSegment = true;
        }

        private static bool LineHasContent(ref LineState state) =>
            state.Line.HasContent || state.Completed is { Count: > 0 };

        /// <summary>An empty line asking the caller for a wider band.</summary>
        private static LineLayout SkipLine(in LineConstraint constraint) =>
            new(constraint.X, constraint.Width, Array.Empty<RunLayout>(), default)
            {
                NeedsWiderBand = true,
            };

        private static void PlaceItem(LineBuilder line, LineItem item)
        {
            switch (item)
            {
                case TextItem text:
                    line.AddText(text.Text, text.Width, text.Properties, text.Metrics, text.Font, text.FontSize,
                        text.FootnoteId, text.FootnoteNumber, text.BidiLevel, text.IsRightToLeft, text.IsComplexScript,
                        text.IsNumberingLabel);
                    break;
                case InlineObjectItem { Model: ImageRunModel image }:
                    line.AddImage(image);
                    break;
                case InlineObjectItem { Model: InlineTextBoxModel textBox }:
                    line.AddTextBox(textBox);
                    break;
                case InlineObjectItem { Model: InlineShapeModel shape }:
                    line.AddShape(shape);
                    break;
                case InlineObjectItem { Model: HorizontalRuleModel rule }:
                    line.AddRule(rule);
                    break;
                case InlineObjectItem { Fragment: { } fragment } math:
                    line.AddMath(fragment, math.Width, math.Style);
                    break;
                case FloatingObjectItem floating:
                    line.AddFloat(floating.Object);
                    break;
                case MarkerItem marker:
                    line.AddMarker(marker.Marker);
                    break;
                case NumberItem number:
                    line.Indent(number.Alignment == NumberAlignment.Center ? number.Width / 2d : number.Width);
                    break;
            }
        }

        /// <summary>
        /// Whether the line may break before item <paramref name="index"/>: at the paragraph end,
        /// next to whitespace or a non-text item, or at a break opportunity inside a word.
        /// </summary>
        private bool BreaksBefore(int index, ref LineState state) => IsBreakOpportunity(index);

        private bool IsBreakOpportunity(int index)
        {
            if (index <= 0 || index >= _items.Count)
            {
                return true;
            }

            if (_items[index] is MarkerItem)
            {
                return IsBreakOpportunity(index + 1);
            }

            if (_items[index] is TextItem text && PreviousText(index) is { } previous)
            {
                return text.IsSpace || previous.IsSpace || text.BreakBefore;
            }

            return _items[index] is not TextItem || _items[index - 1] is not (TextItem or MarkerItem);
        }

        /// <summary>The text item before <paramref name="index"/>, looking through zero-width markers.</summary>
        private TextItem? PreviousText(int index)
        {
            for (int i = index - 1; i >= 0; i--)
            {
                switch (_items[i])
                {
                    case MarkerItem:
                        continue;
                    case TextItem text:
                        return text;
                    default:
                        return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Ends the line: parts finished in earlier float-wrap segments are joined with this one
        /// into a single line spanning from the first part's left edge to the last part's right edge.
        /// </summary>
        private LineLayout CompleteLine(LineLayout line, ref LineState state)
        {
            if (state.Completed is not { Count: > 0 } completed)
            {
                return line;
            }

            var parts = new List<LineLayout>(completed);
            if (HasVisibleContent(line))
            {
                parts.Add(line);
            }

            var metrics = parts[0].Metrics;
            foreach (var part in parts.Skip(1))
            {
                metrics = metrics.CombineLine(part.Metrics);
            }

            var first = parts[0];
            var last = parts[^1];
            return new LineLayout(first.X, last.X + last.Width - first.X, [.. parts.SelectMany(static p => p.Runs)], metrics)
            {
                Images = [.. parts.SelectMany(static p => p.Images)],
                TextBoxes = [.. parts.SelectMany(static p => p.TextBoxes)],
                Shapes = [.. parts.SelectMany(static p => p.Shapes)],
                MathZones = [.. parts.SelectMany(static p => p.MathZones)],
                Floats = [.. parts.SelectMany(static p => p.Floats)],
                LeaderFills = [.. parts.SelectMany(static p => p.LeaderFills)],
                TabDecorations = [.. parts.SelectMany(static p => p.TabDecorations)],
                BarRules = last.BarRules,
                MinHeight = parts.Max(static p => p.MinHeight),
            };
        }

        /// <summary>The width of the first word after the tab at <paramref name="tabIndex"/>.</summary>
        private double WidthAfterTab(int tabIndex, ref LineState state) =>
            tabIndex + 1 < _items.Count && _items[tabIndex + 1] is TextItem { IsSpace: false }
                ? MeasureWord(tabIndex + 1).Width
                : 0d;

        /// <summary>Whether text or an object follows <paramref name="index"/> before the next forced break.</summary>
        private bool HasContentAt(int index, ref LineState state)
        {
            for (int i = index; i < _items.Count; i++)
            {
                switch (_items[i])
                {
                    case BreakItem:
                        return false;
                    case TextItem { IsSpace: false } or InlineObjectItem:
                        return true;
                }
            }

            return false;
        }

        /// <summary>Whether the word right after a level positional tab would not fit on the line.</summary>
        private bool PositionalTabWrapsText(int tabIndex, ref LineState state) =>
            tabIndex + 1 < _items.Count
            && _items[tabIndex + 1] is TextItem { IsSpace: false }
            && !state.Line.Fits(MeasureWord(tabIndex + 1).Width);

        /// <summary>Whether the word after the spaces following a level positional tab would be pushed off the line.</summary>
        private bool PositionalTabPushesWord(int tabIndex, ref LineState state)
        {
            double width = 0d;
            int i = tabIndex + 1;
            while (i < _items.Count && _items[i] is TextItem { IsSpace: true } space)
            {
                width += space.Width;
                i++;
            }

            return i < _items.Count && _items[i] is TextItem { IsSpace: false } && width > 0
                && !state.Line.Fits(width + MeasureWord(i).Width);
        }

        /// <summary>
        /// Places an inline object or records a float. Returns the finished line when the object
        /// has to wrap, an empty wider-band request when it fits no segment of an empty constrained
        /// line, or null when the line goes on.
        /// </summary>
        private LineLayout? PlaceObject(LineItem item, ref LineState state)
        {
            if (item is FloatingObjectItem floating)
            {
                (state.Floats ??= []).Add(new PlacedFloat(floating.Object, 0d));
                PlaceItem(state.Line, floating);
                _pos++;
                return null;
            }

            bool isRule = item is InlineObjectItem { Model: HorizontalRuleModel };
            double width = MeasureItem(item);
            if (!isRule)
            {
                while (!state.Line.Fits(width) && TryAdvanceSegment(ref state))
                {
                    StartSegment(ref state);
                }

                if (!state.Line.Fits(width))
                {
                    if (state.Line.HasContent)
                    {
                        _consecutiveHyphenatedLines = 0;
                        _afterWrap = true;
                        return CompleteLine(state.Line.Finish(true, true), ref state);
                    }

                    if (state.Constraint.Constrained && !LineHasContent(ref state) && _ctx.Compatibility.ModernFloatFitDrop)
                    {
                        return SkipLine(in state.Constraint);
                    }
                }
            }

            // A rule starts its own line when text precedes it.
            if (isRule && state.Line.HasContent)
            {
                _consecutiveHyphenatedLines = 0;
                _afterWrap = true;
                return CompleteLine(state.Line.Finish(true, true), ref state);
            }

            PlaceItem(state.Line, item);
            _pos++;
            // A rule takes a line to itself: the line ends after it when more content follows.
            if (isRule && HasContentAt(_pos, ref state))
            {
                _consecutiveHyphenatedLines = 0;
                _afterWrap = true;
                return CompleteLine(state.Line.Finish(true, true), ref state);
            }

            return null;
        }

        /// <summary>
        /// The word starting at <paramref name="start"/>: consecutive word pieces up to the next
        /// break opportunity. Returns its width and the index after it.
        /// </summary>
        private (double Width, int End) MeasureWord(int start)
        {
            double width = MeasureItem(_items[start]);
            int end = start + 1;
            while (end < _items.Count && _items[end] is TextItem or MarkerItem && !IsBreakOpportunity(end))
            {
                width += MeasureItem(_items[end]);
                end++;
            }

            return (width, end);
        }

        /// <summary>
        /// The word extended over the dash break opportunities inside it (and, with
        /// <paramref name="eastAsian"/>, over East Asian ones too), up to the next space or object.
        /// </summary>
        private (double Width, int End) MeasureWholeWord(int start, bool eastAsian)
        {
            var (width, end) = MeasureWord(start);
            while (end < _items.Count && _items[end] is TextItem { IsSpace: false } next && next.BreakBefore
                   && (eastAsian || PreviousText(end) is { IsSpace: false } previous && previous.Text.EndsWith('-')))
            {
                var (more, moreEnd) = MeasureWord(end);
                width += more;
                end = moreEnd;
            }

            return (width, end);
        }

        private void AppendItems(LineBuilder line, int start, int end)
        {
            for (int i = start; i < end; i++)
            {
                PlaceItem(line, _items[i]);
            }
        }

        /// <summary>The width of everything from <paramref name="start"/> to the next tab or forced break.</summary>
        private double MeasureRest(int start)
        {
            double width = 0d;
            for (int i = start; i < _items.Count && _items[i] is not (BreakItem or TabItem or PositionalTabItem); i++)
            {
                width += MeasureItem(_items[i]);
            }

            return width;
        }

        /// <summary>
        /// The width a word needs on the line: with hanging punctuation, a trailing hangable mark
        /// may spill past the edge and is not counted.
        /// </summary>
        private double EffectiveWidth(LineBuilder line, int start, int end, double width)
        {
            if (!(_hangPunctuation || _hangTrailingPunctuation) || end <= start || _items[end - 1] is not TextItem last)
            {
                return width;
            }

            double hang = HangingPunctuation.TrailingHangAdvance(last.Text, false, false,
                text => _ctx.MeasureText(text, last.Properties, last.Font, last.BidiLevel));
            return width - hang;
        }

        /// <summary>A word can be squeezed by justification unless it is numbering-label text.</summary>
        private bool IsJustifiable(int start, int end)
        {
            for (int i = start; i < end; i++)
            {
                if (_items[i] is TextItem { IsNumberingLabel: true })
                {
                    return false;
                }
            }

            return true;
        }

        private string TextOf(int start, int end) =>
            string.Concat(_items.Skip(start).Take(end - start).OfType<TextItem>().Select(static text => text.Text));

        /// <summary>
        /// With hanging punctuation on, a word made only of hangable marks stays on the line past
        /// the edge rather than starting the next line.
        /// </summary>
        private bool CanOverhang(int start, int end)
        {
            if (!(_hangPunctuation || _hangTrailingPunctuation))
            {
                return false;
            }

            string text = TextOf(start, end);
            return text.Length > 0 && text.All(static c => HangingPunctuation.CanHang(c));
        }

        /// <summary>
        /// Breaks the word at a soft hyphen or, with automatic hyphenation, at the longest
        /// hyphenation point whose prefix plus a hyphen still fits. The prefix and the hyphen go on
        /// this line; the rest of the word starts the next.
        /// </summary>
        private bool TryHyphenate(LineBuilder line, int start, int end)
        {
            // Soft hyphens first: the last one whose prefix fits wins.
            for (int k = end - 2; k >= start; k--)
            {
                if (_items[k] is not TextItem { HyphenAt: not null } host)
                {
                    continue;
                }

                double prefix = 0d;
                for (int i = start; i <= k; i++)
                {
                    prefix += MeasureItem(_items[i]);
                }

                double hyphen = _ctx.MeasureText("-", host.Properties, host.Font, host.BidiLevel);
                if (!line.Fits(prefix + hyphen))
                {
                    continue;
                }

                AppendItems(line, start, k + 1);
                line.AddText("-", hyphen, host.Properties, host.Metrics, host.Font, host.FontSize, null, null,
                    host.BidiLevel, host.IsRightToLeft, host.IsComplexScript, false);
                _pos = k + 1;
                return true;
            }

            if (_hyphenator is null
                || (_hyphenation.ConsecutiveHyphenLimit > 0 && _consecutiveHyphenatedLines >= _hyphenation.ConsecutiveHyphenLimit)
                || line.AvailableWidth <= _hyphenation.HyphenationZone)
            {
                return false;
            }

            string word = TextOf(start, end);
            if (_hyphenation.DoNotHyphenateCaps && word.Any(char.IsLetter) && word.Where(char.IsLetter).All(char.IsUpper))
            {
                return false;
            }

            var points = _hyphenator.Hyphenate(word);
            for (int p = points.Count - 1; p >= 0; p--)
            {
                if (TrySplitWordAt(line, start, end, points[p], "-"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Places the word's first <paramref name="offset"/> characters plus <paramref name="suffix"/>
        /// when they fit; the piece holding the split point is replaced (and journaled) by its tail.
        /// </summary>
        private bool TrySplitWordAt(LineBuilder line, int start, int end, int offset, string suffix)
        {
            int consumed = 0;
            double before = 0d;
            for (int k = start; k < end; k++)
            {
                if (_items[k] is not TextItem text)
                {
                    continue;
                }

                if (offset >= consumed + text.Text.Length)
                {
                    consumed += text.Text.Length;
                    before += text.Width;
                    continue;
                }

                int local = offset - consumed;
                if (local <= 0 || !text.CanHyphenate)
                {
                    return false;
                }

                string head = text.Text[..local] + suffix;
                double headWidth = _ctx.MeasureText(head, text.Properties, text.Font, text.BidiLevel);
                if (!line.Fits(before + headWidth))
                {
                    return false;
                }

                AppendItems(line, start, k);
                line.AddText(head, headWidth, text.Properties, text.Metrics, text.Font, text.FontSize,
                    text.FootnoteId, text.FootnoteNumber, text.BidiLevel, text.IsRightToLeft, text.IsComplexScript,
                    text.IsNumberingLabel);
                string tail = text.Text[local..];
                ReplaceItem(k, text with
                {
                    Text = tail,
                    Width = _ctx.MeasureText(tail, text.Properties, text.Font, text.BidiLevel),
                    IsHyphenTail = true,
                    BreakBefore = false,
                });
                _pos = k;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Splits a single word piece after the last hyphen it contains whose head still fits.
        /// </summary>
        private bool TrySplitAtHyphen(LineBuilder line, TextItem text,
            out string head, out double headWidth, out string tail, out double tailWidth)
        {
            for (int i = text.Text.LastIndexOf('-', text.Text.Length - 2); i > 0; i = text.Text.LastIndexOf('-', i - 1))
            {
                head = text.Text[..(i + 1)];
                headWidth = _ctx.MeasureText(head, text.Properties, text.Font, text.BidiLevel);
                if (line.Fits(headWidth))
                {
                    tail = text.Text[(i + 1)..];
                    tailWidth = _ctx.MeasureText(tail, text.Properties, text.Font, text.BidiLevel);
                    return true;
                }
            }

            head = tail = string.Empty;
            headWidth = tailWidth = 0d;
            return false;
        }

        /// <summary>
        /// A word wider than any line is broken between characters: as many as fit go on this
        /// line (at least one on an empty line) and the rest is left for the next.
        /// </summary>
        private bool BreakOverlongWord(LineBuilder line, int start, int end)
        {
            double placed = 0d;
            for (int k = start; k < end; k++)
            {
                if (_items[k] is not TextItem text)
                {
                    PlaceItem(line, _items[k]);
                    continue;
                }

                if (line.Fits(text.Width))
                {
                    PlaceItem(line, text);
                    placed += text.Width;
                    continue;
                }

                int fit = 0;
                double fitWidth = 0d;
                for (int length = 1; length < text.Text.Length; length++)
                {
                    if (char.IsHighSurrogate(text.Text[length - 1]))
                    {
                        continue;
                    }

                    double width = _ctx.MeasureText(text.Text[..length], text.Properties, text.Font, text.BidiLevel);
                    if (!line.Fits(width))
                    {
                        break;
                    }

                    (fit, fitWidth) = (length, width);
                }

                // An empty line always takes at least the first character, so it makes progress.
                if (fit == 0 && !line.HasContent)
                {
                    fit = char.IsHighSurrogate(text.Text[0]) && text.Text.Length > 1 ? 2 : 1;
                    fitWidth = _ctx.MeasureText(text.Text[..fit], text.Properties, text.Font, text.BidiLevel);
                }

                if (fit == 0)
                {
                    _pos = k;
                    return k > start;
                }

                if (fit >= text.Text.Length)
                {
                    PlaceItem(line, text);
                    continue;
                }

                line.AddText(text.Text[..fit], fitWidth, text.Properties, text.Metrics, text.Font, text.FontSize,
                    text.FootnoteId, text.FootnoteNumber, text.BidiLevel, text.IsRightToLeft, text.IsComplexScript,
                    text.IsNumberingLabel);
                string rest = text.Text[fit..];
                ReplaceItem(k, text with
                {
                    Text = rest,
                    Width = _ctx.MeasureText(rest, text.Properties, text.Font, text.BidiLevel),
                    BreakBefore = false,
                });
                _pos = k;
                return true;
            }

            _pos = end;
            return true;
        }

        /// <summary>Replaces an item, journaling the original so a checkpoint rewind restores it.</summary>
        private void ReplaceItem(int index, LineItem item)
        {
            _itemEdits.Add((index, _items[index]));
            _items[index] = item;
        }
    }
}
