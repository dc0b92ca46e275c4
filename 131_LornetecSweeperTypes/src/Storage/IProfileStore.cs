using System.Collections.Generic;
using Lornetec.Sweeper.Engine.Policies;

namespace Lornetec.Sweeper.Types.Storage;

/// <summary>
/// Abstraction over the profile store so callers
/// can consume profiles without depending on the concrete <c>ProfileStore</c> type.
/// </summary>
public interface IProfileStore
{
    /// <summary>
    /// Loads the profile store from the layered directories,
    /// migrating from <c>tabs.json</c> if needed.
    /// </summary>
    ProfileLoadResult Load();

    /// <summary>
    /// Resolves a <see cref="IPolicy"/> from a stored profile by ID, merged with document overrides.
    /// </summary>
    IPolicy ResolvePolicy(string? profileId = null, IEnumerable<PolicyOverride>? overrides = null);

    /// <summary>
    /// Creates a new user profile from an untracked rule set.
    /// </summary>
    void CreateProfile(string name);

    /// <summary>
    /// Deletes a user profile.
    /// </summary>
    void DeleteProfile(string id);

    /// <summary>
    /// Renames a user profile.
    /// </summary>
    void RenameProfile(string id, string newName);

    /// <summary>
    /// Sets the default profile.
    /// </summary>
    void SetDefaultProfile(string id);

    /// <summary>
    /// Overwrites the rules for a user profile.
    /// </summary>
    void UpdateProfileRules(string id, List<PolicyRule> rules);

    /// <summary>
    /// Removes the entire user directory so all profiles revert to defaults.
    /// </summary>
    void Reset();
}
