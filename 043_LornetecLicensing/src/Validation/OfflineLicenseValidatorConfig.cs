using Lornetec.Utilities.NetStandard;

namespace Lornetec.Licensing.Validation;

/// <summary>
/// The two knowledge-of-the-product bits injected into the offline validator core,
/// so it stays branding-neutral.
/// </summary>
public sealed class OfflineLicenseValidatorConfig
{
	// Defaults accept no product and map every name to None, so an unconfigured
	// validator never reports a valid licence.
	public Func<string, bool> IsValidProduct { get; init; } = _ => false;
	/// <summary>
	/// Defaults also apply to any function left unset in an initializer, not only to a bare config.
	/// </summary>
	public Func<string, LicenseTier> TierOf { get; init; } = _ => LicenseTier.None;
}
