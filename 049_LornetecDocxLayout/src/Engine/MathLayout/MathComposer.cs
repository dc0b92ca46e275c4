/*
 * Turns a tree of math nodes into one em-relative fragment of placed glyphs and rules. The
 * constructor resolves the math font once and builds helper composers that share one metrics
 * object and one run composer. ComposeZone sets the run composer's base size before any
 * composition, and every `EmAt` call depends on that size. `Compose` dispatches each node by type,
 * and composite nodes recurse into their arguments with an adjusted style. The stacker, fence and
 * decoration helpers then do the geometry, while sequences go through `ComposeRow`, which
 * classifies atoms so inter-atom spacing can be applied.
 */
using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Model;
using HarfBuzzSharp;

namespace Lornetec.Docx.Layout.Engine.MathLayout;

/// <summary>
/// Composes a shaped math expression tree into positioned glyphs and rules, em relative.
/// </summary>
internal sealed class MathComposer
{
    /// <summary>
    /// Metrics of the resolved math typeface, handed to every helper so all of them measure against
    /// the same MATH constants or fallbacks.
    /// </summary>
    private readonly MathFontMetrics _metrics;
    private readonly MathGlyphComposer _glyphs;
    private readonly MathStacker _stacker;
    /// <summary>
    /// Besides composing runs, this supplies `EmAt` (the em size for a style level) and
    /// `StructuralRun`, which the composites below rely on.
    /// </summary>
    private readonly MathRunComposer _runs;
    private readonly MathFenceComposer _fences;
    private readonly MathDecorationComposer _decorations;
    /// <summary>
    /// Caller-owned list, which is appended to rather than replaced.
    /// </summary>
    private readonly List<Diagnostic> _diagnostics;
    private readonly MathProperties _doc;
    /// <summary>
    /// Per-instance flag, so the missing-table check below runs at most once for this composer.
    /// </summary>
    private bool _warnedNoMathTable;

    public MathComposer(IFontEnvironment fonts, MathProperties doc, List<Diagnostic> diagnostics)
    {
        _doc = doc;
        _diagnostics = diagnostics;
        // Only the regular face is resolved; its typeface drives metrics, glyph lookup and
        // decorations.
        var family = fonts.Resolve(doc.MathFont, bold: false, italic: false);
        _metrics = MathFontMetrics.Get(family.Typeface);
        _glyphs = new MathGlyphComposer(family.Typeface, _metrics);
        _stacker = new MathStacker(_metrics);
        _runs = new MathRunComposer(fonts, family.Typeface, _metrics, doc.MathFont);
        _fences = new MathFenceComposer(_metrics, _glyphs, _runs);
        _decorations = new MathDecorationComposer(_metrics, _glyphs, _runs, family.Typeface);
    }

    /// <summary>Lay out the top level nodes of a display zone or inline math.</summary>
    public MathFragment ComposeZone(IReadOnlyList<MathNode> nodes, double baseFontSize, bool display)
    {
        // Must come first, because each `EmAt` call during composition scales from this base size.
        _runs.SetBaseSize(baseFontSize);
        if (!_metrics.HasMathTable && !_warnedNoMathTable)
        {
            _warnedNoMathTable = true;
            string message = "Math font '" + _doc.MathFont
                + "' has no OpenType MATH table; math is laid out with heuristic metrics.";
            // Skips adding when an identical code and message is already present, so composers
            // sharing one list do not repeat the notice.
            if (!_diagnostics.Any(d => d.Code == "math-font-no-math-table" && d.Message == message))
                _diagnostics.Add(new Diagnostic("math-font-no-math-table", DiagnosticSeverity.Info,
                    message, "math"));
        }
        // The top level starts at style level 0 with the caller's display flag.
        return ComposeNodes(nodes, new MathStyle(0, display, false));
    }

    // ---------- nodes ----------

    private MathFragment ComposeNodes(IReadOnlyList<MathNode> nodes, MathStyle style)
    {
        // Keeps the fragment and drops the row's atom class.
        return ComposeRow(nodes, style).Frag;
    }

