using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFiumTextExtraction.Obstacles;
using Lornetec.Utilities.NetStandard.Extensions;
using System;
using System.Linq;

namespace Lornetec.PDF.PDFiumTextExtraction.Classification.HeaderFooter;

/// <summary>
/// Detects header and footer cutoffs based off white space below large horizontal lines.
/// </summary>
public static class HeaderFooterObstacleDetector
{
    /// <summary>
    /// Finds header/footer cutoffs based off white space below large horizontal lines.
    /// </summary>
    /// <param name="obstacles">The horizontal and vertical obstacles on the page.</param>
    /// <param name="textBounds">Bounding box of text fragments on the page.</param>
    /// <param name="pageSize">Size of the PDF page.</param>
    /// <returns>Header depth and footer depth in PDF space where values correspond to distance from the top and bottom of the page respectively.</returns>
    public static (float HeaderDepth, float FooterDepth) FindCutoffs(
        HorizontalAndVerticalObstacles obstacles,
        Rectangle textBounds,
        Size pageSize)
    {
        (float headerCutoff, float footerCutoff) = (pageSize.Height, pageSize.Height);

        // With no text bounds, or no usable rule, both depths are the full page height.
        if (textBounds is null)
        {
            return (headerCutoff, footerCutoff);
        }

        // A rule counts only if it is longer than half the page width, roughly centred (StartX +
        // EndX is within 10% of the width), at least 5 units from the top and bottom edges, and
        // neither transparent nor white. For example, on a 600-wide page, a rule from 40 to 560
        // sums to 600 and passes.
        var horizObsts = obstacles.HorizontalObstacles
            .Where(obst => obst.Length > 0.5 * pageSize.Width
                && Math.Abs((obst.StartX + obst.EndX) - pageSize.Width) < 0.1 * pageSize.Width
                && obst.Y > 5 && obst.Y < (pageSize.Height - 5)
                && obst.Color.A != 0
                && obst.Color.ToArgb() != System.Drawing.Color.White.ToArgb())
            .ToList();

        if (!horizObsts.Any())
        {
            return (headerCutoff, footerCutoff);
        }

        HorizontalObstacle topHorizObst = horizObsts.ArgMin(obst => obst.Y);
        // The lowest qualifying rule sets the footer depth, measured from the bottom edge.
        footerCutoff = pageSize.Height - (float)horizObsts.Max(obst => obst.Y);

        // If the highest rule lies below the top of the text, it is taken as the header cutoff.
        if (topHorizObst.Y > textBounds.Top)
        {
            return ((float)topHorizObst.Y, footerCutoff);
        }

        if (horizObsts.Count == 1)
        {
            return (headerCutoff, footerCutoff);
        }

        horizObsts.Remove(topHorizObst);

        HorizontalObstacle secondTopObst = horizObsts.ArgMin(obst => obst.Y);

        // If a second rule lies above the top of the text, that rule becomes the header cutoff.
        if (secondTopObst.Y < textBounds.Top)
        {
            return ((float)secondTopObst.Y, footerCutoff);
        }

        // Vertical lines that meet the second rule's ends and rise at least 10 units above it
        // suggest a box. In that case the first rule is kept as the header cutoff.
        var verticalObstacles = (
            from obst in obstacles.VerticalObstacles
            where Math.Abs(obst.X - secondTopObst.StartX) < 5
                || Math.Abs(obst.X - secondTopObst.EndX) < 5
            where obst.StartY < (secondTopObst.Y - 10)
                && obst.EndY > (secondTopObst.Y - 1)
            select obst);

        bool hasVerticalObstacles = verticalObstacles.Any();

        return hasVerticalObstacles
            ? ((float)topHorizObst.Y, footerCutoff)
            : ((float)secondTopObst.Y, footerCutoff);
    }
}
