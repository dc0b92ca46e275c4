namespace Lornetec.Docx.Layout.Text;

/// <summary>
/// Fractions are of the run's font size, so 0x2005 at 12 pt advances 12 × 0.25 = 3 pt.
/// </summary>
internal static class FixedWidthSpaces
{
    /// <summary>The em-fraction for a recognised fixed-width space codepoint, or <c>null</c> for anything else.</summary>
    public static double? EmFraction(int codepoint) => codepoint switch
    {
        0x2000 => 0.5,
        0x2001 => 1.0,
        0x2002 => 0.5,
        0x2003 => 1.0,
        0x2004 => 1.0 / 3,
        0x2005 => 0.25,
        0x2006 => 1.0 / 6,
        0x2009 => 0.2,
        0x200A => 0.0625,
        _ => null,
    };

    /// <summary>
    /// Null means the codepoint is not one of these spaces and the caller measures it another way;
    /// a zero size gives a zero advance.
    /// </summary>
    public static double? AdvancePoints(int codepoint, double sizePoints)
        => EmFraction(codepoint) is { } f ? sizePoints * f : null;
}
