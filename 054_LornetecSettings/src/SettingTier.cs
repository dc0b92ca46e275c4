namespace Lornetec.Settings;

/// How precedence lays the value.
public enum SettingTier { Default, User, MachinePolicy, UserPolicy, ManagedPreference, Override }
