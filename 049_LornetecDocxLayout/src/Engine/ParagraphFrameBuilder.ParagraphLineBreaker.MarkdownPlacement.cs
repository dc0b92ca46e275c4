/*
 * Measures and places index ranges of the shared _leafTokens list for the paragraph line breaker,
 * and merges several finished lines into one LineLayout. Ranges use an inclusive start and an
 * exclusive end, and text widths come from _context.MeasureText. The Try placement methods write
 * _next to say which token index breaking resumes from. TryPlaceTokenGroup can split an
 * overflowing text token: it places the fitting prefix, overwrites the token in _leafTokens with
 * the remainder and records the original in _transientHyphens. Tokens reach the LineAccumulator
 * through PlaceToken or direct Add calls.
 */
using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Model;
using System.Text;
using System.Linq;

namespace Lornetec.Docx.Layout.Engine;

internal static partial class ParagraphFrameBuilder
{
    internal sealed partial class ParagraphLineBreaker
    {
        /// <summary>
        /// Folds the completed lines, plus current when it has content, into one line that spans
        /// from the first line's X to the last line's right edge. Metrics are combined line by
        /// line, MinHeight takes the maximum, and runs, images, text boxes, shapes, math zones,
        /// floats, leader fills and tab decorations are concatenated in line order.
        /// </summary>
        private static LineLayout CombineCompletedLines(
            List<LineLayout>? completed,
            LineLayout current)
        {
            // With nothing completed there is nothing to merge, so current is returned as the same
            // instance.
            if (completed is null || completed.Count == 0)
            {
                return current;
            }

            var lines = completed.ToList();
            // An empty current line is left out, so it neither extends the width nor adds its
            // metrics to the combined line.
            if (HasContent(current) || lines.Count == 0)
            {
                lines.Add(current);
            }

            var first = lines[0];
            var last = lines[^1];
            // The fold starts from default metrics and merges each line's metrics in order through
            // CombineLine.
            var metrics = default(FontMetrics);
            var minHeight = 0.0;
            foreach (var line in lines)
            {
                metrics = metrics.CombineLine(line.Metrics);
                minHeight = Math.Max(minHeight, line.MinHeight);
            }

            // Stays null when no line has content; otherwise it is the largest spacing basis among
            // all the lines.
            double? spacingBasis = lines.Any(static line => line.HasContent)
                ? lines.Max(static line => line.SpacingBasisHeight)
                : null;
            var x = first.X;
            // The width runs from the first line's left edge to the last line's right edge, for
            // example first X 10 and last X 100 with width 50 give 100 + 50 - 10 = 140.
            var width = last.X + last.Width - first.X;
            var allRuns = new List<RunLayout>();
            allRuns.AddRange(lines.SelectMany(static line => line.Runs));
            var combined = new LineLayout(x, width, allRuns, metrics)
            {
                SpacingBasisHeight = spacingBasis
            };
            var allImages = new List<ImageLayout>();
            allImages.AddRange(lines.SelectMany(static line => line.Images));
            combined.Images = allImages;
            var allTextBoxes = new List<TextBoxLayout>();
            allTextBoxes.AddRange(lines.SelectMany(static line => line.TextBoxes));
            combined.TextBoxes = allTextBoxes;
            var allShapes = new List<ShapeLayout>();
            allShapes.AddRange(lines.SelectMany(static line => line.Shapes));
            combined.Shapes = allShapes;
            var allMathZones = new List<MathZoneLayout>();
            allMathZones.AddRange(lines.SelectMany(static line => line.MathZones));
            combined.MathZones = allMathZones;
            var allFloats = new List<PlacedFloat>();
            allFloats.AddRange(lines.SelectMany(static line => line.Floats));
            combined.Floats = allFloats;
            var allLeaderFills = new List<LeaderFill>();
            allLeaderFills.AddRange(lines.SelectMany(static line => line.LeaderFills));
            combined.LeaderFills = allLeaderFills;
            var allTabDecorations = new List<TabDecorationFill>();
            allTabDecorations.AddRange(lines.SelectMany(static line => line.TabDecorations));
            combined.TabDecorations = allTabDecorations;
            // Bar rules come only from the last line, not concatenated like the other collections.
            combined.BarRules = last.BarRules;
            combined.MinHeight = minHeight;
            return combined;
        }

        /// <summary>
        /// Builds an empty line at the constraint's position with default metrics, flagged with
        /// NeedsWiderBand.
        /// </summary>
        private static LineLayout CreateZeroWidthLineLayout(in LineConstraint constraint) =>
            new(constraint.X, constraint.Width, Array.Empty<RunLayout>(), default)
            {
                NeedsWiderBand = true,
            };

