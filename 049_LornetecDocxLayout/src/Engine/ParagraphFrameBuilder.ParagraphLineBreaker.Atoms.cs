/*
 * Prepares a paragraph's atom sequence for line breaking and provides the helpers the line-fitting
 * loop calls. AddInlinePiece splits run text by script slot, then by font coverage, then into wrap
 * units, and appends a measured TextPiece for each unit. AutoSpaceEastAsian then edits that list
 * in place: it rewidths spaces and inserts synthetic spaces where Latin or digit text meets
 * east-Asian text. The instance helpers share the breaker's `_atoms`, `_pos`, `_carry` and wrap
 * flags, plus a `ParagraphLineState` passed by ref. Through that state they try the next available
 * line width, keep unfinished lines as fallbacks, and decide when an atom forces a wrap.
 */
using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Text;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Engine;

internal static partial class ParagraphFrameBuilder
{
    internal sealed partial class ParagraphLineBreaker
    {
        /// <summary>
        /// Edits `seq` in place in three ordered passes: optional balancing of east-Asian space
        /// widths, half-em widths for space runs next to east-Asian text, then insertion of
        /// synthetic spaces at script boundaries.
        /// </summary>
        private static void AutoSpaceEastAsian(
            List<Atom> seq,
            Lornetec.Docx.Layout.Model.ParagraphProperties para,
            LayoutContext ctx)
        {
            // Nothing is changed unless the context reports an east-Asian default font face.
            if (!ctx.EastAsianDefaultFontFace) return;

            if (ctx.Compatibility.BalanceSingleByteDoubleByteWidth)
                AdjustEastAsianTextWidth(seq);

            // The later passes only run if some piece came from the east-Asian slot, since
            // AddInlinePiece sets EmitLangTag only there.
            bool anyEastAsian = false;
            foreach (var atom in seq)
                if (atom is TextPiece tp && tp.EmitLangTag) { anyEastAsian = true; break; }
            if (!anyEastAsian) return;

            bool balanced = ctx.Compatibility.BalanceSingleByteDoubleByteWidth;
            if (balanced)
            {
                // Whitespace runs touching east-Asian text become half an em per space.
                for (int i = 0; i < seq.Count; i++)
                {
                    // A run is a whitespace piece plus any following whitespace or zero-advance
                    // atoms, so a zero-advance marker between two spaces does not split the run.
                    if (seq[i] is not TextPiece { IsWhitespace: true }) continue;
                    int runStart = i;
                    int runEnd = i;
                    while (runEnd + 1 < seq.Count && seq[runEnd + 1] is { } next
                        && ((next is TextPiece nt && nt.IsWhitespace) || next.Class == AtomClass.ZeroAdvance))
                        runEnd++;

                    // The piece before the run is tested at its last scalar and the piece after at
                    // its first. Either side being east-Asian is enough.
                    if (BoundaryClass(AdjacentText(seq, runStart - 1, -1), true) == EastAsianScriptClass.EastAsian
                        || BoundaryClass(AdjacentText(seq, runEnd + 1, 1), false) == EastAsianScriptClass.EastAsian)
                    {
                        // Only pieces made purely of U+0020 change; tabs and other whitespace keep
                        // their measured advance. For example, two spaces at a 10-point size
                        // become 2 × 0.5 × 10 = 10.
                        for (int k = runStart; k <= runEnd; k++)
                            if (seq[k] is TextPiece sp && sp.IsWhitespace && IsAllSpaces(sp.Text))
                                seq[k] = sp with { Advance = sp.Text.Length * 0.5 * sp.Props.FontSize, AutoSpaceAdvance = true };
                    }
                    // Jumps to the run's end so the loop's increment resumes after it and no run
                    // is processed twice.
                    i = runEnd;
                }
            }

            // Latin/digit <-> east-Asian boundaries get a synthetic space.
            TextPiece? prev = null;
            // `prev` is the last non-whitespace text piece. Whitespace or any other
            // non-zero-advance atom clears it, so a space is inserted only between text pieces
            // that touch directly, with zero-advance atoms ignored in between.
            for (int i = 0; i < seq.Count; i++)
            {
                var atom = seq[i];
                if (atom is not TextPiece cur)
                {
                    if (atom is not null && atom.Class == AtomClass.ZeroAdvance) continue;
                    prev = null;
                    continue;
                }
                if (cur.IsWhitespace) { prev = null; continue; }
                if (cur.Class == AtomClass.ZeroAdvance) continue;

                var prevClass = BoundaryClass(prev, true);
                if (prev is not null)
                {
                    // A digit boundary is governed by the paragraph's digit setting and a Latin
                    // boundary by its Latin setting; a null kind inserts nothing.
                    bool? digits = AutoSpaceKind(prevClass, BoundaryClass(cur, false));
                    if (digits.HasValue && (digits.Value ? para.AutoSpaceEastAsianDigits : para.AutoSpaceEastAsianLatin))
                    {
                        // When `prev` came from the east-Asian slot but ends in a non-east-Asian
                        // character, the width is based on the run's own font family rather than
                        // the piece's resolved font.
                        SKTypeface typeface = prev.EmitLangTag && prev.EmitLangTagFontFamily is { } family
                            && prevClass != EastAsianScriptClass.EastAsian
                            ? ctx.Fonts.Resolve(family, prev.Props.Bold, prev.Props.Italic).Typeface
                            : prev.Font.Typeface;
                        // In balanced mode the gap is a quarter em, e.g. 0.25 × 12 = 3 at 12
                        // points. Otherwise it is half the typeface's average character width in
                        // ems, scaled by the font size.
                        double width = (balanced ? 0.25 : FontClassification.AverageCharWidthEm(typeface) / 2d)
                            * prev.Props.FontSize;
                        // The synthetic piece is whitespace that allows a break before it. It
                        // copies prev's properties, metrics, font, tag and NoBreak, and is
                        // inserted just before `cur`.
                        seq.Insert(i, new TextPiece(
                            " ", width, prev.Props, prev.Metrics, true, prev.Font, prev.FontSize, true,
                            FontTag: prev.FontTag, NoBreak: prev.NoBreak, AutoSpaceAdvance: true));
                        // Skips over `cur`, which now sits one index later, so it is not visited
                        // twice.
                        i++;
                    }
                }
                prev = cur;
            }
        }

