/*
 * Evaluates VML shape formulas in order, each a space-separated "op arg..." string producing one
 * double. Evaluate fills a results array as it goes, so later equations can read earlier ones
 * through @n. Argument resolves literals, @n results, #n adjust values and named measures from
 * Constants. EvaluateOne checks the operator and its exact argument count, then applies it.
 * Malformed equations, unknown operators and unresolvable arguments throw FormatException.
 * Trigonometric operators take and return fixed-point degrees.
 */
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Lornetec.Docx.Layout.Drawing;

// Normative semantics: ECMA-376-4:2016 §2.5.2 fixed-point division and §2.6.2 VML formulas.
internal static class VmlFormulaEvaluator
{
    /// <summary>
    /// 65536 units per degree, the 2^16 scale used by FD and atan2.
    /// </summary>
    private const double FixedDegrees = 65536;

    /// <summary>
    /// Width and Height are the coordinate extent, Origin is its offset, and the Limo values are
    /// returned for xLimo and yLimo.
    /// </summary>
    internal readonly record struct Constants(
        double Width, double Height, double OriginX = 0, double OriginY = 0, double LimoX = 0, double LimoY = 0);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static double[] Evaluate(IReadOnlyList<string> equations, IReadOnlyList<double> adjust, in Constants constants)
    {
        var results = new double[equations.Count];
        // Each equation sees the whole results array; an @n at or after the current index reads a
        // slot that has not been written yet and is still 0.
        for (var i = 0; i < equations.Count; ++i) results[i] = EvaluateOne(equations[i], adjust, constants, results);
        return results;
    }

    // Arguments are literals, @n earlier results, #n adjust values or named shape measures.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static double Argument(string token, IReadOnlyList<double> adjust, in Constants constants, ReadOnlySpan<double> results)
    {
        // Literals are tried first, so "-5" or "2.5" never reach the reference checks.
        if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out var literal)) return literal;
        // An @n or #n with an index out of range falls through to the name switch and throws as an
        // unknown argument.
        if (token[0] == '@' && int.TryParse(token[1..], NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) &&
            n >= 0 && n < results.Length)
            return results[n];
        if (token[0] == '#' && int.TryParse(token[1..], NumberStyles.Integer, CultureInfo.InvariantCulture, out var adj) &&
            adj >= 0 && adj < adjust.Count)
            return adjust[adj];
        return token switch
        {
            "width" => constants.Width,
            "height" => constants.Height,
            "xcenter" => constants.OriginX + constants.Width / 2,
            "ycenter" => constants.OriginY + constants.Height / 2,
            "xrange" => constants.Width,
            "yrange" => constants.Height,
            "pixelWidth" or "pixelHeight" or "emuWidth" or "emuHeight" or
                "pixelLineWidth" or "emuLineWidth" => 1,
            "xLimo" => constants.LimoX,
            "yLimo" => constants.LimoY,
            _ => throw new FormatException($"Unknown VML argument '{token}'."),
        };
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static double EvaluateOne(
        string equation, IReadOnlyList<double> adjust, in Constants constants, ReadOnlySpan<double> results)
    {
        // Example: "prod @0 2929 10000" splits into the operator "prod" and three arguments;
        // repeated spaces are dropped.
        var fields = equation.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (fields.Length < 2) throw new FormatException($"Invalid VML formula '{equation}'.");
        var op = fields[0];
        var expectedArgs = op switch
        {
            "val" or "abs" or "sqrt" => 1,
            "mid" or "min" or "max" or "sin" or "cos" or "tan" or "atan2" => 2,
            "prod" or "sum" or "pin" or "mod" or "if" => 3,
            _ => throw new FormatException($"Unknown VML formula operation '{op}'."),
        };
        // Each operator needs exactly its listed number of arguments; extra or missing ones throw.
        if (fields.Length != expectedArgs + 1) throw new FormatException($"Invalid VML formula '{equation}'.");
        var args = new double[expectedArgs];
        for (var i = 0; i < args.Length; ++i) args[i] = Argument(fields[i + 1], adjust, constants, results);
        // Example: "sum width 0 #0" with width 21600 and #0 3600 gives 18000. "pin" clamps the
        // second argument between the first and third, "if" takes the second argument only when
        // the first is above 0, and "mod" is the length of the three-part vector. A zero divisor
        // in prod gives infinity or NaN, as double division does.
        return op switch
        {
            "val" => args[0],
            "prod" => args[0] * args[1] / args[2],
            "sum" => args[0] + args[1] - args[2],
            "mid" => (args[0] + args[1]) / 2,
            "abs" => Math.Abs(args[0]),
            "min" => Math.Min(args[0], args[1]),
            "max" => Math.Max(args[0], args[1]),
            "sin" => args[0] * Math.Sin(FD(args[1])),
            "cos" => args[0] * Math.Cos(FD(args[1])),
            "tan" => args[0] * Math.Tan(FD(args[1])),
            "atan2" => Math.Atan2(args[1], args[0]) * 180 / Math.PI * FixedDegrees,
            "sqrt" => Math.Sqrt(args[0]),
            "mod" => Math.Sqrt(args[0] * args[0] + args[1] * args[1] + args[2] * args[2]),
            "pin" => Math.Min(Math.Max(args[0], args[1]), args[2]),
            "if" => args[0] > 0 ? args[1] : args[2],
            _ => throw new FormatException($"Unknown VML formula operation '{op}'."),
        };
    }

    // Angles are fixed-point degrees (degrees * 2^16).
    internal static double FD(double fd) => fd / FixedDegrees * Math.PI / 180;
}
