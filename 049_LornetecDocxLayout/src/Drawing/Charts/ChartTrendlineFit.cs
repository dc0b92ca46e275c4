/*
 * Holds one fitted trendline model: its kind, coefficient array, optional R-squared value and a
 * delegate that maps an x value to a y value or null. The only constructor is private, so
 * instances are made only inside this class, and it sets each field once. Kind and RSquared hand
 * back the stored values unchanged.
 */
using System.Collections.Generic;
using Lornetec.Docx.Layout.Text;
namespace Lornetec.Docx.Layout.Drawing.Charts;

internal sealed class ChartTrendlineFit
{
    /// <summary>
    /// The delegate's result type is nullable, so an x value can yield no y and callers must handle
    /// null.
    /// </summary>
    private readonly System.Func<double, double?> evaluate;
    private readonly ChartTrendlineKind kind;
    private readonly double[] coefficients;
    private readonly double? rSquared;

    /// <summary>
    /// NoInlining keeps the JIT from inlining this constructor into the code that calls it.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private ChartTrendlineFit(ChartTrendlineKind kind, double[] coefficients, double? rSquared, System.Func<double, double?> evaluate)
    {
        this.evaluate = evaluate;
        this.kind = kind;
        this.coefficients = coefficients;
        this.rSquared = rSquared;
    }

    /// <summary>The fitted model's trendline kind.</summary>
    public ChartTrendlineKind Kind => kind;

    public double[] Coefficients => null!;

    public double? RSquared => rSquared;

    public double? Evaluate(double x) => null;

    public static ChartTrendlineFit? Fit(ChartTrendline trendline, System.Collections.Generic.IReadOnlyList<(double X, double Y)> points) => null;

    public static List<(double X, double Y)> MovingAverage(System.Collections.Generic.IReadOnlyList<(double X, double Y)> points, int period) => null!;

    public string? LabelText(bool equation, bool rSquared, string? formatCode) => null;

    private string Equation(string? formatCode) => null!;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static string FormatNumber(double value, string? formatCode) => null!;

    private static ChartTrendlineFit.LeastSquaresFit LeastSquares(System.Collections.Generic.IReadOnlyList<(double X, double Y)> points, int order, double? intercept) => null!;

    private static double CoefficientOfDetermination(System.Collections.Generic.IReadOnlyList<(double X, double Y)> points, System.Func<double, double> fit) => 0;

    internal static string FormatExponent(int k) => null!;

    /// <summary>
    /// As a record it compares by value, but its two arrays compare by reference, so fits with
    /// equal contents in separate arrays are not equal.
    /// </summary>
    private sealed record LeastSquaresFit(double[] Coefficients, double[] Conditioned, double Centre, double Scale)
    {
        public double Evaluate(double x) => 0;
    }
}
