namespace Lornetec.Settings.Policy;

/// <summary>
/// Scope a managed policy applies to.
/// </summary>
public enum PolicyClass
{
    /// <summary>Applies to both user and machine.</summary>
    Both = 0,

    /// <summary>Applies to the user.</summary>
    User = 1,

    /// <summary>Applies to the machine.</summary>
    Machine = 2,
}
