namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Paragraph spacing arithmetic — effective spacing before/after (manual and html-auto) and the
/// reserve claimed by top and bottom paragraph borders.
/// </summary>
internal static class ParagraphSpacingMetrics
{
    /// <summary>
    /// The spacing, in points, applied before or after a paragraph when automatic spacing is on.
    /// </summary>
    public const double AutospacingPoints = 14;

    public static double EffectiveSpacingBefore(
        Lornetec.Docx.Layout.Model.ParagraphProperties properties, BlockPlacement placement, bool htmlAutoSpacing, bool isFirstFragment = true)
    {
        // Only the first fragment consults how spacing-before is treated at the page top.
        PageTopSpacingBefore pageTop = isFirstFragment ? placement.SpacingBeforeAtPageTop : default;
        if (htmlAutoSpacing && properties.BeforeAutospacing)
        {
            // Every other page-top mode, Suppress included, gives no autospacing before.
            switch (pageTop)
            {
                case PageTopSpacingBefore.Charge:
                    return AutospacingPoints;
                case PageTopSpacingBefore.None:
                    // Content at the top of a container does not count as a predecessor.
                    bool hasPredecessor = (placement.PageHasContent || placement.ContainerHasContent) && !placement.ContainerTop;
                    // Without preceding content and without preceding space-after, no autospacing
                    // is applied.
                    return !hasPredecessor && placement.PrecedingSpaceAfter == 0
                        ? 0
                        : AutospacingPoints;
            }
            return 0;
        }
        // Outside autospacing, only Suppress removes the manual spacing-before; a later fragment
        // always keeps it.
        return pageTop != PageTopSpacingBefore.Suppress ? properties.SpacingBefore : 0;
    }

    public static double EffectiveSpacingAfter(Lornetec.Docx.Layout.Model.ParagraphProperties properties, bool htmlAutoSpacing)
    {
        if (htmlAutoSpacing && properties.AfterAutospacing)
        {
            return AutospacingPoints;
        }

        return properties.SpacingAfter;
    }

    /// <summary>
    /// The reserve a paragraph's top or bottom border side claims: its space band plus its stroke,
    /// doubled when the border carries a shadow.
    /// </summary>
    public static double TopBorderReserve(Lornetec.Docx.Layout.Model.ParagraphProperties properties)
        => properties.Borders?.Top is { } border ? BorderSideExtent(border) : 0;

    public static double BottomBorderReserve(Lornetec.Docx.Layout.Model.ParagraphProperties properties)
        => properties.Borders?.Bottom is { } border ? BorderSideExtent(border) : 0;

    /// <summary>A border side's whole vertical footprint: its space band once, plus its stroke
    /// (doubled under a shadow).</summary>
    private static double BorderSideExtent(Lornetec.Docx.Layout.Model.ParagraphBorder border)
        => border.SpacePoints + border.ExtentPoints * (border.Shadow ? 2 : 1);
}
