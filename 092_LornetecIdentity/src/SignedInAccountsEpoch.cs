namespace Lornetec.Identity;

using System.Threading;

/// <summary>
/// Process-wide freshness marker for consumer caches derived from identity.
/// The token/profile cache services compare this between their network refreshes to
/// purge user-scoped GUIDs on sign-out/account-switch without making every domain
/// cache depend on a host-specific identity profile.
/// </summary>
public static class SignedInAccountsEpoch
{
    /// <summary>
    /// Starts at zero; readers only compare values for change, never the magnitude.
    /// </summary>
    private static long current;

    /// <summary>Current identity account-surface epoch.</summary>
    public static long Current => Volatile.Read(in current);

    /// <summary>Advance after sign-in, account switch, sign-out, or a bulk account purge.</summary>
    public static void Bump() => Interlocked.Increment(ref current);
}