    /// <summary>Lay out a child sequence as one classified row, applying the TeX inter atom spacing.</summary>
    private MathAtom ComposeRow(IReadOnlyList<MathNode> nodes, MathStyle style)
    {
        // Atoms from all nodes are flattened into one list, so spacing is decided between
        // neighbours across the whole row.
        var atoms = new List<MathAtom>();
        foreach (var node in nodes)
            foreach (var atom in Atoms(node, style))
                atoms.Add(atom);
        // Passing the em size of the current level makes spacing scale with script size.
        return MathAtomList.ComposeRow(atoms, style.Level, _runs.EmAt(style.Level));
    }

    private IEnumerable<MathAtom> Atoms(MathNode node, MathStyle style)
    {
        // A run may be split into several segments, each with its own class, so one run can yield
        // several atoms. Each segment is composed as a copy of the run with only `Text` replaced.
        if (node is MathRun run)
        {
            foreach (var (text, cls) in MathSpacing.SegmentRun(run))
                yield return new MathAtom(_runs.Compose(run with { Text = text }, style), cls);
            yield break;
        }
        // Every other node becomes a single atom classified from the node itself.
        yield return new MathAtom(Compose(node, style), MathSpacing.Classify(node));
    }

    /// <summary>
    /// A null argument gives an empty fragment, so optional parts can be passed straight in.
    /// </summary>
    private MathFragment ComposeArg(MathArgument? arg, MathStyle style)
        => arg is null ? MathFragment.Empty() : ComposeNodes(arg.Children, WithArgSize(arg, style));

    private MathAtom ArgAtom(MathArgument arg, MathStyle style)
        => ComposeRow(arg.Children, WithArgSize(arg, style));

    /// <summary>
    /// The level drops by `SizeDelta`, clamped at 0. For example, level 1 with delta 2 gives max(0,
    /// −1) = 0, and level 0 with delta −1 gives level 1.
    /// </summary>
    private static MathStyle WithArgSize(MathArgument arg, MathStyle style)
        => arg.SizeDelta == 0 ? style : style with { Level = Math.Max(0, style.Level - arg.SizeDelta) };

    /// <summary>
    /// Box, border box and group-char nodes compose only their base here. Unknown node types yield
    /// an empty fragment.
    /// </summary>
    private MathFragment Compose(MathNode node, MathStyle style) => node switch
    {
        MathRun run => _runs.Compose(run, style),
        MathFraction f => ComposeFraction(f, style),
        MathScriptNode s => ComposeScript(s, style),
        MathRadical r => ComposeRadical(r, style),
        MathNary n => ComposeNary(n, style),
        MathDelimiter d => ComposeDelimiter(d, style),
        MathFunction f => ComposeFunction(f, style),
        MathAccent a => ComposeAccent(a, style),
        MathBar b => ComposeBar(b, style),
        MathLimit l => ComposeLimit(l, style),
        MathBox b => ComposeArg(b.Base, style),
        MathPhantom p => ComposePhantom(p, style),
        MathBorderBox b => ComposeArg(b.Base, style),
        MathGroupChar g => ComposeArg(g.Base, style),
        MathMatrix m => ComposeMatrix(m, style),
        MathEqArray e => ComposeEqArray(e, style),
        _ => MathFragment.Empty(),
    };

    // ---------- composites ----------

    private MathFragment ComposeFraction(MathFraction f, MathStyle style)
    {
        // Skewed and linear fractions are set inline instead of being stacked.
        if (f.Type == FractionType.Skewed) return ComposeAsText(f, style, skewed: true);
        if (f.Type == FractionType.Linear) return ComposeAsText(f, style);

        // The numerator and denominator get their own styles from `style.Fraction`.
        var num = ComposeArg(f.Numerator, style.Fraction(true));
        var den = ComposeArg(f.Denominator, style.Fraction(false));
        double em = _runs.EmAt(style.Level);
        // The bar takes the colour of the numerator's first run, falling back to black.
        var barColor = RunColor(f.Numerator) ?? ColorRgb.Black;
        // `NoBar` keeps the stacked layout but passes false so no bar is drawn.
        return _stacker.ComposeStackedFraction(num, den, em, style.Display,
            f.Type != FractionType.NoBar, barColor);
    }

