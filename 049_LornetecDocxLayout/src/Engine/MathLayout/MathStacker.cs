namespace Lornetec.Docx.Layout.Engine.MathLayout;

using System.Collections.Generic;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Units;
using HarfBuzzSharp;

/// <summary>The stacking placements of fractions, scripts, limits and rows.</summary>
internal sealed class MathStacker
{
    /// <summary>The font metric source supplying every placement constant.</summary>
    private readonly MathFontMetrics Metrics;

    /// <summary>Initialises a new instance of the <see cref="MathStacker"/> class.</summary>
    /// <param name="metrics">The font metric source.</param>
    public MathStacker(MathFontMetrics metrics)
    {
        this.Metrics = metrics;
    }

    /// <summary>
    /// Pins a numerator above a denominator around the math axis, with a fraction rule
    /// (<c>numerator/denominator</c>) or without one (<c>numerator\atop denominator</c>).
    /// The constants are chosen by whether the enclosing style is display; the rule is centred
    /// on the axis in <paramref name="color"/>.
    /// </summary>
    /// <param name="num">The numerator.</param>
    /// <param name="den">The denominator.</param>
    /// <param name="em">The math size in points.</param>
    /// <param name="display">Whether the enclosing style is display.</param>
    /// <param name="hasRule">Whether the fraction carries a rule.</param>
    /// <param name="color">The rule paint resolved from the fraction's w:barPr.</param>
    /// <returns>The fraction's fragment: width, ascent and descent include the rule.</returns>
    public MathFragment ComposeStackedFraction(MathFragment num, MathFragment den, double em, bool display, bool hasRule, ColorRgb color)
    {
        double axis = this.Metrics.Constant(OpenTypeMathConstant.AxisHeight, em);
        double ruleThickness = hasRule ? this.Metrics.Constant(OpenTypeMathConstant.FractionRuleThickness, em) : 0d;

        // The numerator is raised to at least its shift above the baseline while keeping its
        // gap from the rule; without a rule the stack gap is split evenly between both parts.
        double numeratorShift;
        double denominatorShift;
        double numeratorGap;
        double denominatorGap;
        if (hasRule)
        {
            numeratorShift = this.Metrics.Constant(display ? OpenTypeMathConstant.FractionNumeratorDisplayStyleShiftUp : OpenTypeMathConstant.FractionNumeratorShiftUp, em);
            denominatorShift = this.Metrics.Constant(display ? OpenTypeMathConstant.FractionDenominatorDisplayStyleShiftDown : OpenTypeMathConstant.FractionDenominatorShiftDown, em);
            numeratorGap = this.Metrics.Constant(display ? OpenTypeMathConstant.FractionNumDisplayStyleGapMin : OpenTypeMathConstant.FractionNumeratorGapMin, em);
            denominatorGap = this.Metrics.Constant(display ? OpenTypeMathConstant.FractionDenomDisplayStyleGapMin : OpenTypeMathConstant.FractionDenominatorGapMin, em);
        }
        else
        {
            numeratorShift = this.Metrics.Constant(display ? OpenTypeMathConstant.StackTopDisplayStyleShiftUp : OpenTypeMathConstant.StackTopShiftUp, em);
            denominatorShift = this.Metrics.Constant(display ? OpenTypeMathConstant.StackBottomDisplayStyleShiftDown : OpenTypeMathConstant.StackBottomShiftDown, em);
            double stackGap = this.Metrics.Constant(display ? OpenTypeMathConstant.StackDisplayStyleGapMin : OpenTypeMathConstant.StackGapMin, em);
            numeratorGap = stackGap / 2d;
            denominatorGap = stackGap / 2d;
        }

        // The numerator baseline must sit high enough that its descent clears the rule's top by
        // the gap. For example, axis 3, rule 0.6, gap 0.8 and descent 2 raise the shift to at
        // least 6.1.
        numeratorShift = System.Math.Max(numeratorShift, axis + (ruleThickness / 2d) + numeratorGap + num.Descent);
        // Mirror of the numerator rule: the denominator's ascent must stay the gap below the
        // rule's bottom edge, measured from the axis.
        denominatorShift = System.Math.Max(denominatorShift, den.Ascent + denominatorGap + (ruleThickness / 2d) - axis);

        double width = System.Math.Max(num.Width, den.Width);
        MathFragment fragment = new();
        // Both parts are centred on the wider one, so the narrower part is inset by half the width
        // difference.
        fragment.Place(num, (width - num.Width) / 2d, numeratorShift);
        fragment.Place(den, (width - den.Width) / 2d, -denominatorShift);
        if (hasRule)
        {
            fragment.Rules.Add(new MathRule(0d, axis + (ruleThickness / 2d), width, ruleThickness, color, true));
        }

        fragment.Width = width;
        // The rule's edges count toward the extents even if the numerator or denominator is empty.
        fragment.Ascent = System.Math.Max(fragment.Ascent, axis + (ruleThickness / 2d));
        fragment.Descent = System.Math.Max(fragment.Descent, (ruleThickness / 2d) - axis);
        return fragment;
    }

