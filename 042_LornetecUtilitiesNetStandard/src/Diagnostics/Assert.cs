using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Lornetec.Utilities.NetStandard.Diagnostics;

/// <summary>
/// Invariant checks. A failing check throws <see cref="AssertionFailedException"/> while
/// <see cref="ExecutionFlags.RunAsserts"/> is on; with it off the checks are skipped.
/// </summary>
public static class Assert
{
    /// <summary>Checks that <paramref name="predicate"/> holds.</summary>
    /// <param name="message">Describes the condition; the caller's expression when omitted.</param>
    public static void That(
        bool predicate,
        string? message = null,
        [CallerArgumentExpression(nameof(predicate))] string? expression = null)
    {
        if (!predicate && ExecutionFlags.Instance.RunAsserts)
            Fail(message ?? expression);
    }

    /// <summary>
    /// Checks a condition that is costly to compute; it is evaluated only when asserts run.
    /// </summary>
    public static void That(
        Func<bool> predicate,
        string? message = null,
        [CallerArgumentExpression(nameof(predicate))] string? expression = null)
    {
        if (ExecutionFlags.Instance.RunAsserts && !predicate())
            Fail(message ?? expression);
    }

    /// <summary>Checks that <paramref name="value"/>, named <paramref name="name"/>, is not null.</summary>
    public static void IsNotNull(string name, [NotNull] object? value)
    {
        if (value is null && ExecutionFlags.Instance.RunAsserts)
            Fail(name + " is null");
    }

    /// <summary>Checks that a value the caller relies on has been set.</summary>
    public static void Known(
        [NotNull] object? value,
        [CallerArgumentExpression(nameof(value))] string? expression = null)
    {
        if (value is null && ExecutionFlags.Instance.RunAsserts)
            Fail((expression ?? "value") + " is not known");
    }

    private static void Fail(string? description) =>
        throw new AssertionFailedException(
            string.IsNullOrEmpty(description) ? "Assertion failed" : "Assertion failed: " + description);
}
