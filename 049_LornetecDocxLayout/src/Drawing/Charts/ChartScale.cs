namespace Lornetec.Docx.Layout.Drawing.Charts;

using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Formats.Tar;
using System.IO.Pipes;
using System.Net.Mime;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using Lornetec.Docx.Layout.Fonts;

/// <summary> An axis's own resolved linear scale (DrawingML chap21 ch.21.2.2.212: <c>a:scaling/a:min</c>
///           and <c>a:max</c>, and <c>a:majorUnit</c>): the value range the axis spans, its tick
///           interval, and the logarithmic base, for the renderers' own plot-region coordinate
///           mapping and tick-marker/gridline/axis-title placement. </summary>
///
/// <param name="Min"> The lower value bound of the axis, a finite number below <see cref="Max"/>. </param>
/// <param name="Max"> The upper value bound of the axis, a finite number above <see cref="Min"/>. </param>
/// <param name="MajorUnit"> The interval between ticks along the value-axis direction: a finite
///                          positive number for a linear axis (the plot region's own pixel extent is
///                          the <see cref="Span"/> it spans), always <c>1</c> for a logarithmic axis
///                          (each tick falls on a whole-number power of <see cref="LogBase"/>). </param>
/// <param name="LogBase"> The axis's own logarithmic base (ch.21.2.2.161's <c>a:logBase</c>), a
///                        finite number of at least 2, or <c>0</c> for a linear axis. </param>
///
internal readonly record struct ChartScale(double Min, double Max, double MajorUnit, double LogBase = 0) {
  /// <summary> The full value range this axis spans, <see cref="Max"/> less <see cref="Min"/>: never
  ///           zero, both are finite and distinct. </summary>
  public double Span => Max - Min;

  /// <summary> Whether this axis's own value mapping is logarithmic: <see cref="LogBase"/> is at least
  ///           2 only then, so existing linear-axis callers need no change. </summary>
  public bool IsLog => LogBase >= 2;

  /// <summary> Returns the 0-to-1 position of a value along this axis: linear against the
  ///           <see cref="Span"/>, or against the same span in <c>log(LogBase,)</c> space for a
  ///           logarithmic axis. The caller maps this fraction onto its own plot-region pixel extent,
  ///           reversing direction only for a vertical axis (its own origin is at Max, the top). </summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  public double Fraction(double value) =>
      IsLog ? (Math.Log(value, LogBase) - Math.Log(Min, LogBase)) /
              (Math.Log(Max, LogBase) - Math.Log(Min, LogBase)) : (value - Min) / Span;

  /// <summary> Every tick that falls on this axis's own visible range: the renderers' own
  ///           <see cref="ChartAxisTicks.Ticks"/> and <see cref="ChartAxisTicks.PowerTicks"/>. </summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  public IEnumerable<double> Ticks() =>
      IsLog ? ChartAxisTicks.PowerTicks(Min, Max, LogBase) : ChartAxisTicks.Ticks(Min, Max, MajorUnit);
}
