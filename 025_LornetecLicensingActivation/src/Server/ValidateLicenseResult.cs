namespace Lornetec.Licensing.Activation.Server;

/// <summary>Internal: drives recompress-now dispatch and is folded into <see cref="Activator.LicenseRenewalOutcome"/>.</summary>
internal enum ValidateLicenseResult
{
    /// <summary>
    /// Values are pinned explicitly to 0, 1 and 2, with Current as the default.
    /// </summary>
    Current = 0,
    Stale = 1,
    Unreachable = 2
}