    /// <summary>
    /// Linear and skewed fractions: drawn inline with a solidus between numerator and
    /// denominator instead of a horizontal bar.
    /// </summary>
    private MathFragment ComposeAsText(MathFraction f, MathStyle style, bool skewed = false)
    {
        // Skewed fractions use U+2044 FRACTION SLASH, and linear fractions use an ASCII slash.
        string slash = skewed ? "⁄" : "/";
        var color = RunColor(f.Numerator) ?? ColorRgb.Black;
        var solidus = _runs.StructuralRun(slash, color, style);
        // The numerator children, the solidus and the denominator children are composed as one
        // row, so normal spacing applies around the slash.
        var nodes = new List<MathNode>(f.Numerator.Children.Count + f.Denominator.Children.Count + 1);
        nodes.AddRange(f.Numerator.Children);
        nodes.Add(solidus);
        nodes.AddRange(f.Denominator.Children);
        return ComposeNodes(nodes, style);
    }

    private MathFragment ComposeScript(MathScriptNode s, MathStyle style)
    {
        var bf = ComposeArg(s.Base, style);
        double em = _runs.EmAt(style.Level);
        // A missing script stays null, while an empty one is replaced by a strut.
        var sup = ComposeScriptArg(s.Sup, style.Sup());
        var sub = ComposeScriptArg(s.Sub, style.Sub());
        // Prescripts go through their own stacker path. Otherwise scripts attach after the base,
        // honouring the cramped flag.
        if (s.Kind == MathScriptKind.Pre)
            return _stacker.ComposePreScript(bf, sub, sup, em, style);
        return _stacker.AttachScripts(bf, sub, sup, em, style.Cramped);
    }

    /// <summary>An empty script argument still takes space so the attachment is not lost.</summary>
    private MathFragment? ComposeScriptArg(MathArgument? arg, MathStyle style)
    {
        if (arg == null) return null;
        var f = ComposeArg(arg, style);
        // For an empty script with em 12, the strut is 6 wide and 6 tall with no descent.
        if (f.Glyphs.Count == 0 && f.Rules.Count == 0 && f.Width == 0)
            return Strut(_runs.EmAt(style.Level));
        return f;
    }

    private static MathFragment Strut(double f) => new() { Width = f * 0.5, Ascent = f * 0.5, Descent = 0 };

