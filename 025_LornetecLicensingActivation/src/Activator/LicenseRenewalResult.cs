namespace Lornetec.Licensing.Activation.Activator;

/// <summary>Outcome of <see cref="ILicenseActivator.RenewIfDue(LicenseRenewalTrigger)"/>.</summary>
public sealed record LicenseRenewalResult(LicenseRenewalOutcome Outcome, ProductKeyAttempt KeyAttempt)
{
    /// <summary>True when the outcome reflects a server round-trip failure. Equivalent to
    /// <c>Outcome == LapsedServerUnreachable || (Outcome == NoCachedLicense && KeyAttempt.UnreachableKey != null)</c>.</summary>
    public bool ServerUnreachable =>
        Outcome == LicenseRenewalOutcome.LapsedServerUnreachable ||
        (Outcome == LicenseRenewalOutcome.NoCachedLicense && KeyAttempt?.UnreachableKey != null);
}
