namespace Lornetec.Html.Compare.Formatting;

/// <summary>
/// Checks whether a measured margin lies whole tab steps past a baseline margin.
/// </summary>
internal static class WidenedColumn
{
    /// <summary>
    /// One tab step is 18 pt, a quarter inch.
    /// </summary>
    private const double TabStopPt = 18;

    /// <summary>
    /// The allowed deviation both below the baseline and from a whole step.
    /// </summary>
    private const double WholeStepSeparationFloorPt = 1;

    /// <summary>
    /// True when <paramref name="observedPt"/> sits whole tab steps past a baseline that parses to
    /// points, within a tolerance of 1 pt.
    /// </summary>
    public static bool IsWholeStepPast(string? baseline, double observedPt)
    {
        if (baseline is null || !HtmlListMarginFormatter.TryParseMarginToPt(baseline, out var marginPt))
        {
            return false;
        }

        // a reading more than the tolerance below the margin stop is not past it at all
        if (observedPt + WholeStepSeparationFloorPt < marginPt)
        {
            return false;
        }

        // Example: baseline "0.25in" is 18 pt and observed 36 pt gives 1 step with no remainder,
        // so true. Observed 27 pt rounds to 0 steps, 9 pt off, so false.
        var steps = Math.Round((observedPt - marginPt) / TabStopPt);
        // Zero steps passes too, so a margin equal to the baseline counts as whole steps past it.
        return Math.Abs(observedPt - marginPt - (steps * TabStopPt))
            <= WholeStepSeparationFloorPt;
    }

    /// <summary><inheritdoc cref="IsWholeStepPast(string?, double)"/></summary>
    /// <param name="baseline">The baseline margin, e.g. "0.25in".</param>
    /// <param name="observed">The observed margin-left, e.g. "0.5in".</param>
    public static bool IsWholeStepPast(string? baseline, string? observed) =>
        !string.IsNullOrEmpty(observed) && HtmlListMarginFormatter.TryParseMarginToPt(observed, out var observedPt)
            && IsWholeStepPast(baseline, observedPt);
}