    private MathFragment ComposeRadical(MathRadical r, MathStyle style)
    {
        // The radicand is composed cramped.
        var radicand = ComposeArg(r.Base, style.Cramp());
        double em = _runs.EmAt(style.Level);
        var color = RunColor(r.Base) ?? ColorRgb.Black;
        double ruleT = _metrics.Constant(OpenTypeMathConstant.RadicalRuleThickness, em);
        double gap = _metrics.Constant(
            style.Display ? OpenTypeMathConstant.RadicalDisplayStyleVerticalGap
                : OpenTypeMathConstant.RadicalVerticalGap, em);
        double extraAscender = _metrics.Constant(OpenTypeMathConstant.RadicalExtraAscender, em);

        // This is the height the sign must cover. For example, ascent 0.7, descent 0.2, gap 0.1
        // and rule 0.05 give 1.05.
        double need = radicand.Ascent + radicand.Descent + gap + ruleT;
        // U+221A SQUARE ROOT, stretched vertically to the needed height.
        ushort radixGlyph = _metrics.GlyphIndex(0x221A);
        var sign = _glyphs.ComposeStretchyVertical(radixGlyph, need, em, color);
        double signWidth = sign.Width;

        // The rule's y is the radicand top plus the gap plus the rule thickness. The sign is
        // shifted so its ascent meets that y, and `bottom` is the sign's lowest point. For
        // example, ruleY 0.85 with sign ascent 0.8 and descent 0.3 gives shift 0.05 and bottom
        // −0.25.
        double ruleY = radicand.Ascent + gap + ruleT;
        double shift = ruleY - sign.Ascent;
        double bottom = shift - sign.Descent;

        var frag = new MathFragment();
        double leftUsed = 0;
        var degree = r.Degree;
        if (degree is not null && !r.HideDegree)
        {
            // The degree is set at most two levels smaller (capped at level 2) and never in
            // display style.
            var deg = ComposeArg(degree, new MathStyle(Math.Min(style.Level + 2, 2), false, true));
            double kbp = _metrics.Percent(OpenTypeMathConstant.RadicalDegreeBottomRaisePercent);
            // The degree's bottom is raised from the sign bottom by a percentage of the sign's
            // height up to the rule. For example, bottom −0.25, ruleY 0.85 and 60% give 0.41, plus
            // the degree's descent.
            double degY = bottom + kbp * (ruleY - bottom) + deg.Descent;
            // The kerns are clamped, so the degree and the sign cannot start left of the origin.
            double kern = Math.Max(0, _metrics.Constant(OpenTypeMathConstant.RadicalKernBeforeDegree, em));
            frag.Place(deg, kern, degY);
            leftUsed = Math.Max(0,
                kern + deg.Width + _metrics.Constant(OpenTypeMathConstant.RadicalKernAfterDegree, em));
        }
        frag.Place(sign, leftUsed, shift);
        frag.Place(radicand, leftUsed + signWidth, 0);
        // The overbar starts right after the sign and spans exactly the radicand's width.
        frag.Rules.Add(new MathRule(leftUsed + signWidth, ruleY, radicand.Width, ruleT, color, true));
        frag.Width = leftUsed + signWidth + radicand.Width;
        // The ascent reaches at least the rule plus the extra ascender.
        frag.Ascent = Math.Max(frag.Ascent, ruleY + extraAscender);
        // The descent covers both the radicand and the sign's bottom, for example 0.25 when bottom
        // is −0.25.
        frag.Descent = Math.Max(frag.Descent, Math.Max(radicand.Descent, -bottom));
        return frag;
    }

