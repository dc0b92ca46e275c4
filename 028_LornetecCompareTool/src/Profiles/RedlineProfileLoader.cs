/*
 * Turns profile JSON, either a container of profiles or a single profile, into
 * RedlineProfileSettings objects, and a bad profile is skipped without stopping the rest. A
 * container is parsed first. A V1 container is then projected to the V2 shape so that its
 * per-profile values can be lifted into the desktop and frontend settings. Only after that is each
 * profile migrated and yielded. A failed lift or a failed migration is written to the log and
 * loading goes on. Single-profile loading parses and migrates but does no lifting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Profiles.Migration;
using Lornetec.CompareTool.Profiles.Serialization;
using Lornetec.CompareTool.Profiles.Serialization.V1;
using Lornetec.CompareTool.Profiles.Serialization.V2;
using log4net;

namespace Lornetec.CompareTool.Profiles;

public class RedlineProfileLoader
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// V1→V2 edge migrator, shared across loader calls.
    /// </summary>
    private static readonly DtoV1ToV2Migrator V1ToV2Migrator = new();

    private readonly RedlineProfileMigrator redlineProfileMigrator;
    private readonly IDesktopSettingsProvider desktopSettings;
    private readonly IFrontendSettingsProvider frontendSettings;

    public RedlineProfileLoader(IDesktopSettingsProvider desktopSettings, IFrontendSettingsProvider frontendSettings)
    {
        // Each loader owns its own migrator instance, unlike the static V1→V2 one.
        redlineProfileMigrator = new RedlineProfileMigrator();

        this.desktopSettings = desktopSettings;
        this.frontendSettings = frontendSettings;
    }

    /// <summary>
    /// This is an iterator, so nothing runs until it is enumerated, and each enumeration parses
    /// again and runs the global lift again. JSON that does not parse, or a container whose
    /// Profiles is null, yields an empty sequence.
    /// </summary>
    public IEnumerable<RedlineProfileSettings> LoadProfileContainer(string containerJson)
    {
        if (!RedlineProfileParser.TryParseContainerDto(containerJson, out var redlineProfilesContainerDto) ||
            redlineProfilesContainerDto?.Profiles == null)
        {
            yield break;
        }

        // Lift per-profile settings to globals before the per-profile loop.
        var v2Container = redlineProfilesContainerDto as RedlineProfilesContainerDtoV2
                          ?? (redlineProfilesContainerDto as RedlineProfilesContainerDtoV1 is { } v1
                              ? ProjectToV2(v1)
                              : null);

        // v2Container is null only when the parsed container is neither V1 nor V2. In that case
        // the lift is skipped but the profiles are still migrated.
        if (v2Container is not null)
        {
            // A lift failure is caught here so that it cannot stop the profiles below from
            // loading.
            try
            {
                RedlineProfileToGlobalLift.LiftToGlobalsFromV2Container(v2Container, desktopSettings, frontendSettings);
            }
            catch (Exception e)
            {
                Log.Error("Could not lift per-profile DD-2845 settings to globals", e);
            }
        }

        // This loop walks the originally parsed profiles, not the V2 projection, so the migrator
        // gets each DTO in its parsed version. For example, with three profiles where the second
        // throws, the first and third are yielded.
        foreach (var currentRedlineProfileDto in redlineProfilesContainerDto.Profiles)
        {
            if (TryMigrateRedlineProfile(currentRedlineProfileDto, out var redlineProfile) && redlineProfile is not null)
                yield return redlineProfile;
        }
    }

    /// <summary>
    /// A V1 container with null Profiles projects to a V2 container with an empty list.
    /// </summary>
    private static RedlineProfilesContainerDtoV2 ProjectToV2(RedlineProfilesContainerDtoV1 v1)
    {
        var profiles = new List<RedlineProfileDtoV2>();
        foreach (var v1Profile in v1.Profiles ?? Enumerable.Empty<RedlineProfileDtoV1>())
        {
            profiles.Add(ProjectToV2(v1Profile));
        }
        return new RedlineProfilesContainerDtoV2 { Profiles = profiles };
    }

    /// <summary>
    /// Single-DTO V1 → V2 projection. Used directly by callers that hold a single parsed DTO
    /// (e.g. <see cref="RedlineProfileRepository.GetLegacyAdminProfileDtos"/>) rather than a container.
    /// </summary>
    internal static RedlineProfileDtoV2 ProjectToV2(RedlineProfileDtoV1 v1)
        => (RedlineProfileDtoV2)((IDtoMigrator)V1ToV2Migrator).ToNext(v1);

    /// <summary>
    /// Any exception from the migrator becomes false with a null result, so callers never see it.
    /// </summary>
    private bool TryMigrateRedlineProfile(
        IRedlineProfileDto profileDto,
        out RedlineProfileSettings? redlineProfile)
    {
        try
        {
            redlineProfile = redlineProfileMigrator.ToRedlineProfileSettings(profileDto);
            return true;
        }
        catch (Exception e)
        {
            Log.Error("Could not migrate profile", e);
            redlineProfile = null;
            return false;
        }
    }

    /// <summary>
    /// Returns null when parsing fails or migration throws. No global lift happens on this path.
    /// </summary>
    public RedlineProfileSettings? LoadProfile(string profileJson)
        => RedlineProfileParser.TryParseProfileDto(profileJson, out var profileDto)
           && TryMigrateRedlineProfile(profileDto, out var profileSettings)
            ? profileSettings
            : null;
}