    /// <summary>
    /// Attaches superscript and subscript to a base: the superscript is raised by the larger of
    /// its (cramped) shift, the base height less superscriptBaselineDropMax and
    /// superscriptBottomMin over its depth; the subscript is lowered by the larger of its shift,
    /// the base depth plus subscriptBaselineDropMin and its height less subscriptTopMax. With
    /// both present, the superscript is raised to clear the minimum gap.
    /// </summary>
    /// <param name="baseFrag">The base glyph.</param>
    /// <param name="sub">The subscript, or <see langword="null"/>.</param>
    /// <param name="sup">The superscript, or <see langword="null"/>.</param>
    /// <param name="em">The math size in points.</param>
    /// <param name="cramped">Whether the superscript is cramped.</param>
    /// <returns>The base with its scripts, the superscript offset by the base's italic correction.</returns>
    public MathFragment AttachScripts(MathFragment baseFrag, MathFragment? sub, MathFragment? sup, double em, bool cramped)
    {
        MathFragment fragment = new();
        fragment.Place(baseFrag, 0d, 0d);
        double advance = baseFrag.Width;
        double width = baseFrag.Width;
        // This holds SpaceAfterScript rather than an italic correction. It is added once to the
        // final width, and only when some script is present.
        double italic = (sub is not null || sup is not null) ? this.Metrics.Constant(OpenTypeMathConstant.SpaceAfterScript, em) : 0d;
        double raise = 0d;
        double lower = 0d;
        if (sup is not null)
        {
            raise = this.Metrics.Constant(cramped ? OpenTypeMathConstant.SuperscriptShiftUpCramped : OpenTypeMathConstant.SuperscriptShiftUp, em);
            raise = System.Math.Max(raise, baseFrag.Ascent - this.Metrics.Constant(OpenTypeMathConstant.SuperscriptBaselineDropMax, em));
            raise = System.Math.Max(raise, this.Metrics.Constant(OpenTypeMathConstant.SuperscriptBottomMin, em) + sup.Descent);
        }

        if (sub is not null)
        {
            lower = this.Metrics.Constant(OpenTypeMathConstant.SubscriptShiftDown, em);
            lower = System.Math.Max(lower, baseFrag.Descent + this.Metrics.Constant(OpenTypeMathConstant.SubscriptBaselineDropMin, em));
            lower = System.Math.Max(lower, sub.Ascent - this.Metrics.Constant(OpenTypeMathConstant.SubscriptTopMax, em));
        }

        if (sub is not null && sup is not null)
        {
            double gapMin = this.Metrics.Constant(OpenTypeMathConstant.SubSuperscriptGapMin, em);
            // This is the clear gap between the superscript's bottom and the subscript's top. For
            // example, raise 4, sup descent 1, lower 2 and sub ascent 3 give a gap of 2. With a
            // gapMin of 3, raise grows to 5.
            double current = raise - sup.Descent + lower - sub.Ascent;
            if (current < gapMin)
            {
                raise += gapMin - current;
            }

            // When the superscript's bottom sits below superscriptBottomMaxWithSubscript, both
            // scripts move up by the shortfall.
            double excess = this.Metrics.Constant(OpenTypeMathConstant.SuperscriptBottomMaxWithSubscript, em) - (raise - sup.Descent);
            // Raise grows by the same amount that lower shrinks, so the gap just secured above
            // stays unchanged.
            if (excess > 0d)
            {
                raise += excess;
                lower -= excess;
            }
        }

        if (sup is not null)
        {
            // Only the superscript takes the base's italic correction; the subscript starts at the
            // plain advance.
            double supX = advance + baseFrag.ItalicCorrection;
            fragment.Place(sup, supX, raise);
            width = System.Math.Max(width, supX + sup.Width);
        }

        if (sub is not null)
        {
            fragment.Place(sub, advance, -lower);
            width = System.Math.Max(width, advance + sub.Width);
        }

        fragment.Width = width + italic;
        return fragment;
    }