    private MathFragment ComposeNary(MathNary n, MathStyle style)
    {
        double em = _runs.EmAt(style.Level);
        var color = RunColor(n.Base) ?? ColorRgb.Black;
        // An empty operator defaults to U+222B INTEGRAL; otherwise the operator's first scalar is
        // used.
        int scalar = string.IsNullOrEmpty(n.Operator) ? 0x222B : MathText.FirstScalar(n.Operator);
        // A glyph index of 0 means the font lacks the glyph, and the operator text is then set as
        // a run.
        ushort glyph = _metrics.GlyphIndex(scalar);

        var baseF = ComposeArg(n.Base, style);
        MathFragment op;
        double opCenter; // vertical shift that centres the operator on the math axis
        if (style.Display && glyph != 0)
        {
            double axis = _metrics.Constant(OpenTypeMathConstant.AxisHeight, em);
            double minSize = _metrics.Constant(OpenTypeMathConstant.DisplayOperatorMinHeight, em);
            // With `Grow`, the target is twice the base's larger reach from the axis. For example,
            // axis 0.25 with ascent 1.0 and descent 0.5 gives 2·max(0.75, 0.75) = 1.5, and it is
            // never below the display minimum.
            double target = n.Grow ? Math.Max(minSize, 2 * Math.Max(baseF.Ascent - axis, baseF.Descent + axis))
                : minSize;
            var big = _glyphs.ComposeStretchyVertical(glyph, target, em, color);
            // This moves the glyph's vertical centre onto the axis. For example, ascent 1.0 and
            // descent 0.5 give a centre of 0.25, so with axis 0.25 the shift is 0.
            opCenter = axis - (big.Ascent - big.Descent) / 2;
            op = new MathFragment();
            op.Place(big, 0, opCenter);
            op.Width = big.Width;
        }
        else
        {
            op = glyph == 0
                ? Compose(_runs.StructuralRun(n.Operator, color, style), style)
                : _glyphs.ComposeGlyph(glyph, em, color);
            opCenter = 0;
        }

        // A hidden or absent limit becomes null, so no space is reserved for it.
        var sub = n.HideSub || n.Sub is null ? null : ComposeArg(n.Sub, style.Sub());
        var sup = n.HideSup || n.Sup is null ? null : ComposeArg(n.Sup, style.Sup());
        // Scalars in U+222B–U+2233 and U+2A0C–U+2A1C count as integrals. They take the document's
        // integral limit setting unless the node sets `Limits`.
        bool integral = scalar is >= 0x222B and <= 0x2233 or >= 0x2A0C and <= 0x2A1C;
        var loc = n.Limits ?? (integral ? _doc.IntegralLimit : _doc.NaryLimit);
        // Inline math always attaches limits as scripts.
        if (!style.Display) loc = LimitLocation.SubSup;

        // Limits are stacked only when at least one exists. Otherwise scripts are attached, even
        // when both are null.
        MathFragment scripts = loc == LimitLocation.UnderOver && (sub != null || sup != null)
            ? _stacker.StackLimits(op, sub, sup, em)
            : _stacker.AttachScripts(op, sub, sup, em, style.Cramped);

        var frag = new MathFragment();
        frag.Place(scripts, 0, 0);
        // The operand follows the operator block and supplies the italic correction.
        frag.Place(baseF, scripts.Width, 0);
        frag.Width = scripts.Width + baseF.Width;
        frag.ItalicCorrection = baseF.ItalicCorrection;
        return frag;
    }

    private MathFragment ComposeDelimiter(MathDelimiter d, MathStyle style)
    {
        // The colour comes from the first argument's first run.
        var color = RunColor(d.Arguments.Count > 0 ? d.Arguments[0] : null) ?? ColorRgb.Black;
        MathFragment inner;
        if (d.Arguments.Count == 0)
            inner = MathFragment.Empty();
        else if (d.Arguments.Count == 1)
            inner = ComposeArg(d.Arguments[0], style);
        else
        {
            // Arguments are joined as atoms with the separator between each pair (but not before
            // the first), so spacing applies around separators.
            var atoms = new List<MathAtom>();
            for (int i = 0; i < d.Arguments.Count; i++)
            {
                if (i > 0 && !string.IsNullOrEmpty(d.Separator))
                    atoms.AddRange(Atoms(_runs.StructuralRun(d.Separator, color, style), style));
                atoms.Add(ArgAtom(d.Arguments[i], style));
            }
            inner = MathAtomList.Compose(atoms, style.Level, _runs.EmAt(style.Level));
        }
        // The fences are sized around the composed inner content.
        return _fences.Enclose(d, inner, color, style);
    }

    private MathFragment ComposeFunction(MathFunction f, MathStyle style)
    {
        var name = ComposeArg(f.Name, style);
        var arg = ComposeArg(f.Base, style);
        double em = _runs.EmAt(style.Level);
        // The gap is the operator-to-ordinary spacing at this level, placed between the name and
        // its argument.
        double gap = MathSpacing.Space(MathAtomClass.Operator, MathAtomClass.Ordinary, style.Level, em);
        var frag = new MathFragment();
        frag.Place(name, 0, 0);
        frag.Place(arg, name.Width + gap, 0);
        frag.Width = name.Width + gap + arg.Width;
        frag.ItalicCorrection = arg.ItalicCorrection;
        return frag;
    }

    private MathFragment ComposeAccent(MathAccent a, MathStyle style)
    {
        // The accent base is cramped.
        var baseF = ComposeArg(a.Base, style.Cramp());
        var color = RunColor(a.Base) ?? ColorRgb.Black;
        return _decorations.Accent(a, baseF, color, style);
    }

