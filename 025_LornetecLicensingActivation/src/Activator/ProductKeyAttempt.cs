namespace Lornetec.Licensing.Activation.Activator;

/// <summary>
/// Result of running the policy-then-HKLM-then-HKCU key chain for one <see cref="KeyOrigin"/>.
/// At most one of the fields outcome is set; <see cref="Succeeded"/> is true when <see cref="ActivatedKey"/> is non-null.
/// </summary>
public sealed record ProductKeyAttempt
{
    /// <summary>No keys exist in this origin's chain, or every key was refused.</summary>
    public static readonly ProductKeyAttempt AllRefused = new();

    /// <summary>Key the server validated, or <c>null</c> if no key was activated.</summary>
    public string? ActivatedKey { get; init; }

    /// <summary>
    /// Key that hit a server outage during the chain. Mutually exclusive with <see cref="ActivatedKey"/>; 
    /// when the chain refuses on outcome but no key triggered an outage, both are null.
    /// </summary>
    public string? UnreachableKey { get; init; }

    /// <summary>Human-readable message accompanying <see cref="UnreachableKey"/>; <c>null</c> when the chain did not hit a server outage.</summary>
    public string? UnreachableMessage { get; init; }

    /// <summary>
    /// Only ActivatedKey decides success; a set UnreachableKey with a null ActivatedKey still
    /// counts as failed, as does AllRefused.
    /// </summary>
    public bool Succeeded => ActivatedKey is not null;
}
