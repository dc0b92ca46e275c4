using System;
using Lornetec.Docx.Layout.Engine;

namespace Lornetec.Bind.Conversion;

/// <summary>
/// Adapts a caller's <c>double</c> progress callback to the layout engine's
/// <see cref="IProgress{T}"/> contract. Bridging here keeps the public
/// surface free of engine types.
/// </summary>
/// <remarks>
/// <para>
/// Fraction is the per-document 0..1 scalar the public API promises.
/// We map (with <c>L</c> = pages laid out so far, <c>R</c> = pages
/// rendered, <c>T</c> = total pages):
/// </para>
/// <list type="bullet">
///   <item><description><b>Idle:</b> fraction = 0.</description></item>
///   <item><description><b>Layout, T unknown:</b> fraction = 0.1 +
///     0.7 * L / (L + 4). This approaches 0.8 without reaching it, so
///     render has room to finish.</description></item>
///   <item><description><b>Layout, T known:</b> fraction = 0.8.</description></item>
///   <item><description><b>Any later stage:</b> fraction = 0.8 + 0.2 * R /
///     max(1, T), falling back to R when T is unknown.</description></item>
/// </list>
/// </remarks>
internal sealed class LayoutFraction : IProgress<LayoutProgress>
{
    private readonly Action<double> report;

    public LayoutFraction(Action<double> report)
    {
        this.report = report;
    }

    public void Report(LayoutProgress value)
    {
        // Worked numbers: with T unknown, L = 4 gives 0.1 + 0.7 * 4 / 8 = 0.45. In later stages, T
        // = 10 and R = 5 give 0.9. With T unknown the denominator is R itself, so any R of 1 or
        // more reports 1.0 and R = 0 reports 0.8.
        double fraction = value.Stage switch
        {
            LayoutStage.Parsing => 0,
            LayoutStage.Layout when value.TotalPages is null =>
                0.1 + 0.7 * value.PagesLaidOut / (value.PagesLaidOut + 4),
            LayoutStage.Layout => 0.8,
            _ => 0.8 + 0.2 * value.PagesRendered /
                Math.Max(1, value.TotalPages ?? value.PagesRendered),
        };
        report(fraction);
    }
}
