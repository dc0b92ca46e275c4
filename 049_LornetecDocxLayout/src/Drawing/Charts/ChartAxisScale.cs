namespace Lornetec.Docx.Layout.Drawing.Charts;

using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Formats.Tar;
using System.IO.Pipes;
using System.Linq;
using System.Net.Mime;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using Lornetec.Docx.Layout.Fonts;

/// <summary> Resolution of an axis range (DrawingML chap21 ch.21.2.2.212: <c>a:scaling/a:min</c>,
///           <c>a:max</c>, <c>a:majorUnit</c>, and the ch.21.2.2.161 logarithmic base) from the
///           authored bounds plus the data range. </summary>
///
internal static class ChartAxisScale {
  /// <summary> Multiples of a decimal power of ten used as major-unit steps: the 1-2-5 sequence
  ///           Excel uses for a linear axis and matplotlib for a log axis. </summary>
  ///
  private static readonly double[] NiceSteps = { 1, 2, 5 };

  /// <summary> Resolves a linear axis's range: any authored bound or unit (each a finite number,
  ///           else null) is taken verbatim; a missing bound follows the data (Excel's auto
  ///           minimum floors a non-negative low bound at <c>0.0</c>, else takes the data's own,
  ///           then drops one more 1-2-5 step so a marker on the boundary keeps a sliver of ink),
  ///           clamped by any authored bound and, under the auto minimum, by the data extremes.
  ///           The major unit is an authored value when it fits without collapsing to one tick,
  ///           else the chart area's own readable-spacing rule applied to the spanned range. </summary>
  ///
  /// <param name="dataMin"> The chart data's own lowest value. </param>
  /// <param name="dataMax"> The chart data's own highest value. </param>
  /// <param name="fixedMin"> The authored axis minimum, if any. </param>
  /// <param name="fixedMax"> The authored axis maximum, if any. </param>
  /// <param name="fixedUnit"> The authored major unit, if any. </param>
  /// <param name="axisLengthPoints"> The plot region's own length along this axis, in points. </param>
  /// <param name="minSpacingPoints"> The minimum gap between adjacent rendered ticks, in points. </param>
  ///
  /// <returns> The resolved <see cref="ChartScale"/>. </returns>
  ///
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static ChartScale Resolve(double dataMin, double dataMax, double? fixedMin, double? fixedMax,
                                   double? fixedUnit, double axisLengthPoints, double minSpacingPoints) =>
      Build(dataMin, dataMax, fixedMin ?? (AutoMinimum(dataMin, dataMax) >= 0 ? (double?)0 : null), fixedMax, fixedUnit ?? ChartAxisTicks.AutoUnit(
          AutoMinimum(dataMin, dataMax) is var low && fixedMin == null && low < dataMin
              ? low : dataMin,
          fixedMax ?? dataMax, axisLengthPoints, minSpacingPoints));

