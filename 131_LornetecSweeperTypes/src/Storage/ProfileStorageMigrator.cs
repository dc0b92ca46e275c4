using Newtonsoft.Json.Linq;

namespace Lornetec.Sweeper.Types.Storage;

/// <summary>
/// Pure function: converts a <see cref="ProfileStorageEnvelope"/> into a
/// <see cref="ProfileCollection"/> by running each profile's raw JSON through
/// the explicit migration chain and then converting the latest
/// <see cref="ProfileStorageDtoV1"/> to domain objects.
///
/// To add a new storage version:
///   1. Create <c>ProfileStorageDtoV(N+1)</c>
///   2. Create <c>ProfileStorageMigrationV(N)To(N+1)</c> implementing
///      <see cref="IProfileMigration"/>
///   3. Add it to <see cref="ProfileMigrations"/>
///   4. Update <see cref="LatestProfileVersion"/>
///   5. Update the <see cref="LatestProfileStorageConverter"/>
///   6. Pin old JSON fixtures as round-trip tests (<c>testdata/vN/</c>)
/// </summary>
internal static class ProfileStorageMigrator
{
    /// <summary>
    /// The current (latest) profile storage version. Must equal the
    /// ToVersion of the last migration and the version of the DTO
    /// supported by <see cref="LatestProfileStorageConverter"/>.
    /// </summary>
    public const int LatestProfileVersion = 1;

    /// <summary>
    /// Ordered list of migrations that produce DtoV1.
    /// Must be empty while LatestProfileVersion is 1.
    /// </summary>
    private static readonly IReadOnlyList<IProfileMigration> ProfileMigrations = [];

    /// <summary>
    /// Checks the chain once, on first use of the class; a broken chain fails every call as a type
    /// initialization error instead of mis-migrating single profiles.
    /// </summary>
    static ProfileStorageMigrator()
    {
        ValidateChainIntegrity(ProfileMigrations);
    }

    /// <summary>
    /// Converts a <see cref="ProfileStorageEnvelope"/> into a
    /// <see cref="ProfileCollection"/> by migrating each raw profile JSON
    /// to the latest version and converting it to domain objects.
    ///
    /// Profiles that fail migration or domain conversion are added to
    /// <see cref="ProfileCollection.ErrorProfiles"/> instead of
    /// <see cref="ProfileCollection.Profiles"/>, so one corrupt profile
    /// never deletes the rest.
    /// </summary>
    public static ProfileCollection ToDomain(ProfileStorageEnvelope envelope)
    {
        // Every raw profile ends up in exactly one of these two lists.
        var profiles = new List<Profile>();
        var errorProfiles = new List<ErrorProfile>();

        foreach (var rawJObject in envelope.RawProfiles)
        {
            try
            {
                // A profile without "version" counts as 1. A value that is not an integer throws
                // here and is caught below, so that profile becomes an error profile.
                var profileVersion = rawJObject["version"]?.Value<int>() ?? 1;
                var dtoV1 = MigrateProfile(rawJObject, profileVersion).ToObject<ProfileStorageDtoV1>()
                            ?? throw new InvalidOperationException("Deserialized profile DTO was null");

                profiles.Add(LatestProfileStorageConverter.ProfileToDomain(dtoV1));
            }
            catch (Exception ex)
            {
                // Id falls back to "" and Name may stay null, so a profile that failed before
                // conversion can still be listed.
                var rawId = (rawJObject["id"] as JValue)?.Value<string>() ?? "";
                var rawName = (rawJObject["name"] as JValue)?.Value<string>();

                errorProfiles.Add(new ErrorProfile
                {
                    Id = rawId,
                    Name = rawName,
                    Error = ex.Message,
                    RawJson = rawJObject
                });
            }
        }

        return new ProfileCollection
        {
            DefaultProfileId = envelope.DefaultProfileId,
            Profiles = profiles,
            ErrorProfiles = errorProfiles
        };
    }

    /// <summary>
    /// Runs the raw JSON through all applicable migrations from the
    /// file's stored version up to <see cref="LatestProfileVersion"/>.
    /// </summary>
    private static JObject MigrateProfile(JObject jObject, int fromVersion)
    {
        var current = jObject;

        // Runs every migration whose FromVersion is at or above the profile's version, in list
        // order. With the empty list every profile passes through unchanged.
        foreach (var migration in ProfileMigrations.Where(m => m.FromVersion >= fromVersion))
        {
            current = migration.Migrate(current);
        }

        // Each migration must write the new "version" into its output; a missing value counts as
        // 1, as on input.
        var outputVersion = current["version"]?.Value<int>() ?? 1;

        if (outputVersion != LatestProfileVersion)
        {
            throw new InvalidOperationException(
                $"Profile migration chain did not reach version {LatestProfileVersion} (got {outputVersion})");
        }

        return current;
    }

    private static void ValidateChainIntegrity(IReadOnlyList<IProfileMigration> migrations)
    {
        for (var i = 0; i < migrations.Count; i++)
        {
            var current = migrations[i];

            // Every step advances exactly one version, e.g. 2 to 3; skipping versions is rejected.
            if (current.ToVersion != current.FromVersion + 1)
            {
                throw new InvalidOperationException(
                    $"Migration {current.GetType().Name} has FromVersion={current.FromVersion} " +
                    $"and ToVersion={current.ToVersion}, but ToVersion must be FromVersion + 1");
            }

            // Consecutive steps must join: the previous ToVersion must equal this FromVersion.
            if (i > 0 && current.FromVersion != migrations[i - 1].ToVersion)
            {
                throw new InvalidOperationException(
                    $"Migration chain gap: {migrations[i - 1].GetType().Name} outputs version " +
                    $"{migrations[i - 1].ToVersion}, but {current.GetType().Name} expects version {current.FromVersion}");
            }
        }
    }
}
