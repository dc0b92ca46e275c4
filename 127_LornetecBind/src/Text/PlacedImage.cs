namespace Lornetec.Bind.Text;

/// <summary>
/// An embedded image placed on a page, reduced to what rebinding needs: which image,
/// its 64-bit difference hash, and where its unit square maps on the page.
/// </summary>
public sealed record PlacedImage(int Page, string ObjectHash, ulong DHash, Quad Placement)
{
    /// <summary>
    /// Unit-square point to page point: the unit square's corners (0,0), (1,0) and
    /// (0,1) map to the placement quad's corners P0, P1 and P3.
    /// </summary>
    public PdfPoint ToPage(PdfPoint unit) =>
        new(
            Placement.P0.X + unit.X * (Placement.P1.X - Placement.P0.X) + unit.Y * (Placement.P3.X - Placement.P0.X),
            Placement.P0.Y + unit.X * (Placement.P1.Y - Placement.P0.Y) + unit.Y * (Placement.P3.Y - Placement.P0.Y));

    /// <summary>Inverse of <see cref="ToPage(PdfPoint)"/>: where a page point falls in the image's unit square.</summary>
    public PdfPoint ToUnit(PdfPoint page)
    {
        // Cramer's rule on the edge vectors P0 to P1 and P0 to P3. P2 is never read, matching
        // ToPage, so this inverts ToPage exactly.
        var e1x = Placement.P1.X - Placement.P0.X;
        var e1y = Placement.P1.Y - Placement.P0.Y;
        var e2x = Placement.P3.X - Placement.P0.X;
        var e2y = Placement.P3.Y - Placement.P0.Y;
        // Zero when the placement collapses to a line or a point; the float division below then
        // yields infinities or NaN rather than throwing.
        var det = e1x * e2y - e1y * e2x;
        var px = page.X - Placement.P0.X;
        var py = page.Y - Placement.P0.Y;
        // Example: P0 (100,200), P1 (300,200), P3 (100,250) give det 10000; page point (200,225)
        // maps to unit (0.5,0.5).
        return new((px * e2y - py * e2x) / det, (e1x * py - e1y * px) / det);
    }

    /// <summary>Maps every corner of <paramref name="unit"/> through <see cref="ToPage(PdfPoint)"/>.</summary>
    public Quad ToPage(Quad unit) => new(ToPage(unit.P0), ToPage(unit.P1), ToPage(unit.P2), ToPage(unit.P3));

    /// <summary>Maps every corner of <paramref name="page"/> through <see cref="ToUnit(PdfPoint)"/>.</summary>
    public Quad ToUnit(Quad page) => new(ToUnit(page.P0), ToUnit(page.P1), ToUnit(page.P2), ToUnit(page.P3));
}
