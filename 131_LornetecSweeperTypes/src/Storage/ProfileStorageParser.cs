using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lornetec.Sweeper.Types.Storage;

internal static class ProfileStorageParser
{
    /// <summary>
    /// Returns <c>null</c> if the file has no version (not
    /// a profile storage file).  Throws
    /// <see cref="JsonSerializationException"/> if the declared version is
    /// not one this build supports.
    /// </summary>
    /// <param name="json">Raw file contents.</param>
    /// <returns>
    /// A populated <see cref="ProfileStorageEnvelope"/> with version,
    /// defaultProfileId, and raw profile JObjects ready for migration;
    /// or <c>null</c> for a non-profile JSON file.
    /// </returns>
    /// <exception cref="JsonSerializationException">
    /// The declared version is not one this build supports.
    /// </exception>
    public static ProfileStorageEnvelope? TryParse(string json)
    {
        // Invalid JSON or a root that is not an object throws here rather than returning null.
        var jObject = JObject.Parse(json);
        var version = jObject["version"]?.Value<int>();

        // A file without a top-level "version" is treated as not being a profile file.
        if (version is null)
        {
            return null;
        }

        // Only the latest envelope version is accepted. Older and newer versions alike are
        // rejected here, before any profile migration runs.
        if (version != ProfileStorageMigrator.LatestProfileVersion)
        {
            throw new JsonSerializationException(
                $"Unknown profile storage version: {version}");
        }

        var defaultProfileId = jObject["defaultProfileId"]?.Value<string>() ?? "";
        // A missing or non-array "profiles" yields no profiles rather than an error.
        var profilesArray = jObject["profiles"] as JArray ?? [];

        return new ProfileStorageEnvelope
        {
            Version = version.Value,
            DefaultProfileId = defaultProfileId,
            RawProfiles = profilesArray.OfType<JObject>().ToList()
        };
    }
}