        // Script class of the piece's last (atEnd) or first scalar.
        private static EastAsianScriptClass BoundaryClass(TextPiece? piece, bool atEnd = true)
        {
            // Null or empty pieces have no boundary class, so no auto space can form beside them.
            if (piece is null || piece.Text.Length == 0) return EastAsianScriptClass.None;
            string text = piece.Text;
            // For the end position, a trailing low surrogate moves the index back one so the full
            // surrogate pair is decoded.
            int at = !atEnd
                ? 0
                : char.IsLowSurrogate(text[^1]) && text.Length >= 2 ? text.Length - 2 : text.Length - 1;
            int cp = SurrogateScalar.DecodeAt(text, at).Scalar;
            // Rune's constructor throws on surrogate code points, so an unpaired surrogate is
            // returned as None first.
            if (cp >= 0xD800 && cp <= 0xDFFF) return EastAsianScriptClass.None;
            var rune = new System.Text.Rune(cp);
            bool letter = System.Text.Rune.IsLetter(rune);
            bool digit = System.Text.Rune.IsDigit(rune);
            // Punctuation, symbols and other non-letter, non-digit scalars never trigger auto
            // spacing.
            if (!letter && !digit) return EastAsianScriptClass.None;
            // The east-Asian test runs before the digit test, so any digit that counts as
            // east-Asian is classed EastAsian, not Numeric.
            if (EastAsianScript.IsEastAsian(cp)) return EastAsianScriptClass.EastAsian;
            return digit ? EastAsianScriptClass.Numeric : EastAsianScriptClass.Alpha;
        }

        // true: digit boundary, false: Latin boundary, null: no auto space.
        private static bool? AutoSpaceKind(EastAsianScriptClass before, EastAsianScriptClass after)
            => (before, after) switch
            {
                (EastAsianScriptClass.EastAsian, EastAsianScriptClass.Alpha) => false,
                (EastAsianScriptClass.Alpha, EastAsianScriptClass.EastAsian) => false,
                (EastAsianScriptClass.EastAsian, EastAsianScriptClass.Numeric) => true,
                (EastAsianScriptClass.Numeric, EastAsianScriptClass.EastAsian) => true,
                _ => null,
            };

