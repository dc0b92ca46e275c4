/*
 * Fixed layout sizes in points (72 per inch) and one rounding tolerance, all compile-time consts
 * copied into each place they are used. For example, MinSideWrapTextWidthPoints of 72 is one inch,
 * the 144-point footnote and endnote separator widths are two inches, and the epsilon of 0.01 is a
 * hundredth of a point.
 */
namespace Lornetec.Docx.Layout.Engine;

internal static class LayoutConstants
{
    public const double DefaultLineHeight = 13.5;
    public const double ColumnSeparatorThicknessPoints = 0.5;
    public const double MinSideWrapTextWidthPoints = 72d;
    public const double FootnoteSeparatorWidthPoints = 144d;
    public const double FootnoteSeparatorThicknessPoints = 0.5;
    public const double FootnoteSeparatorGapAbovePoints = 6d;
    public const double FootnoteSeparatorGapBelowPoints = 3d;
    public const double FootnoteColumnGapPoints = 36d;
    public const double MinFootnoteColumnWidthPoints = 1d;
    public const double EndnoteSeparatorWidthPoints = 144d;
    public const double EndnoteSeparatorThicknessPoints = 0.5;
    public const double EndnoteSeparatorBaselineOffsetPoints = 2.95;
    public const double FootnoteInterNoteGapPoints = 0d;
}

internal static class LayoutRounding
{
    public const double ComparisonEpsilonPoints = 0.01;
}
