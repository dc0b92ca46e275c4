using System.Linq;
using System.Reflection;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Profiles.Serialization.V2;
using log4net;

namespace Lornetec.CompareTool.Profiles.Migration;

/// <summary>
/// One-shot V2-format migration to lift the legacy/temp integration profile setting(s)
/// (i.e. <c>SummaryPagePosition</c>) from the default profile JSON into user settings.
/// </summary>
/// <remarks>
/// Touches ONLY the V2 plumbing: <see cref="RedlineProfileRepository"/> (read-only access
/// to the legacy default JSON) and <see cref="RedlineProfileToGlobalLift"/> (setting-only
/// V2 -> Working conversion). It does not touch the working profile model, the V3 manager,
/// or profile persistence.
/// </remarks>
internal static class LegacySummaryPagePositionSeed
{
    /// <summary>
    /// The logger is named after the declaring type, worked out through reflection because a static
    /// class cannot be passed to typeof-based helpers as an instance.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Production entry point: reads the legacy V2 default profile from disk and seeds
    /// the user setting if it hasn't been set yet.
    /// </summary>
    public static void Run(IDesktopSettingsProvider desktopSettings)
    {
        (var baseProfile, var adminProfiles) = RedlineProfileRepository.GetLegacyAdminProfileDtos();
        // The default profile name decides which legacy profile supplies the position.
        Apply(desktopSettings, baseProfile, adminProfiles, RedlineProfileRepository.CurrentDefaultProfileName);
    }

    /// <summary>
    /// Testable seed step. Writes <paramref name="desktopSettings"/>.SummaryPagePosition
    /// from the default profile - but only when the user setting has not been explicitly
    /// configured, so a user's own value always wins. Logs what it did (or that it skipped).
    /// </summary>
    public static void Apply(
        IDesktopSettingsProvider desktopSettings,
        RedlineProfileDtoV2? baseProfile,
        IReadOnlyList<RedlineProfileDtoV2> adminProfiles,
        string defaultProfileName)
    {
        // A value the user configured explicitly always wins, so this seed never overwrites it,
        // even when an admin profile enforces one.
        if (desktopSettings.HasExplicitSummaryPagePosition)
        {
            Log.Info($"Legacy summary page seed: SKIPPED (explicit value {desktopSettings.SummaryPagePosition})");
            return;
        }

        (NewPagePosition? value, var source) = Resolve(baseProfile, adminProfiles, defaultProfileName);
        // No matching profile, or a matching profile with no stored position, leaves the user
        // setting untouched.
        if (value == null)
        {
            Log.Info("Legacy summary page seed: SKIPPED (no admin/base profile value for default profile '" +
                     defaultProfileName + "')");
            return;
        }

        desktopSettings.SummaryPagePosition = value.Value;
        Log.Info($"Legacy summary page seed: WROTE {value} from {source}");
    }

    /// <summary>
    /// Resolves the default profile's <c>DefaultSummaryPagePosition</c> (converted to the
    /// desktop <see cref="NewPagePosition"/>) together with the name of the profile it was
    /// read from - base first (honoring the enforced override marker), else the last
    /// admin-supplied profile. Returns a null value when neither supplies one.
    /// </summary>
    internal static (NewPagePosition? Value, string Source) Resolve(
        RedlineProfileDtoV2? baseProfile,
        IReadOnlyList<RedlineProfileDtoV2> adminProfiles,
        string defaultProfileName)
    {
        // An enforced marker on the base profile takes priority whatever its name; without a
        // stored value this branch is passed over and name matching follows.
        if (baseProfile?.Enforced?.Contains(nameof(RedlineProfileDtoV2.DefaultSummaryPagePosition)) == true &&
            baseProfile.DefaultSummaryPagePosition is { } enforcedV2)
        {
            // Skipped is the fallback handed to the conversion alongside the stored value.
            var working = RedlineProfileToGlobalLift.ToWorking(enforcedV2, SummaryPagePosition.Skipped);
            return (RedlineProfileToGlobalLift.ToNewPagePosition(working), $"base profile '{baseProfile.Name}' (enforced)");
        }

        // The base profile wins when its name matches; otherwise the last matching admin profile
        // is taken, so a later duplicate name overrides an earlier one.
        var isBaseSelected = SelectedProfile(baseProfile);
        var profile = isBaseSelected ? baseProfile : adminProfiles.LastOrDefault(SelectedProfile);
        var source = isBaseSelected ? "base" : "admin";

        if (profile?.DefaultSummaryPagePosition is not { } v2)
        {
            return (null, "");
        }

        var working2 = RedlineProfileToGlobalLift.ToWorking(v2, SummaryPagePosition.Skipped);

        return (RedlineProfileToGlobalLift.ToNewPagePosition(working2), $"{source} profile '{profile.Name}'");

        bool SelectedProfile(RedlineProfileDtoV2? p)
        {
            // The name comparison ignores case, and a null profile or name never matches a
            // non-null default name.
            return string.Equals(p?.Name, defaultProfileName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