    private MathFragment ComposeBar(MathBar b, MathStyle style)
    {
        // An under-bar keeps the base's style, while an over-bar cramps it.
        var baseF = ComposeArg(b.Base, b.Under ? style : style.Cramp());
        var color = RunColor(b.Base) ?? ColorRgb.Black;
        return _decorations.Bar(b, baseF, color, style);
    }

    private MathFragment ComposeLimit(MathLimit l, MathStyle style)
    {
        var baseF = ComposeArg(l.Base, style);
        double em = _runs.EmAt(style.Level);
        // The limit uses subscript style and goes above the base when `Upper` is set, otherwise
        // below.
        var limit = ComposeArg(l.Limit, style.Sub());
        return _stacker.StackLimits(baseF, l.Upper ? null : limit, l.Upper ? limit : null, em);
    }

    private MathFragment ComposePhantom(MathPhantom p, MathStyle style)
    {
        var f = ComposeArg(p.Base, style);
        // A hidden phantom loses its glyphs and rules but keeps its metrics.
        if (!p.Show)
        {
            f.Glyphs.Clear();
            f.Rules.Clear();
        }
        // Each zero flag collapses one dimension independently of the others.
        if (p.ZeroWidth) f.Width = 0;
        if (p.ZeroAscent) f.Ascent = 0;
        if (p.ZeroDescent) f.Descent = 0;
        return f;
    }

    private MathFragment ComposeMatrix(MathMatrix m, MathStyle style)
    {
        double em = _runs.EmAt(style.Level);
        // Each cell is composed as a row in the matrix's own style.
        var rows = m.Rows.Select(row => row.Select(cell => ComposeNodes(cell.Children, style)).ToList())
            .ToList();
        // The column count is the longest row's length, and shorter rows are padded with empty
        // cells below.
        int cols = rows.Count == 0 ? 0 : rows.Max(r => r.Count);
        if (cols == 0) return MathFragment.Empty();

        var colW = new double[cols];
        foreach (var row in rows)
            for (int c = 0; c < row.Count; c++)
                colW[c] = Math.Max(colW[c], row[c].Width);
        // A positive `ColumnGap` is scaled by em/18; otherwise the gap is half an em. For example,
        // em 12 with gap 6 gives 4.
        double gap = (m.ColumnGap is { } cg && cg > 0) ? cg * em / 18.0 : em * 0.5;

        var gridRows = new List<MathFragment>(rows.Count);
        foreach (var row in rows)
        {
            var rf = new MathFragment();
            double x = 0;
            for (int c = 0; c < cols; c++)
            {
                var cell = c < row.Count ? row[c] : MathFragment.Empty();
                // Each cell is centred horizontally within its column's widest width.
                rf.Place(cell, x + (colW[c] - cell.Width) / 2, 0);
                x += colW[c];
                // Gaps go only between columns, so the row width is the sum of the column widths
                // plus (cols − 1) gaps.
                if (c < cols - 1) x += gap;
            }
            rf.Width = x;
            gridRows.Add(rf);
        }
        // Rows are stacked vertically using the matrix's row spacing.
        return _stacker.StackRows(gridRows, em, m.RowSpacing);
    }

    private MathFragment ComposeEqArray(MathEqArray e, MathStyle style)
    {
        double em = _runs.EmAt(style.Level);
        var rows = e.Rows.Select(row => ComposeArg(row, style)).ToList();
        // Each equation row is composed as an argument and stacked with the array's row spacing.
        return _stacker.StackRows(rows, em, e.RowSpacing);
    }

    private ColorRgb? RunColor(MathArgument? arg)
    {
        if (arg == null) return null;
        // Only direct children are searched. The first run's colour wins, and null results when
        // there is no run.
        foreach (var n in arg.Children)
            if (n is MathRun run) return run.Properties.Color;
        return null;
    }
}
