using System.Numerics;

namespace Lornetec.Utilities.NetStandard.Extensions;

public static class NumericExtensions
{
    /// <summary>
    /// Limits value to the range between the two bounds, which may come in either order:
    /// 0.65.ClipBetween(0.9, 0.4) and 0.65.ClipBetween(0.4, 0.9) both give 0.65, and 1.0 gives 0.9.
    /// </summary>
    public static T ClipBetween<T>(this T value, T bound1, T bound2) where T : INumber<T>
    {
        var low = T.Min(bound1, bound2);
        var high = T.Max(bound1, bound2);
        return T.Min(high, T.Max(low, value));
    }

    public static T Square<T>(this T value) where T : INumber<T> => value * value;

    public static bool AlmostEqual(this float first, float second, float epsilon) =>
        Math.Abs(first - second) <= epsilon;

    public static bool AlmostEqual(this double first, double second, double epsilon) =>
        Math.Abs(first - second) <= epsilon;

    public static bool AlmostEqual(this Complex first, Complex second, double epsilon) =>
        Complex.Abs(first - second) <= epsilon;

    /// <summary>
    /// Rounds to the nearest whole number and limits it to 0..255.
    /// </summary>
    public static byte ClampToByte(this double value) => (byte)Math.Clamp(Math.Round(value), 0, 255);

    /// <summary>
    /// The same angle in radians brought into (-pi, pi]: 3*pi/2 gives -pi/2.
    /// </summary>
    public static double CanonicalizeAngle(this double angle)
    {
        var result = Math.IEEERemainder(angle, 2 * Math.PI);
        return result <= -Math.PI ? result + 2 * Math.PI : result;
    }

    public static float CanonicalizeAngle(this float angle) => (float)((double)angle).CanonicalizeAngle();
}