        /// <summary>
        /// Returns lineWidth unchanged unless some token in the range has kerning enabled.
        /// Otherwise it re-sums the token widths and adds the kerning that measuring neighbouring
        /// tokens together produces, seeding the chain from measurer.Seed().
        /// </summary>
        private double MeasureMarkdownParagraphCell(
            LineAccumulator measurer,
            int start,
            int end,
            double lineWidth)
        {
            var hasMarkdownKerning = false;
            for (var index = start; index < end; index++)
            {
                if (_leafTokens[index] is StyledTextToken
                {
                    Properties.KerningEnabled: true,
                })
                {
                    hasMarkdownKerning = true;
                    break;
                }
            }

            // No kerning anywhere in the range means the caller's width is already right.
            if (!hasMarkdownKerning)
            {
                return lineWidth;
            }

            var width = 0.0;
            var previous = measurer.Seed();
            for (var index = start; index < end; index++)
            {
                // Once kerning is found, every token in the range must be a StyledTextToken, or
                // this cast throws.
                var token = (StyledTextToken)_leafTokens[index];
                if (token.Properties.KerningEnabled)
                {
                    // Same properties instance, baseline step and typeface: the chain text grows
                    // and only its width change is added. For example, previous "AV" at 12 plus
                    // token "A", where "AVA" measures 17.5, adds 5.5.
                    if (token.LeadingZeroWidthBreaks is null &&
                        previous is ({ } previousText, var previousWidth, var previousProperties,
                            { } previousFont, var previousBaselineStep) &&
                        ReferenceEquals(previousProperties, token.Properties) &&
                        previousBaselineStep == token.BaselineStep &&
                        ReferenceEquals(previousFont.Typeface, token.Font.Typeface))
                    {
                        var currentText = previousText + token.Text;
                        var currentWidth = _context.MeasureText(
                            currentText,
                            token.Properties,
                            previousFont,
                            token.BaselineStep);
                        width += currentWidth - previousWidth;
                        previous = (
                            currentText,
                            currentWidth,
                            token.Properties,
                            previousFont,
                            token.BaselineStep);
                        continue;
                    }

                    // The properties differ, but the prior run has kerning and the compatibility
                    // rules allow the cell to extend. Only the kerning at the boundary is taken
                    // from the joint measurement, and the chain restarts at this token.
                    if (token.LeadingZeroWidthBreaks is null &&
                        previous is ({ } priorText, var priorWidth, var priorProperties,
                            { } priorFont, var priorBaselineStep) &&
                        priorProperties.KerningEnabled &&
                        priorBaselineStep == token.BaselineStep &&
                        ReferenceEquals(priorFont.Typeface, token.Font.Typeface) &&
                        LineAccumulator.CanExtendMarkdownKerningCell(
                            priorProperties,
                            token.Properties,
                            _context.Compatibility))
                    {
                        // Joint width minus both separate widths, usually zero or negative; e.g.
                        // joint 20, prior 12, token 9 gives -1, so 8 is added.
                        var continuationWidth =
                            _context.MeasureText(
                                priorText + token.Text,
                                priorProperties,
                                priorFont,
                                token.BaselineStep) -
                            priorWidth -
                            token.Width;
                        width += token.Width + continuationWidth;
                        previous = (
                            token.Text,
                            token.Width,
                            token.Properties,
                            token.Font,
                            token.BaselineStep);
                        continue;
                    }
                }

                width += token.Width;
                // A token with leading zero-width breaks clears the chain, so the next token is
                // measured on its own.
                previous = token.LeadingZeroWidthBreaks is null
                    ? (token.Text, token.Width, token.Properties, token.Font, token.BaselineStep)
                    : null;
            }

            return width;
        }

