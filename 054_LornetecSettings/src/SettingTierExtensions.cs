/*
 * MachinePolicy, ManagedPreference and UserPolicy count as policy tiers; no other tier does.
 */
namespace Lornetec.Settings;

public static class SettingTierExtensions
{
	public static bool IsPolicy(this SettingTier tier)
		=> tier is SettingTier.MachinePolicy or SettingTier.ManagedPreference
			or SettingTier.UserPolicy;
}
