using Newtonsoft.Json.Linq;

namespace Lornetec.Sweeper.Types.Storage;

/// <summary>
/// Transforms a profile JSON object from one schema version to the next.
/// Implementations are registered in <see cref="ProfileMigrator.RegisteredMigrations"/>.
/// </summary>
internal interface IProfileMigration
{
    /// <summary>Source schema version (the version this migration reads).</summary>
    int FromVersion { get; }

    /// <summary>Target schema version (the version this migration produces).</summary>
    int ToVersion { get; }

    /// <summary>
    /// Returns the transformed JSON object. Implementations should mutate and return
    /// the same object when possible to avoid unnecessary allocations.
    /// </summary>
    JObject Migrate(JObject profileJson);
}
