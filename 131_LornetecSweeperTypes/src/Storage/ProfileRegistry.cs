/*
 * Declares the string settings stored under the Clean\Profiles namespace. One setting is
 * user-level, and two are admin-managed and exposed as large-text user policies through
 * ManagedPolicy metadata. Export and GetEnforcedKeysForExport pass straight through to the
 * namespace.
 */
using Lornetec.Settings;
using Lornetec.Settings.Policy;

namespace Lornetec.Sweeper.Types.Storage;

public static class ProfileRegistry
{
    private static readonly SettingsNamespace Clean = new(@"Clean\Profiles");

    /// <summary>
    /// No TierScope is given here, unlike the two admin-managed settings below.
    /// </summary>
    public static readonly StringSetting UserProfileCollection =
        Clean.LoadString("UserProfileCollection", "");

    [ManagedPolicy(
        DisplayNameKey = "ZaldeRex_AdminProfileCollection",
        ExplainTextKey = "ZaldeRex_AdminProfileCollection_Explain",
        PresentationLabelKey = "ZaldeRex_AdminProfileCollection_Label",
        SupportedOn = "ZaldeRex_1_0",
        PolicyClass = PolicyClass.User,
        IsLargeText = true)]
    public static readonly StringSetting AdminProfileCollection =
        Clean.LoadString("AdminProfileCollection", "", TierScope.AdminManaged);

    [ManagedPolicy(
        DisplayNameKey = "ZaldeRex_EnforcedCleaningRules",
        ExplainTextKey = "ZaldeRex_EnforcedCleaningRules_Explain",
        PresentationLabelKey = "ZaldeRex_EnforcedCleaningRules_Label",
        SupportedOn = "ZaldeRex_1_0",
        PolicyClass = PolicyClass.User,
        IsLargeText = true)]
    public static readonly StringSetting EnforcedCleaningRules =
        Clean.LoadString("EnforcedCleaningRules", "", TierScope.AdminManaged);

    /// <summary>
    /// Exports every setting in the Clean\Profiles namespace, not only the three declared here.
    /// </summary>
    public static IDictionary<string, object> Export() => Clean.Export();

    public static IEnumerable<string> GetEnforcedKeysForExport() => Clean.GetEnforcedKeys();
}
