namespace Lornetec.Settings;

/// <summary>
/// Helpers for <see cref="TierScope"/>.
/// </summary>
internal static class TierScopeExtensions
{
    /// <summary>True when the user channel is allowed to write.</summary>
    public static bool IsUserWritable(this TierScope scope) =>
        scope == TierScope.UserOnly || scope == TierScope.Standard;
}
