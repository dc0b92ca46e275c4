using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Resolves table and cell width values (dxa or percentage of a base width) to layout widths.
/// </summary>
internal static class TableWidthValueResolver
{
    public static bool TryResolveTableTarget(
        TableWidthValue width,
        double pctBaseWidth,
        out double? target)
    {
        // Dxa values pass through unconverted. Pct resolves against a base clamped at 0, so a 500
        // base at 50 gives 250.
        target = width.Type switch
        {
            TableWidthType.Dxa when width.Value > 0 => width.Value,
            TableWidthType.Pct when width.Value > 0 && double.IsFinite(pctBaseWidth) =>
                Math.Max(0.0, pctBaseWidth) * width.Value / 100.0,
            // Auto, nil, non-positive widths and a non-finite percentage base give no target.
            _ => null,
        };
        return target.HasValue;
    }

    public static double? ResolveCellWidth(TableWidthValue? width, double? tableTarget)
    {
        if (!width.HasValue)
        {
            return null;
        }

        switch (width.Value.Type)
        {
            case TableWidthType.Dxa:
                // Unlike the table target, a negative dxa cell width is clamped to 0 rather than
                // rejected.
                return Math.Max(0, width.Value.Value);
            // A percentage is taken of the table target, so 25 of a 400 target gives 100.
            case TableWidthType.Pct when tableTarget is not null:
                return Math.Max(0, tableTarget.Value * width.Value.Value / 100.0);
        }

        // Other metrics or a percentage with no percentage base provide no usable width.

        return null;
    }

    /// <summary>
    /// Widths before and after a row follow the same rules as cell widths.
    /// </summary>
    public static double? ResolveWidthBefore(TableWidthValue? width, double? tableTarget) =>
        ResolveCellWidth(width, tableTarget);

    public static double? ResolveWidthAfter(TableWidthValue? width, double? tableTarget) =>
        ResolveCellWidth(width, tableTarget);
}
