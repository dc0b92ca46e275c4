namespace Lornetec.Utilities.NetStandard.Extensions;

/// <summary>
/// Scope helpers for building a value and acting on it in one expression.
/// </summary>
public static class ScopeExtensions
{
    /// <summary>Runs <paramref name="action"/> on <paramref name="value"/> and returns the value.</summary>
    public static T Also<T>(this T value, Action<T> action)
    {
        action(value);
        return value;
    }
}
