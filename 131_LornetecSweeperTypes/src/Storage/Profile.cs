/*
 * Domain types for cleaning profiles: a profile with its rules, an entry for a profile that
 * carries an error, a collection holding both, and a not-found exception.
 */
using Lornetec.Sweeper.Engine.Policies;
using Newtonsoft.Json.Linq;

namespace Lornetec.Sweeper.Types.Storage;

public class Profile
{
    public const string DefaultProfileName = "Standard Clean";

    public required string Id { get; init; } = Guid.NewGuid().ToString();
    public required string Name { get; init; } = DefaultProfileName;
    public required ProfileType Type { get; init; } = ProfileType.User;
    public DateTime? Created { get; init; }
    public DateTime? Updated { get; init; }
    /// <summary>
    /// This is the only settable member, so a profile's rule list can be replaced after
    /// construction.
    /// </summary>
    public List<PolicyRule> Rules { get; set; } = [];
}

public class ErrorProfile
{
    public required string Id { get; init; } = "";
    public required string Name { get; init; }
    public required string Error { get; init; } = "";
    /// <summary>
    /// Keeps the JSON object that belongs to the errored profile.
    /// </summary>
    internal JObject RawJson { get; init; } = new();
}

/// <summary>
/// The ICollection members act only on Profiles. Enumeration, Count, Add, Remove and Clear never
/// touch ErrorProfiles.
/// </summary>
public class ProfileCollection : ICollection<Profile>
{
    /// <summary>
    /// This is a plain string, and nothing here checks it against the Ids in Profiles.
    /// </summary>
    public string DefaultProfileId { get; init; } = "";

    public List<Profile> Profiles { get; init; } = [];
    public List<ErrorProfile> ErrorProfiles { get; init; } = [];

    public IEnumerator<Profile> GetEnumerator() => Profiles.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    public void Add(Profile item) => Profiles.Add(item);
    public void Clear() => Profiles.Clear();
    public bool Contains(Profile item) => Profiles.Contains(item);
    public void CopyTo(Profile[] array, int arrayIndex) => Profiles.CopyTo(array, arrayIndex);
    public bool Remove(Profile item) => Profiles.Remove(item);
    public int Count => Profiles.Count;
    public bool IsReadOnly => false;
}

public class ProfileNotFoundException : Exception
{
    /// <summary>
    /// Carries the requested name so that callers can report it without parsing Message.
    /// </summary>
    public string ProfileName { get; }

    public ProfileNotFoundException(string profileName)
        : base($"Profile '{profileName}' was not found.")
    {
        ProfileName = profileName;
    }
}
