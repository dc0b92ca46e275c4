namespace Lornetec.Utilities.NetStandard.Extensions;

public static class DoubleIntegralExtensions
{
    /// <summary>
    /// True for a finite value with no fractional part, such as 3.0 or -0.0; false for 2.5, NaN and
    /// the infinities.
    /// </summary>
    public static bool IsIntegral(this double value) => !double.IsInfinity(value) && Math.Floor(value) == value;
}