        /// <summary>
        /// Uses the same run grouping as the balanced pass in AutoSpaceEastAsian, but picks spaces
        /// by their font's east-Asian classification rather than by neighbouring text.
        /// </summary>
        private static void AdjustEastAsianTextWidth(List<Atom> seq)
        {
            for (int i = 0; i < seq.Count; i++)
            {
                if (seq[i] is not TextPiece { IsWhitespace: true }) continue;
                int runStart = i;
                int runEnd = i;
                while (runEnd + 1 < seq.Count && seq[runEnd + 1] is { } next
                    && ((next is TextPiece nt && nt.IsWhitespace) || next.Class == AtomClass.ZeroAdvance))
                    runEnd++;

                // `singleSpace` ends true only when the whole run holds exactly one character and
                // that piece is a plain space.
                int length = 0;
                bool singleSpace = false;
                for (int k = runStart; k <= runEnd; k++)
                    if (seq[k] is TextPiece sp && sp.IsWhitespace)
                    {
                        length += sp.Text.Length;
                        singleSpace = length == 1 && sp.Text == " ";
                    }

                // A single space between two text pieces keeps its width.
                bool betweenText = singleSpace
                    && AdjacentText(seq, runStart - 1, -1) is not null
                    && AdjacentText(seq, runEnd + 1, 1) is not null;
                // Every other run has its all-space pieces in an east-Asian typeface set to half
                // an em each, e.g. three spaces at 12 points become 18.
                if (!betweenText)
                {
                    for (int k = runStart; k <= runEnd; k++)
                        if (seq[k] is TextPiece sp && sp.IsWhitespace && IsAllSpaces(sp.Text)
                            && FontClassification.IsEastAsian(sp.Font.Typeface))
                            seq[k] = sp with { Advance = sp.Text.Length * 0.5 * sp.Props.FontSize, AutoSpaceAdvance = true };
                }
                i = runEnd;
            }
        }

        // Nearest non-whitespace text piece walking by step, skipping zero-advance atoms.
        private static TextPiece? AdjacentText(List<Atom> seq, int start, int step)
        {
            // Walking off either end of the list returns null.
            for (int j = start; j >= 0 && j < seq.Count; j += step)
            {
                var atom = seq[j];
                if (atom is TextPiece tp)
                {
                    // Whitespace pieces are passed over so the search reaches real text.
                    if (tp.IsWhitespace || atom.Class == AtomClass.ZeroAdvance) continue;
                    return tp;
                }
                if (atom is not null && atom.Class == AtomClass.ZeroAdvance) continue;
                // Any atom that is neither text nor zero-advance, such as an inline object, stops
                // the search with null.
                return null;
            }
            return null;
        }

        private static bool IsAllSpaces(string text)
        {
            foreach (char c in text)
                if (c != ' ') return false;
            // An empty string is not counted as all spaces.
            return text.Length > 0;
        }

        /// <summary>
        /// Symbol-font pieces never offer a break after a dash.
        /// </summary>
        private static bool EndsWithBreakableDash(TextPiece piece, bool eastAsian)
            => !piece.SymbolFont && piece.Text.Length > 0
                && TextTokenizer.IsBreakAfterDash(piece.Text[^1], eastAsian);

        /// <summary>
        /// Reports whether a break may fall between two strings: never if either is empty or
        /// punctuation forbids it, otherwise when either adjacent scalar is east-Asian.
        /// </summary>
        internal static bool IsEastAsianBoundary(string before, string after)
        {
            if (before.Length == 0 || after.Length == 0) return false;
            int at = char.IsLowSurrogate(before[^1]) && before.Length >= 2 ? before.Length - 2 : before.Length - 1;
            int prev = SurrogateScalar.DecodeAt(before, at).Scalar;
            int next = SurrogateScalar.DecodeAt(after, 0).Scalar;
            // Never separate closing/opening punctuation from its neighbour.
            if (EastAsianScript.IsNonEnder(prev) || EastAsianScript.IsNonStarter(next))
                return false;
            return EastAsianScript.IsEastAsian(prev) || EastAsianScript.IsEastAsian(next);
        }

