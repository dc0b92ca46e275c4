using Lornetec.Dms.Quaritra;
using Lornetec.Sweeper.UI.Shell.Settings;

namespace Lornetec.Sweeper.UI.Shell.Dms;

/// <summary>
/// Renvobex 365 integration is opt-in.
/// </summary>
internal static class QuaritraEnablement
{
	public const string NotEnabledReason = "Renvobex 365 integration is not enabled.";

	/// <summary>
	/// True only when the toggle is on and at least one tenant is configured.
	/// </summary>
	public static bool IsEffectivelyEnabled => EffectiveEnabled(
		SweeperQuaritraSettings.Enabled.Value,
		SweeperQuaritraSettings.TenantsJson.Value);

	/// <summary>
	/// A saved tenant list means nothing while the toggle is off, and the toggle means nothing with
	/// no tenants.
	/// </summary>
	internal static bool EffectiveEnabled(bool enabled, string? tenantsJson) =>
		enabled && QuaritraTenants.HasAny(tenantsJson);

	/// <summary>
	/// Empty string when no default tenant resolves, so callers never see null.
	/// </summary>
	public static string DefaultTenantUrl =>
		QuaritraTenants.ResolveDefaultUrl(SweeperQuaritraSettings.TenantsJson.Value) ?? string.Empty;
}
