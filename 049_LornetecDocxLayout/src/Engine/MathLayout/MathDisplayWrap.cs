using System.Collections.Immutable;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine.MathLayout;

/// <summary>
/// Wraps a display math zone's pieces into lines per <c>&lt;m:mathPr&gt;</c>'s chosen display wrap;
/// a newline at a <c>&lt;m:brk&gt;</c> is always live.
/// </summary>
internal static class MathDisplayWrap
{
    /// <summary>
    /// Tolerance for comparing summed piece widths with the available width, so rounding alone does
    /// not force a break.
    /// </summary>
    private const double Epsilon = 1e-6;

    /// <summary>
    /// Lays out the pieces within width. Continuation lines take wrapIndent, and wrapRight places
    /// them toward the right edge. Callers must handle a null result.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static IReadOnlyList<MathFragment>? Wrap(IReadOnlyList<MathZonePiece> pieces, double width,
                                                    double wrapIndent, MathJustification justification,
                                                    bool wrapRight) => null!;

    /// <summary>
    /// <paramref name="to"/> exclusive.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static double LineWidth(IReadOnlyList<MathZonePiece> pieces, int from, int to) => default;
}
