/*
 * Keeps user-tier values in one dictionary keyed by namespace and key, and every other tier's
 * values in a second keyed by tier as well. Reads walk a tier order chosen by scope and return the
 * first value of the requested type, with its tier. Interface writes always land in the user tier.
 * SharingUserTier makes a backend that sees the same user dictionary but has its own empty
 * dictionary for the other tiers.
 */
namespace Lornetec.Settings;

/// Keeps every tier's settings in memory. The user tier can be shared with another instance.
public sealed class InMemorySettingsBackend : ISettingsBackend
{
	private readonly Dictionary<(string Namespace, string Key), object> _user;
	private readonly Dictionary<(SettingTier Tier, string Namespace, string Key), object> _other = new();

	private InMemorySettingsBackend(Dictionary<(string Namespace, string Key), object> user) => _user = user;

	public InMemorySettingsBackend() : this(new()) { }

	/// <summary>
	/// Policy tiers come before User, so a policy value wins. UserPolicyOnly skips MachinePolicy,
	/// and any other scope reads UserPolicy, then MachinePolicy, then User.
	/// </summary>
	private static SettingTier[] ReadListFor(TierScope scope) => scope switch
	{
		TierScope.UserOnly => [SettingTier.User],
		TierScope.UserPolicyOnly => [SettingTier.UserPolicy, SettingTier.User],
		_ => [SettingTier.UserPolicy, SettingTier.MachinePolicy, SettingTier.User],
	};

	public SettingsNamespace Namespace(string keyNamespace)
		=> new(keyNamespace, this);

	// Not a second store: the user-level set is shared by reference.
	public InMemorySettingsBackend SharingUserTier() => new(_user);

	public void Set(SettingTier tier, string keyNamespace, string key, object value)
	{
		if (tier == SettingTier.User)
			_user[(keyNamespace, key)] = value;
		else
			_other[(tier, keyNamespace, key)] = value;
	}

	public bool TryGet(SettingTier tier, string keyNamespace, string key, out object value)
		=> tier == SettingTier.User
			? _user.TryGetValue((keyNamespace, key), out value!)
			: _other.TryGetValue((tier, keyNamespace, key), out value!);

	bool ISettingsBackend.TryReadBool(string ns, string key, TierScope scope, out bool value, out SettingTier tier)
		=> ReadInMemory(ns, key, scope, out value, out tier);
	bool ISettingsBackend.TryReadInt(string ns, string key, TierScope scope, out int value, out SettingTier tier)
		=> ReadInMemory(ns, key, scope, out value, out tier);
	bool ISettingsBackend.TryReadString(string ns, string key, TierScope scope, out string value, out SettingTier tier)
	{
		if (ReadInMemory(ns, key, scope, out value, out tier))
			return true;
		// On a miss ReadInMemory leaves null, so an empty string is returned instead.
		value = string.Empty;
		return false;
	}

	private bool ReadInMemory<T>(string ns, string key, TierScope scope, out T value, out SettingTier tier)
	{
		foreach (var t in ReadListFor(scope))
		{
			// A value of another type is skipped rather than failing; for example, an int under
			// UserPolicy read as bool falls through to User.
			if (TryGet(t, ns, key, out var raw) && raw is T v)
			{
				value = v;
				tier = t;
				return true;
			}
		}
		value = default!;
		tier = SettingTier.Default;
		return false;
	}

	void ISettingsBackend.WriteBool(string ns, string key, bool value)     => Set(SettingTier.User, ns, key, value);
	void ISettingsBackend.WriteInt(string ns, string key, int value)       => Set(SettingTier.User, ns, key, value);
	void ISettingsBackend.WriteString(string ns, string key, string value) => Set(SettingTier.User, ns, key, value);

	bool ISettingsBackend.HasExplicitValue(string ns, string key, TierScope scope)
	{
		// Type is ignored here, so a value the typed reads would skip still counts as explicit.
		foreach (var t in ReadListFor(scope))
			if (TryGet(t, ns, key, out _))
				return true;
		return false;
	}
}