  /// <summary> Resolves a logarithmic axis's range: any authored bound lands on a whole power of the
  ///           base (else null); a missing bound follows the data, floored one whole power below the
  ///           data's own lowest decade so the lowest real value keeps a sliver of ink. The major
  ///           unit is all of 1 (every whole power, from the renderers' own
  ///           <c>ChartAxisTicks.PowerTicks</c>). </summary>
  ///
  /// <param name="dataMin"> The chart data's own lowest value, a strictly-positive finite number. </param>
  /// <param name="dataMax"> The chart data's own highest value, a strictly-positive finite number. </param>
  /// <param name="fixedMin"> The authored axis minimum, if any. </param>
  /// <param name="fixedMax"> The authored axis maximum, if any. </param>
  /// <param name="logBase"> The axis's own logarithmic base, at least 2. </param>
  ///
  /// <returns> The resolved <see cref="ChartScale"/>. </returns>
  ///
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static ChartScale ResolveLog(double dataMin, double dataMax, double? fixedMin, double? fixedMax,
                                      double logBase) {
    // A missing low bound drops one whole power below the data's lowest decade: base 10 and
    // dataMin 35 give floor(1.544) - 1 = 0, so low is 1.
    var low = fixedMin ?? Math.Pow(logBase, FloorLog(dataMin, logBase) - 1);
    // A missing high bound rises to the next whole power: dataMax 350 gives ceil(2.544) = 3, so
    // high is 1000. A dataMax already on a power stays there.
    var high = fixedMax ?? Math.Pow(logBase, Math.Ceiling(Math.Log(dataMax, logBase)));

    // Math.Pow of a finite exponent is always positive, so only an authored minimum can reach this
    // branch. The log of a zero or negative bound is undefined, so it is replaced by the power at
    // or below the first power tick of the data.
    if (low <= 0)
      low = Math.Pow(logBase,
          FloorLog(ChartAxisTicks.PowerTicks(dataMin, dataMax, logBase).First(), logBase));

    // An authored maximum at or below the low bound would give a zero or negative span in log
    // space and divide by zero in Fraction. Widening to one decade keeps Max above Min: low 10
    // with base 10 gives high 100.
    if (high <= low)
      high = low * logBase;

    // The unit is always 1 because ticks step one whole power at a time. Passing logBase, which is
    // at least 2, is what makes IsLog true.
    return new ChartScale(low, high, 1, logBase);
  }

  /// <summary> The whole exponent of the highest power of the base at or below a positive value. </summary>
  private static double FloorLog(double value, double logBase) {
    var exponent = Math.Floor(Math.Log(value, logBase));
    return Math.Pow(logBase, exponent + 1) <= value ? exponent + 1 : exponent;
  }

  /// <summary> The linear axis's own automatic minimum: <c>0.0</c> for any data that spans zero or
  ///           only the non-negative range, else the data's own lowest value (Excel's rule). </summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  private static double AutoMinimum(double dataMin, double dataMax) =>
      dataMin >= 0 || NarrowPositive(dataMin, dataMax) ? 0 : dataMin;

  /// <summary> Whether the data is narrow relative to its own level (ratio at most ten): applies both
  ///           sides of the zero line, where <see cref="AutoMinimum"/>'s positive-data branch
  ///           misses. </summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  private static bool NarrowPositive(double dataMin, double dataMax) =>
      Math.Min(Math.Abs(dataMin), Math.Abs(dataMax)) / Math.Max(Math.Abs(dataMin), Math.Abs(dataMax))
          is var ratio && ratio <= ChartAxisTicks.NarrowPositiveRatio && Math.Min(dataMin, dataMax) >= 0;

  /// <summary> Builds a linear scale from resolved bounds and a positive unit: widens each side by one
  ///           unit to snap to a multiple of it, so every gridline starts or ends on a clean value,
  ///           and a marginal gap left on a side keeps room for its tick step while the data-vs-axis
  ///           overlay drawn over this axis lands exactly when its data reaches its own edge; a
  ///           bound equal to its own data's extreme is left exactly alone, so a marker always sits
  ///           on its own axis's edge, never one unit past it. </summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  private static ChartScale Build(double dataMin, double dataMax, double? fixedMin, double? fixedMax, double unit) {
    // A missing bound starts one unit beyond the data: dataMin 3 with unit 2 gives 1.
    var low = fixedMin ?? dataMin - unit;
    var high = fixedMax ?? dataMax + unit;
    // The exact comparison leaves a bound equal to the data extreme unsnapped. Any other bound
    // floors to a multiple of the unit: 1 / 2 floors to 0, so low becomes 0. The unit must be
    // positive, because a zero unit makes the division produce NaN.
    low = dataMin.Equals(low) ? low : Math.Floor(low / unit) * unit;
    // This mirrors the low side: dataMax 9 with unit 2 gives 11, then ceil(5.5) * 2 = 12.
    high = dataMax.Equals(high) ? high : Math.Ceiling(high / unit) * unit;

    // LogBase is left at its default 0, which marks the scale as linear.
    return new ChartScale(low, high, unit);
  }
}
