/*
 * Prints NaN as "NaN" and whole values below 1e21 in magnitude as exponent-free integer digits.
 * Anything else is printed in round-trip form.
 */
using System.Globalization;
using System.Numerics;

namespace Lornetec.Bind.Text;

/// <summary>
/// Number conversions with JavaScript semantics.
/// </summary>
internal static partial class v8
{
    public static string Format(double v) =>
        double.IsNaN(v) ? "NaN"
            : v == Math.Floor(v) && Math.Abs(v) < 1e21 ? new BigInteger(v).ToString(CultureInfo.InvariantCulture)
            : v.ToString("R", CultureInfo.InvariantCulture);
}