    /// <summary>
    /// Stacks prescripts before a base (<c>{}_a^b x</c>): the superscript is raised by
    /// <c>superscriptShiftUp</c> and the subscript lowered by <c>subscriptShiftDown</c>, each
    /// right-aligned against the common column.
    /// </summary>
    /// <param name="baseFrag">The base glyph.</param>
    /// <param name="sub">The subscript, or <see langword="null"/>.</param>
    /// <param name="sup">The superscript, or <see langword="null"/>.</param>
    /// <param name="em">The math size in points.</param>
    /// <param name="style">The enclosing style.</param>
    /// <returns>The base with its prescripts, the base advancing past the stack.</returns>
    public MathFragment ComposePreScript(MathFragment baseFrag, MathFragment? sub, MathFragment? sup, double em, MathStyle style)
    {
        // The prescript column is as wide as the wider script. Each script is right-aligned in it,
        // so both end flush against the base.
        double stackWidth = System.Math.Max(sup?.Width ?? 0d, sub?.Width ?? 0d);
        MathFragment fragment = new();
        if (sup is not null)
        {
            double raise = this.Metrics.Constant(OpenTypeMathConstant.SuperscriptShiftUp, em);
            fragment.Place(sup, stackWidth - sup.Width, raise);
        }

        if (sub is not null)
        {
            double lower = this.Metrics.Constant(OpenTypeMathConstant.SubscriptShiftDown, em);
            fragment.Place(sub, stackWidth - sub.Width, -lower);
        }

        fragment.Place(baseFrag, stackWidth, 0d);
        fragment.Width = stackWidth + baseFrag.Width;
        return fragment;
    }

    /// <summary>
    /// Stacks over- and underscripts above and below a large operator (limits placement),
    /// all centred on the widest of the fragments.
    /// </summary>
    /// <param name="center">The operator glyph.</param>
    /// <param name="sub">The underscript, or <see langword="null"/>.</param>
    /// <param name="sup">The overscript, or <see langword="null"/>.</param>
    /// <param name="em">The math size in points.</param>
    /// <returns>The stacked fragment, centred on the operator's baseline.</returns>
    public MathFragment StackLimits(MathFragment center, MathFragment? sub, MathFragment? sup, double em)
    {
        double width = center.Width;
        if (sup is not null)
        {
            width = System.Math.Max(width, sup.Width);
        }

        if (sub is not null)
        {
            width = System.Math.Max(width, sub.Width);
        }

        MathFragment fragment = new();
        fragment.Place(center, (width - center.Width) / 2d, 0d);
        if (sup is not null)
        {
            double gapMin = this.Metrics.Constant(OpenTypeMathConstant.UpperLimitGapMin, em);
            double baseDrop = this.Metrics.Constant(OpenTypeMathConstant.UpperLimitBaselineRiseMin, em);
            // The overscript takes the larger of two rules: a clear gap above the operator, or a
            // minimum rise of its baseline above the operator's top.
            double raise = System.Math.Max(center.Ascent + gapMin + sup.Descent, center.Ascent + baseDrop);
            fragment.Place(sup, (width - sup.Width) / 2d, raise);
        }

        if (sub is not null)
        {
            double gapMin = this.Metrics.Constant(OpenTypeMathConstant.LowerLimitGapMin, em);
            double baseDrop = this.Metrics.Constant(OpenTypeMathConstant.LowerLimitBaselineDropMin, em);
            // Mirror of the overscript rule below the operator, using the lower-limit constants.
            double lower = System.Math.Max(center.Descent + gapMin + sub.Ascent, center.Descent + baseDrop);
            fragment.Place(sub, (width - sub.Width) / 2d, -lower);
        }

        fragment.Width = width;
        return fragment;
    }

