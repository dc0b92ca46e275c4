namespace Lornetec.Settings;

/// <summary>Selects which storage tiers a settings read consults.</summary>
public enum TierScope
{
    /// <summary>User values only.</summary>
    UserOnly = 0,

    /// <summary>Policies and user values.</summary>
    Standard = 1,

    /// <summary>Administrator-managed read.</summary>
    AdminManaged = 2,

    /// <summary>User policy and user values.</summary>
    UserPolicyOnly = 3,
}