        /// <summary>
        /// Symbol text is resolved first, so segmentation, coverage and measurement all see the
        /// resolved text.
        /// </summary>
        private static void AddInlinePiece(List<Atom> atoms, string text, Lornetec.Docx.Layout.Model.RunProperties props, double fontSize, LayoutContext ctx, byte fontTag = 0, bool symbolFont = false, bool noBreak = false, bool emitAsIs = false)
        {
            if (symbolFont)
                text = SymbolMarkerText.Resolve(text, props, ctx.Fonts);
            foreach (ScriptRunSegmenter.Segment seg in ScriptRunSegmenter.Segments(
                text, props.FontHint, props.Rtl, props.RealEastAsianFontFamily is not null))
            {
                var segProps = ScriptRunSegmenter.ApplySlot(props, seg.Slot);
                ResolvedFont? symResolved = null;
                if (symbolFont)
                {
                    // The probed font is kept for symbol text when it is symbol-encoded or when
                    // its family differs from the requested one.
                    var probe = ctx.Fonts.Resolve(segProps.FontFamily, segProps.Bold, segProps.Italic);
                    if (probe is not null
                        && (SymbolFallbackChain.IsSymbolEncoded(probe.Typeface)
                            || !string.Equals(probe.Typeface.FamilyName, segProps.FontFamily, StringComparison.OrdinalIgnoreCase)))
                        symResolved = probe;
                }
                foreach (var (runStart, runLength, f) in FontCoverageRuns.Resolve(
                    ctx.Fonts, text, seg.Start, seg.Length,
                    segProps.FontFamily, segProps.Bold, segProps.Italic))
                {
                    // For symbol text, coverage runs that resolve to a different typeface are
                    // forced back to the probed font, so all of the segment uses one face.
                    ResolvedFont fk = symResolved is not null && !ReferenceEquals(f.Typeface, symResolved.Typeface)
                        ? symResolved
                        : f;
                    // Line metrics are derived per resolved font, so pieces that fall back to
                    // another font carry that font's ascent and descent.
                    var atomMetrics = ParagraphFrameBuilder.AdjustLineMetrics(ctx.MetricsFor(fk.Typeface, fontSize), fk, segProps);
                    string runText = text.Substring(runStart, runLength);
                    // East-Asia slot pieces get EmitLangTag and the run's original font family,
                    // not the slot's. AutoSpaceEastAsian later relies on both.
                    bool asianEmitSlot = seg.Slot == ScriptRunSegmenter.Slot.EastAsia;
                    foreach (var unit in TextTokenizer.WrapUnits(
                        runText, asianEmitSlot,
                        ctx.Compatibility.UnicodeDashLineBreaks,
                        ctx.Compatibility.NbspGluesAdjacentSpaces))
                        atoms.Add(new TextPiece(
                            unit.Text,
                            ctx.MeasureText(unit.Text, segProps, fk, fontTag),
                            segProps, atomMetrics, unit.IsWhitespace, fk, fontSize,
                            unit.BreakBefore, FontTag: fontTag, NoBreak: noBreak,
                            SymbolFont: symbolFont,
                            EmitAsIs: emitAsIs,
                            EmitLangTag: asianEmitSlot,
                            EmitLangTagFontFamily: asianEmitSlot ? props.FontFamily : null));
                }
            }
        }

        /// <summary>
        /// True while a later entry in the width list remains.
        /// </summary>
        private bool CanAdvanceWidth(ref ParagraphLineState state)
            => state.WidthIndex < state.Widths.Count - 1;

        // Moves to the next available width, keeping the unfinished line as a fallback.
        private void AdvanceWidth(ref ParagraphLineState state)
        {
            // The unfinished line is kept as a fallback only when non-empty, and the list is
            // created on first use.
            LineLayout line = state.Line.Finish(true, true);
            if (IsNonEmptyLine(line))
                (state.WrapFallbackLines ??= new List<LineLayout>()).Add(line);
            state.WidthIndex++;
            // Later atoms are laid out on a fresh builder at the next width; WidthChanged records
            // that the switch happened.
            state.Line = CreateLineBuilder(in state.Band, state.Widths[state.WidthIndex]);
            state.WidthChanged = true;
        }

        private bool HasPendingContent(ref ParagraphLineState state)
            => state.Line.HasContent() || state.WrapFallbackLines is { Count: > 0 };

        /// <summary>
        /// Any fallback lines gathered by AdvanceWidth are prepended to the finished line.
        /// </summary>
        private LineLayout FinishLine(LineLayout line, ref ParagraphLineState state)
            => PrependFallbackLines(state.WrapFallbackLines, line);