    /// <summary>
    /// Stacks rows from the top at the skip chosen by the row spacing rule: each adjacent
    /// pair's distance is at least one skip, widened when the rows would come closer than twice
    /// the math leading; each row is centred horizontally and the stack on the math axis.
    /// </summary>
    /// <param name="rows">The row fragments from the top.</param>
    /// <param name="em">The math size in points, the fallback skip size.</param>
    /// <param name="spacing">The row spacing, or <see langword="null"/> for single spacing.</param>
    /// <returns>The stacked fragment, fully centred; empty when there are no rows.</returns>
    public MathFragment StackRows(List<MathFragment> rows, double em, MathRowSpacing? spacing = null)
    {
        if (rows.Count == 0)
        {
            return MathFragment.Empty();
        }

        double axis = this.Metrics.Constant(OpenTypeMathConstant.AxisHeight, em);
        // A missing, zero or negative control size falls back to the math size.
        double controlSize = (spacing is { ControlSizePoints: > 0d }) ? spacing.ControlSizePoints : em;
        double skip = this.Metrics.LinePitch(controlSize);
        double skipSize;
        switch (spacing?.Rule ?? 0)
        {
            case 1: // one and a half lines
                skipSize = 1.5d * skip;
                break;
            case 2: // double
                skipSize = 2d * skip;
                break;
            case 3: // exactly, in twips
                // Exact spacing is in twips, 20 to the point, so 240 twips gives 12 pt. The cast
                // truncates any fractional twips.
                skipSize = UnitConversions.TwipsToPoints(spacing?.Value ?? 0);
                break;
            case 4: // multiple, in half lines
                // The value counts half lines. A value of 3 with a 14 pt pitch gives 21 pt.
                skipSize = ((spacing?.Value ?? 0d) * skip) / 2d;
                break;
            default:
                skipSize = skip;
                break;
        }

        double adjacentGap = 2d * this.Metrics.Constant(OpenTypeMathConstant.MathLeading, controlSize);
        // There is one gap per adjacent pair, so a single row has none and is placed alone.
        double[] gaps = new double[rows.Count - 1];
        for (int index = 0; index < gaps.Length; index++)
        {
            // Each gap is a baseline-to-baseline distance. It grows beyond the skip when the rows'
            // ink plus twice the leading would not fit.
            gaps[index] = System.Math.Max(skipSize, rows[index].Descent + rows[index + 1].Ascent + adjacentGap);
        }

        double width = System.Linq.Enumerable.Max(rows, row => row.Width);
        double total = rows[0].Ascent + System.Linq.Enumerable.Sum(gaps) + rows[^1].Descent;
        MathFragment fragment = new();
        // The top baseline is set so the stack's midpoint lands on the axis. For example, two rows
        // with top ascent 8, last descent 3 and a gap of 14 give a total of 25, so the top sits at
        // 12.5 + axis - 8.
        double placement = total / 2d + axis - rows[0].Ascent;
        for (int index = 0; index < rows.Count; index++)
        {
            fragment.Place(rows[index], (width - rows[index].Width) / 2d, placement);
            if (index < gaps.Length)
            {
                placement -= gaps[index];
            }
        }

        fragment.Width = width;
        return fragment;
    }
}