        /// <summary>
        /// Concatenates the text of the StyledTextTokens in the range and skips other token kinds.
        /// An end past the list is clipped to its count, and an empty range yields an empty string.
        /// </summary>
        private string VisibleText(int start, int end)
        {
            var builder = new StringBuilder();
            for (var index = start; index < end && index < _leafTokens.Count; index++)
            {
                if (_leafTokens[index] is StyledTextToken token)
                {
                    builder.Append(token.Text);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Sums the Advance of boundary tokens from start onward, passing over Atomic tokens
        /// without adding anything. It stops at the first token of any other class and returns the
        /// total so far.
        /// </summary>
        private double MeasureRemainingInlineTokens(int start)
        {
            var width = 0.0;
            for (var index = start; index < _leafTokens.Count; index++)
            {
                var token = _leafTokens[index];
                switch (token.Class)
                {
                    case LineTokenClass.Atomic:
                        break;
                    case LineTokenClass.OptionalBoundary:
                    case LineTokenClass.ForbiddenBoundary:
                        width += token.Advance;
                        break;
                    default:
                        return width;
                }
            }

            return width;
        }

        /// <summary>
        /// Collects consecutive StyledTextTokens from start and returns their summed width with the
        /// exclusive end index. If the token at start does not qualify, it returns (0, start).
        /// </summary>
        private (double Width, int End) MeasureInlineCell(int start)
        {
            var width = 0.0;
            var end = start;
            while (end < _leafTokens.Count)
            {
                // Stops at a non-text token or a line-break run. Leading zero-width breaks end the
                // cell only on a later token; the first token may carry them.
                if (_leafTokens[end] is not StyledTextToken styled ||
                    styled.IsLineBreakRun ||
                    end > start && styled.HasLeadingZeroWidthBreaks)
                {
                    break;
                }

                width += styled.Width;
                end++;
            }

            return (width, end);
        }

        /// <summary>
        /// True only when the range is non-empty and every token in it is a StyledTextToken marked
        /// IsWholeMarkdownRun.
        /// </summary>
        private bool HasWholeMarkdownRunInlineToken(int start, int end)
        {
            for (var index = start; index < end; index++)
            {
                if (_leafTokens[index] is not StyledTextToken
                    {
                        IsWholeMarkdownRun: true
                    })
                {
                    return false;
                }
            }

            // Reached with no failing token, so only an empty range gives false here.
            return end > start;
        }

        /// <summary>
        /// Works like MeasureInlineCell, except that a later token with leading zero-width breaks
        /// is taken in when a hyphen may be inserted after the token before it. Dash breaking
        /// follows the compatibility setting UnicodeDashLineBreaks.
        /// </summary>
        private (double Width, int End) MeasureLeadingZeroWidthRun(int start, bool allowEmpty = false)
        {
            var options = new LineBreakOptions(
                _context.Compatibility.UnicodeDashLineBreaks);
            var width = 0.0;
            var end = start;
            while (end < _leafTokens.Count)
            {
                // The cast of the previous token holds because every token before end already
                // passed this same test.
                if (_leafTokens[end] is not StyledTextToken token ||
                    token.IsLineBreakRun ||
                    end > start &&
                    token.HasLeadingZeroWidthBreaks &&
                    !CanInsertHyphenBeforeLeadingZeroWidthRun(
                        (StyledTextToken)_leafTokens[end - 1],
                        in options))
                {
                    break;
                }

                width += token.Width;
                end++;
            }

            return (width, end);
        }

        /// <summary>
        /// Places every token in the range in order, with no width check.
        /// </summary>
        private void PlaceTokenGroup(
            LineAccumulator accumulator,
            int start,
            int end)
        {
            for (var index = start; index < end; index++)
            {
                PlaceToken(accumulator, _leafTokens[index]);
            }
        }

        /// <summary>
        /// Places the range's text tokens while they fit, splitting the first token that overflows.
        /// It returns whether progress was made and sets _next to where breaking resumes, or to
        /// tokenEnd when everything fit. Every token in the range must be a StyledTextToken.
        /// </summary>
        private bool TryPlaceTokenGroup(
            LineAccumulator accumulator,
            int start,
            int end,
            int tokenEnd)
        {
            // limit is the right edge of the available space, measured from the accumulator's X.
            var limit = accumulator.X + accumulator.InitialAvailableWidth;
            for (var index = start; index < end; index++)
            {
                var token = (StyledTextToken)_leafTokens[index];
                // The 0.01 tolerance keeps rounding noise in measured widths from rejecting a
                // token that exactly fills the line.
                if (accumulator.InitialAdvance + token.Width <= limit + 0.01)
                {
                    PlaceToken(accumulator, token);
                    continue;
                }

                // The forced-glyph rule applies only when the accumulator reports the current line
                // as non-empty.
                var forceAtLeastOneGlyph = !accumulator.IsCurrentLineEmpty;
                var (prefix, prefixWidth, suffix, suffixWidth) =
                    FitMarkdownTextPrefix(accumulator, token, limit, forceAtLeastOneGlyph);
                if (prefix.Length > 0)
                {
                    // The prefix is added without zero-width break data and without its
                    // authored-tab flag.
                    accumulator.Add(
                        prefix,
                        prefixWidth,
                        token.Properties,
                        token.Metrics,
                        token.Font,
                        token.FontSize,
                        null,
                        null,
                        token.BaselineStep,
                        token.ExpectsMarkdownWeightFallback,
                        token.IsWholeMarkdownRun,
                        false);
                    // The original token is recorded in _transientHyphens, then replaced in
                    // _leafTokens by its remainder. The remainder is flagged as a split piece and
                    // no longer as a whole run, and _next points at it so it starts the next
                    // attempt.
                    if (suffix.Length > 0)
                    {
                        _transientHyphens.Add((index, token));
                        _leafTokens[index] = token with
                        {
                            Text = suffix,
                            Width = suffixWidth,
                            IsSplitRemainder = true,
                            IsWholeMarkdownRun = false
                        };
                        _next = index;
                    }
                    else
                    {
                        _next = index + 1;
                    }

                    return true;
                }

                // Nothing could be cut off, but one glyph is required, so the whole token is
                // placed even though it overflows.
                if (forceAtLeastOneGlyph)
                {
                    PlaceToken(accumulator, token);
                    _next = index + 1;
                    return true;
                }

                // _next stays at the overflowing token, and the group counts as placed only if
                // earlier tokens went onto the line.
                _next = index;
                return index > start;
            }

            _next = tokenEnd;
            return true;
        }

        /// <summary>
        /// Finds the longest prefix of the token's text that fits the space left before limit, and
        /// returns it with the remainder. Both pieces are measured separately, and an empty prefix
        /// with the full text and token.Width means no split.
        /// </summary>
        private (
            string Prefix,
            double PrefixWidth,
            string Suffix,
            double SuffixWidth)
            FitMarkdownTextPrefix(
                LineAccumulator accumulator,
                StyledTextToken token,
                double limit,
                bool forceAtLeastOneGlyph)
        {
            var text = token.Text;
            var available = limit - accumulator.InitialAdvance;
            var graphemeEnds = new List<int>();
            var cursor = 0;
            // Ends are counted per code point: a high surrogate followed by another char advances
            // by two, so a surrogate pair is never cut.
            while (cursor < text.Length)
            {
                cursor += char.IsHighSurrogate(text[cursor]) && cursor + 1 < text.Length ? 2 : 1;
                graphemeEnds.Add(cursor);
            }

            var fitEnd = 0;
            var fitWidth = 0.0;
            var low = 0;
            // The last end is excluded, so the search only tries proper prefixes; for "abcdef" it
            // tries lengths 1 to 5.
            var high = graphemeEnds.Count - 2;
            while (low <= high)
            {
                var middle = (low + high) / 2;
                var length = graphemeEnds[middle];
                var width = _context.MeasureText(
                    text[..length],
                    token.Properties,
                    token.Font,
                    token.BaselineStep);
                // The search assumes that measured width grows with length, and it keeps the
                // longest length within the 0.01 tolerance.
                if (width <= available + 0.01)
                {
                    fitEnd = length;
                    fitWidth = width;
                    low = middle + 1;
                }
                else
                {
                    high = middle - 1;
                }
            }

            if (fitEnd > 0)
            {
                // A fitted prefix may be pulled back to a punctuation boundary, and the width is
                // measured again for the shorter text.
                var punctuationStart = TrailingBoundaryPunctuationStart(text, fitEnd);
                if (punctuationStart > 0)
                {
                    fitEnd = punctuationStart;
                    fitWidth = _context.MeasureText(
                        text[..fitEnd],
                        token.Properties,
                        token.Font,
                        token.BaselineStep);
                }
            }

            // With a forced glyph and more than one code point, the first code point is taken even
            // if it does not fit.
            if (fitEnd == 0 && forceAtLeastOneGlyph && graphemeEnds.Count > 1)
            {
                fitEnd = graphemeEnds[0];
                fitWidth = _context.MeasureText(
                    text[..fitEnd],
                    token.Properties,
                    token.Font,
                    token.BaselineStep);
            }

            if (fitEnd == 0 || fitEnd >= text.Length)
            {
                return (string.Empty, 0, text, token.Width);
            }

            var suffix = text[fitEnd..];
            // The suffix is measured alone rather than as the total minus the prefix, because the
            // joint and separate widths can differ.
            var suffixWidth = _context.MeasureText(
                suffix,
                token.Properties,
                token.Font,
                token.BaselineStep);
            return (text[..fitEnd], fitWidth, suffix, suffixWidth);
        }

        /// <summary>
        /// For text with no whitespace, returns the last break offset no greater than fitEnd, or 0
        /// when there is none; 0 leaves the caller's fitEnd as it is.
        /// </summary>
        private static int TrailingBoundaryPunctuationStart(string text, int fitEnd)
        {
            // Text that contains whitespace gets no punctuation adjustment.
            if (text.Any(static value => char.IsWhiteSpace(value)))
            {
                return 0;
            }
            var result = 0;
            for (var index = 0; index < text.Length; index++)
            {
                var candidate = text[index] switch
                {
                    '.' => index,
                    '/' or ':' or '=' or '?' or '&' or '@' => index + 1,
                    _ => -1,
                };
                // A break falls before '.' and after '/', ':', '=', '?', '&' or '@', never at
                // offset 0 or at the text's end. For example, "ab.cd/efgh" with fitEnd 8 gives 2,
                // then 6, so the result is 6 and the prefix is "ab.cd/".
                if (candidate > 0 && candidate <= fitEnd && candidate < text.Length)
                {
                    result = candidate;
                }
            }

            return result;
        }

        /// <summary>
        /// Looks between host and runEnd for an explicit line-break token where the tokens before
        /// it, plus a hyphen, still fit the line. If one is found, it places those tokens, adds a
        /// "-" run and sets _next to the break token. Otherwise it returns false and places
        /// nothing.
        /// </summary>
        private bool TryInsertTransientHyphenBeforeRun(
            LineAccumulator accumulator,
            int host,
            int runEnd)
        {
            // The scan runs from the end backwards, so the latest break that fits is chosen.
            for (var index = runEnd - 1; index > host; index--)
            {
                if (_leafTokens[index] is not StyledTextToken breakRun ||
                    !breakRun.IsExplicitLineBreak)
                {
                    continue;
                }

                // The hyphen takes the style of the token just before the break, which must be a
                // StyledTextToken.
                var appendedRun = (StyledTextToken)_leafTokens[index - 1];
                var hyphenWidth = _context.MeasureText(
                    "-",
                    appendedRun.Properties,
                    appendedRun.Font,
                    appendedRun.BaselineStep);
                var prefixWidth = 0.0;
                for (var prefixIndex = host; prefixIndex < index; prefixIndex++)
                {
                    prefixWidth += ((StyledTextToken)_leafTokens[prefixIndex]).Width;
                }

                // Prefix tokens are placed only once this check passes, so a rejected break adds
                // nothing to the accumulator.
                if (!accumulator.CanAccept(prefixWidth + hyphenWidth))
                {
                    continue;
                }

                for (var prefixIndex = host; prefixIndex < index; prefixIndex++)
                {
                    PlaceToken(accumulator, _leafTokens[prefixIndex]);
                }

                accumulator.Add(
                    "-",
                    hyphenWidth,
                    appendedRun.Properties,
                    appendedRun.Metrics,
                    appendedRun.Font,
                    appendedRun.FontSize,
                    null,
                    null,
                    appendedRun.BaselineStep,
                    appendedRun.ExpectsMarkdownWeightFallback,
                    false,
                    false);
                _next = index;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Forwards a text token with all its fields, inline objects by model type, and note
        /// references with their text, width and properties.
        /// </summary>
        private static void PlaceToken(LineAccumulator accumulator, LineToken token)
        {
            if (token is StyledTextToken text)
            {
                accumulator.Add(
                    text.Text,
                    text.Width,
                    text.Properties,
                    text.Metrics,
                    text.Font,
                    text.FontSize,
                    text.LeadingZeroWidthBreaks,
                    text.TrailingZeroWidthBreaks,
                    text.BaselineStep,
                    text.ExpectsMarkdownWeightFallback,
                    text.IsWholeMarkdownRun,
                    text.IsAuthoredTrackedTab);
                return;
            }

            switch (token)
            {
                case InlineObjectToken { Model: ImageRunModel image }:
                    accumulator.Add(image);
                    break;
                case InlineObjectToken { Model: InlineTextBoxModel textBox }:
                    accumulator.Add(textBox);
                    break;
                case InlineObjectToken { Model: InlineShapeModel shape }:
                    accumulator.Add(shape);
                    break;
                case InlineObjectToken { Model: HorizontalRuleModel rule }:
                    accumulator.Add(rule);
                    break;
                case NoteReferenceToken reference:
                    accumulator.AddNoteReference(
                        reference.Text,
                        reference.Width,
                        reference.Properties);
                    break;
                // Any other token type, or an inline object with another model, is rejected with
                // an exception.
                default:
                    throw new InvalidOperationException(
                        $"Token {token.GetType().Name} is not placeable.");
            }
        }
    }
}
