using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Lornetec.PDF.Extensions;

/// <summary>
/// Internal consistency checks for the PDF layer.
/// </summary>
internal static class Tracing
{
    /// <summary>
    /// Throws when <paramref name="condition"/> is false, naming the failed expression.
    /// </summary>
    public static void Assert(
        [DoesNotReturnIf(false)] bool condition,
        [CallerArgumentExpression(nameof(condition))] string? expression = null)
    {
        if (!condition)
            throw new InvalidOperationException("Assertion failed: " + expression);
    }
}
