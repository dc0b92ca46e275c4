/*
 * Reads and writes redline profiles through a named settings namespace. The settings are nine
 * admin-managed profile slots, each paired with a team-name slot, an admin base profile, user-only
 * V3 and legacy containers, and standard-tier values for the default profile name, the user's team
 * and an admin-only flag. User profiles are read from V3 and fall back to legacy, and a legacy hit
 * is written back as V3. Admin and base profiles come back marked read-only, and admin profiles
 * are filtered by team. Saving drops read-only profiles, sends one telemetry record per remaining
 * profile and overwrites V3. All setting objects are static, and each instance holds only a
 * loader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Profiles.Serialization;
using Lornetec.CompareTool.Profiles.Serialization.V1;
using Lornetec.CompareTool.Profiles.Serialization.V2;
using Lornetec.ExceptionHandling;
using Lornetec.Json;
using Lornetec.Settings;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.CompareTool.Profiles;

public class RedlineProfileRepository
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(RedlineProfileRepository));

    private readonly RedlineProfileLoader redlineProfileLoader;

    private static readonly TelemetrySettingsNamespace SettingsNamespace = new("RedlineProfiles");
    private static readonly IEnumerable<StringSetting> AdminProfiles;
    private static readonly IEnumerable<StringSetting> AdminProfilesTeamNames;
    private static readonly StringSetting BaseProfile;
    private static readonly StringSetting LegacyProfiles;
    private static readonly StringSetting ProfilesV3;
    private static readonly StringSetting DefaultProfileNameSetting;
    private static readonly StringSetting UserTeamName;
    private static readonly BooleanSetting AdminBaseProfilesOnly;

    /// <summary>
    /// AdminProfiles and AdminProfilesTeamNames are lazy Select queries. Each enumeration therefore
    /// calls LoadString again, for keys AdminRedlineProfile1 to AdminRedlineProfile9.
    /// </summary>
    static RedlineProfileRepository()
    {
        AdminProfiles = Enumerable.Range(1, 9)
            .Select(i => SettingsNamespace.LoadString($"AdminRedlineProfile{i}", "", TierScope.AdminManaged));

        // This sequence is index-aligned with AdminProfiles, so the Zip calls pair slot i with
        // team i, giving nine pairs.
        AdminProfilesTeamNames = Enumerable.Range(1, 9)
            .Select(i => SettingsNamespace.LoadString($"AdminRedlineProfile{i}Team", "",
                TierScope.AdminManaged));

        BaseProfile = SettingsNamespace.LoadString("BaseRedlineProfile", "", TierScope.AdminManaged);
        LegacyProfiles = SettingsNamespace.LoadString("RedlineProfiles", "", TierScope.UserOnly);
        ProfilesV3 = SettingsNamespace.LoadString("RedlineProfilesV3", "", TierScope.UserOnly);
        DefaultProfileNameSetting = SettingsNamespace.LoadString("DefaultProfileName", "Basic", TierScope.Standard);
        UserTeamName = SettingsNamespace.LoadString("UserTeamName", string.Empty, TierScope.Standard);
        AdminBaseProfilesOnly = SettingsNamespace.Bool("AdminBaseProfilesOnly", false, TierScope.Standard);
    }

    internal static string CurrentDefaultProfileName => DefaultProfileNameSetting.Value;

    internal static IDictionary<string, object> Export()
    {
        return SettingsNamespace.Export();
    }

    public RedlineProfileRepository(
        IDesktopSettingsProvider desktopSettings, IFrontendSettingsProvider frontendSettings)
    {
        this.redlineProfileLoader = new RedlineProfileLoader(desktopSettings, frontendSettings);
    }

    /// <summary>
    /// When data came from the legacy value, it is saved as V3 so that later calls take the V3
    /// path. The save result is ignored, so on failure the list is still returned and the migration
    /// is tried again next time.
    /// </summary>
    internal IEnumerable<RedlineProfileSettings> GetUserProfiles()
    {
        var profiles = LoadWithFallback(ProfilesV3.Value, LegacyProfiles.Value, redlineProfileLoader, out var loadedFromLegacy)
            .ToList();
        if (loadedFromLegacy)
        {
            SaveProfiles(profiles);
        }

        return profiles;
    }

    /// <summary>
    /// Returns the user-saved profiles. V3, if present and parseable to ≥1 profile,
    /// wins outright. Otherwise, the legacy profiles are used as the fallback. The separation makes the
    /// two source shapes independently testable; <see cref="GetUserProfiles"/> is the
    /// orchestrating wrapper that adds the write-back side effect at the call-site.
    /// </summary>
    /// <remarks>
    /// Empty V3 (raw set but no parseable profiles) falls through to the legacy profiles so a user
    /// whose V3 was wiped (or failed to parse to anything content-bearing) doesn't
    /// lose all recoverable history.
    /// </remarks>
    internal static IEnumerable<RedlineProfileSettings> LoadWithFallback(
        string? v3Json, string? legacyJson, RedlineProfileLoader loader, out bool loadedFromLegacy)
    {
        // Both container loads below also run the loader's global lift, so a fallback lifts from
        // both the V3 and the legacy data.
        if (!string.IsNullOrWhiteSpace(v3Json))
        {
            var v3Profiles = loader.LoadProfileContainer(v3Json).ToList();
            // A V3 value that is set but yields no loadable profiles falls through to legacy.
            if (v3Profiles.Count > 0)
            {
                loadedFromLegacy = false;
                return v3Profiles;
            }
        }

        // Example: V3 is empty and legacy is whitespace, so the result is an empty array and
        // loadedFromLegacy is false.
        if (string.IsNullOrWhiteSpace(legacyJson))
        {
            loadedFromLegacy = false;
            return Array.Empty<RedlineProfileSettings>();
        }

        var legacyProfiles = loader.LoadProfileContainer(legacyJson).ToList();
        // This is true only when legacy produced at least one profile, so legacy data that fails
        // to parse never triggers a write-back.
        loadedFromLegacy = legacyProfiles.Count > 0;
        return legacyProfiles;
    }

    internal IEnumerable<RedlineProfileSettings> GetAdminProfiles()
    {
        var userTeamName = UserTeamName.Value;

        // The result is lazy: every enumeration parses all nine slots again. Team filtering
        // happens after loading, so slots that do not match are still parsed.
        return Enumerable.Zip(AdminProfiles, AdminProfilesTeamNames)
            .Select(profileTeamTuple =>
            {
                var profileJson = profileTeamTuple.First.Value;
                // A slot that fails to parse or migrate gives null and is dropped by WhereNotNull.
                var redlineProfile = redlineProfileLoader.LoadProfile(profileJson);
                if (redlineProfile is null)
                {
                    return null;
                }

                // The copy is marked read-only so SaveProfiles leaves it out, and it takes its
                // team from the paired slot.
                return redlineProfile with
                {
                    ReadOnly = true,
                    TeamName = profileTeamTuple.Second.Value,
                };
            })
            .WhereNotNull()
            .Where(p => IsApplicableForUser(p.TeamName, userTeamName));
    }

    /// <summary>
    /// Admin profile serving filter. A profile is served when the user's team is <c>"*"</c>,
    /// when the profile has no team, or when its team equals the configured <c>UserTeamName</c>.
    /// </summary>
    private static bool IsApplicableForUser(string? profileTeam, string? userTeamName) =>
        userTeamName == "*" || profileTeam.IsNullOrEmpty() || profileTeam == userTeamName;

    /// <summary>
    /// Returns the parsed base profile and the admin profiles that apply to the user's team,
    /// both projected to the V2 DTO shape.
    /// </summary>
    internal static (RedlineProfileDtoV2?, IReadOnlyList<RedlineProfileDtoV2>) GetLegacyAdminProfileDtos()
    {
        var userTeamName = UserTeamName.Value;

        // Unlike GetAdminProfiles, team filtering happens before parsing, so slots that do not
        // match are never parsed.
        var adminProfileDtos = Enumerable.Zip(AdminProfiles, AdminProfilesTeamNames)
            .Where(profileTeamTuple => IsApplicableForUser(profileTeamTuple.Second.Value, userTeamName))
            .Select(profileTeamTuple => ParseLegacyDto(profileTeamTuple.First.Value))
            .WhereNotNull()
            .ToList();

        // The base profile is not team-filtered and is null when its slot does not parse.
        return (ParseLegacyDto(BaseProfile.Value), adminProfileDtos);
    }

    internal static RedlineProfileDtoV2? ParseLegacyDto(string? raw)
    {
        if (!RedlineProfileParser.TryParseProfileDto(raw, out var dto))
        {
            return null;
        }

        // V1 is projected to V2 and V2 is returned as is. Any other DTO type gives null.
        return dto switch
        {
            RedlineProfileDtoV1 v1 => RedlineProfileLoader.ProjectToV2(v1),
            RedlineProfileDtoV2 v2 => v2,
            _ => null,
        };
    }

    internal RedlineProfileSettings? GetBaseProfile()
    {
        var baseProfile = redlineProfileLoader.LoadProfile(BaseProfile.Value);
        if (baseProfile == null)
        {
            return null;
        }

        // Marked read-only so it is never written into the user's V3 value.
        return baseProfile with
        {
            ReadOnly = true,
        };
    }

    internal RedlineProfileSettings? ParseUserProfile(string serialized)
    {
        return redlineProfileLoader.LoadProfile(serialized);
    }

    /// <summary>
    /// Saves the editable profiles in the latest container format and reports each of them to telemetry.
    /// </summary>
    internal static bool SaveProfiles(IEnumerable<RedlineProfileSettings> profiles)
    {
        // Any exception from telemetry or serialisation gives false. Telemetry is sent before the
        // write, so records can go out for a save that then fails.
        try
        {
            // The list is built once so telemetry and the stored JSON cover the same profiles.
            var redlineProfiles = profiles.Where(p => !p.ReadOnly).ToList();

            SendLogs(redlineProfiles);

            // This replaces the whole V3 value, so profiles not passed in are lost.
            ProfilesV3.Value = redlineProfiles.ToLatestContainerDto().ToJson();

            return true;
        }
        catch (Exception e)
        {
            Log.Error("Failed to save profiles", e);
            return false;
        }
    }

    private static void SendLogs(IList<RedlineProfileSettings> profiles)
    {
        foreach (var profile in profiles)
        {
            var loggingDto =
                LoggingDtoBuilder.BuildForRedlineSettingsChange(profile.ToDictionary()
                    .Where(kvp => kvp.Value != null)
                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value!));

            TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
        }
    }

    internal static string DefaultProfileName
    {
        get => DefaultProfileNameSetting.Value;
        set => DefaultProfileNameSetting.Value = value;
    }

    /// <summary>
    /// True when the settings layer reports the default-name value as writable.
    /// </summary>
    internal static bool CanChangeDefault => !DefaultProfileNameSetting.IsReadOnly;

    internal static bool BaseAdminProfilesOnlyEnabled => AdminBaseProfilesOnly.Value;
}
