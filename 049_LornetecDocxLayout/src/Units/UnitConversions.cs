/*
 * Converts OOXML length units to points, and points back to twips, either by scaling through
 * per-inch constants or by dividing by per-point subunits; the long and double overloads share
 * each formula.
 */
namespace Lornetec.Docx.Layout.Units;

/// <summary>
/// Exact unit conversions between twips, EMUs, half-points, eighth-points
/// and points (72 points per inch, 1440 twips per inch, 914400 EMUs per inch).
/// </summary>
public static class UnitConversions
{
    public const double PointsPerInch = 72.0;
    public const double TwipsPerInch = 1440.0;
    public const double EmusPerInch = 914400.0;
    public const double HalfPointsPerPoint = 2.0;
    public const double EighthPointsPerPoint = 8.0;

    /// <summary>
    /// Twenty twips make one point: 1440 twips times 72 over 1440 gives 72 points.
    /// </summary>
    public static double TwipsToPoints(long twips) => twips * PointsPerInch / TwipsPerInch;

    public static double TwipsToPoints(double twips) => twips * PointsPerInch / TwipsPerInch;

    /// <summary>
    /// One point is 12700 EMUs, so 914400 EMUs give 72 points.
    /// </summary>
    public static double EmusToPoints(long emus) => emus * PointsPerInch / EmusPerInch;

    public static double EmusToPoints(double emus) => emus * PointsPerInch / EmusPerInch;

    public static double HalfPointsToPoints(long halfPoints) => halfPoints / HalfPointsPerPoint;

    public static double HalfPointsToPoints(double halfPoints) => halfPoints / HalfPointsPerPoint;

    public static double EighthPointsToPoints(double eighthPoints) => eighthPoints / EighthPointsPerPoint;

    /// <summary>
    /// Inverse of TwipsToPoints: 1 point gives 20 twips.
    /// </summary>
    public static double PointsToTwips(double points) => points * TwipsPerInch / PointsPerInch;
}