        /// <summary>
        /// Skips zero-advance, whitespace and tab atoms. It returns true at the first
        /// inline-content atom and false at any other class or at the end.
        /// </summary>
        private bool HasInlineContentAhead(int from, ref ParagraphLineState state)
        {
            for (int i = from; i < _atoms.Count; i++)
            {
                switch (_atoms[i].Class)
                {
                    case AtomClass.ZeroAdvance:
                    case AtomClass.Whitespace:
                    case AtomClass.TabStop:
                        break;
                    case AtomClass.InlineContent:
                        return true;
                    default:
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike HasInlineContentAhead, whitespace here counts as text, and only zero-advance and
        /// tab atoms are skipped.
        /// </summary>
        private bool HasTextAhead(int from, ref ParagraphLineState state)
        {
            for (int i = from; i < _atoms.Count; i++)
            {
                switch (_atoms[i].Class)
                {
                    case AtomClass.ZeroAdvance:
                    case AtomClass.TabStop:
                        break;
                    case AtomClass.Whitespace:
                    case AtomClass.InlineContent:
                        return true;
                    default:
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Starts after `index` and skips only zero-advance and whitespace atoms, so a tab stop
        /// ends the search with false.
        /// </summary>
        private bool HasInlineContentAfter(int index, ref ParagraphLineState state)
        {
            for (int i = index + 1; i < _atoms.Count; i++)
            {
                var cls = _atoms[i].Class;
                if (cls is AtomClass.ZeroAdvance or AtomClass.Whitespace) continue;
                return cls == AtomClass.InlineContent;
            }
            return false;
        }

        /// <summary>
        /// Applies only under the compatibility flag, right after an inline glyph that has a font,
        /// with the pen still at line start; the font's null glyph then decides.
        /// </summary>
        private bool PositionalTabTakesNullGlyphAdvance(int index, ref ParagraphLineState state)
        {
            if (_ctx.Compatibility.AtPenPositionalTabTakesNullGlyphAdvance && index > 0
                && _atoms[index - 1] is InlineGlyph glyph
                && glyph.Font is { } font
                && state.Line.IsAtPenStart())
                return FontCoverage.NullGlyphHasAdvance(font.Typeface);
            return false;
        }

        /// <summary>
        /// Returns zero unless the next atom is non-whitespace text, in which case it measures the
        /// word starting there.
        /// </summary>
        private double NextWordWidth(int index, ref ParagraphLineState state)
        {
            if (index + 1 < _atoms.Count && _atoms[index + 1] is TextPiece next && !next.IsWhitespace)
                return MeasureWordFrom(index + 1).Item1;
            return 0d;
        }

        private static double AdvanceOf(Atom atom) => atom.Advance;

        // Places the atom on the current line; returns a finished line when it must wrap.
        private LineLayout? PlaceOrWrap(Atom atom, ref ParagraphLineState state)
        {
            // A horizontal rule takes whatever width remains on the line, so it never moves to
            // another width.
            bool isRule = atom is InlineObject obj && obj.Model is Lornetec.Docx.Layout.Model.HorizontalRuleModel;
            double width = isRule ? state.Line.AvailableWidth() : AdvanceOf(atom);
            // While the atom overflows a non-empty line, each remaining narrower or wider width is
            // tried in turn.
            while (!isRule && !state.Line.Fits(width) && !state.Line.IsEmpty() && CanAdvanceWidth(ref state))
                AdvanceWidth(ref state);

            // If it still overflows and there is pending content, the atom is carried to the next
            // line. `_pos` already steps past it because `_carry` holds it.
            if (!state.Line.Fits(width) && !state.Line.IsEmpty())
            {
                if (HasPendingContent(ref state))
                {
                    _carry = atom;
                    _pos++;
                    _consecutiveHyphenatedLines = 0;
                    _afterWrap = true;
                    return FinishLine(state.Line.Finish(true, true), ref state);
                }
                // With no pending content, a constrained band yields an overflow line. Otherwise,
                // as on an empty line, the atom is placed even though it does not fit.
                if (state.Band.Constrained)
                    return OverflowLine(in state.Band);
            }

            PlaceAtom(state.Line, atom);
            _pos++;
            // A rule ends its line at once when inline content follows it.
            if (isRule && HasInlineContentAhead(_pos, ref state))
            {
                _consecutiveHyphenatedLines = 0;
                _afterWrap = true;
                return FinishLine(state.Line.Finish(true, true), ref state);
            }
            return null;
        }

        /// <summary>
        /// Under east-Asian typography, only dashes that must stay whole allow a break after them.
        /// </summary>
        private static bool BreaksAfterDash(TextPiece prev, ref DashBreakScope scope)
        {
            if (!EndsWithBreakableDash(prev, scope.EastAsian))
                return false;
            if (!scope.EastAsianTypography)
                return true;
            return prev.Text.Length > 0 && TextTokenizer.IsEastAsianTypographyKeepWholeDash(prev.Text[^1]);
        }

        /// <summary>
        /// Creates the composer on first request and caches it in the scope, so later calls share
        /// one instance.
        /// </summary>
        internal static Lornetec.Docx.Layout.Engine.MathLayout.MathComposer MathComposer(ref MathScope scope)
            => scope.Composer ??= new Lornetec.Docx.Layout.Engine.MathLayout.MathComposer(
                scope.Context.Fonts, scope.Context.Document.Math, scope.Context.Diagnostics);

        internal static bool IsLowerOrWhiteSpace(char c)
            => char.IsLower(c) || char.IsWhiteSpace(c);

        private abstract partial record Atom
        {
            /// <summary>
            /// Each atom kind reports its class, which the lookahead helpers and the zero-advance
            /// skips above switch on.
            /// </summary>
            public abstract AtomClass Class { get; }
        }
    }
}
