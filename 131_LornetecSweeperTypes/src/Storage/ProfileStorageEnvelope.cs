using Newtonsoft.Json.Linq;

namespace Lornetec.Sweeper.Types.Storage;

/// <summary>
/// Intermediate representation of the raw file before profile migration runs.
/// Contains the outer envelope fields (version, defaultProfileId) plus the
/// profiles as raw JObjects so they can be migrated independently.
/// This keeps <see cref="ProfileStorageParser"/> focused on
/// deserialization and the envelope version check — without needing to
/// know about profile migration or domain conversion.
/// </summary>
internal class ProfileStorageEnvelope
{
    /// <summary>
    /// Already checked by the parser to equal LatestProfileVersion.
    /// </summary>
    public int Version { get; init; }

    /// <summary>
    /// Empty when the file names no default profile.
    /// </summary>
    public string DefaultProfileId { get; init; } = "";

    /// <summary>
    /// Kept as raw JObjects so each profile can be migrated and fail on its own.
    /// </summary>
    public List<JObject> RawProfiles { get; init; } = [];
}
