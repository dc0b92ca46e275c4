/*
 * Declares frontend settings as static read-only fields, each built once from one shared namespace
 * object named "Frontend" when the class is first used. Two string settings are limited to user
 * scope. Three settings carry machine-class managed policy attributes, and one boolean has no
 * policy.
 */
using Lornetec.ExceptionHandling;
using Lornetec.Settings;
using Lornetec.Settings.Policy;

namespace Lornetec.CompareTool.Configuration;

internal class FrontendConfigurationRegistry
{
    /// <summary>
    /// Static initializers run in textual order, so this field must stay above the settings; moved
    /// below them, it would still be null when they call LoadString.
    /// </summary>
    private static readonly TelemetrySettingsNamespace SettingsNamespace = new("Frontend");

    /// <summary>
    /// Defaults to an empty string and is limited to the user tier, while the policy-backed
    /// settings take the default scope.
    /// </summary>
    public static readonly StringSetting PersistedViewerValues =
        SettingsNamespace.LoadString("PersistedViewerValues", string.Empty, TierScope.UserOnly);

    public static readonly StringSetting OfficeAddinPreferences =
        SettingsNamespace.LoadString("OfficeAddinPreferences", string.Empty, TierScope.UserOnly);

    /// <summary>
    /// Policy-controlled string capped at 4096 characters; its key comes from nameof, so renaming
    /// the field changes the stored key.
    /// </summary>
    [ManagedPolicy(
        Groups = ["DesktopLegal"],
        PolicyName = "Desktop_CustomStatusTags",
        PresentationId = "Feature_CustomStatusTags",
        Category = "DesktopLegal",
        PolicyClass = PolicyClass.Machine,
        DisplayNameKey = "Feature_CustomStatusTags",
        ExplainTextKey = "Feature_CustomStatusTags_Explain",
        PresentationLabelKey = "Feature_CustomStatusTags_Label",
        MaxLength = 4096,
        SupportedOn = "SupportedOn_Desktop_25_3_0")]
    public static readonly StringSetting CustomStatusTags =
        SettingsNamespace.LoadString(nameof(CustomStatusTags), string.Empty);

    /// <summary>
    /// Same policy shape as CustomStatusTags, but capped at 1024 characters.
    /// </summary>
    [ManagedPolicy(
        Groups = ["DesktopLegal"],
        PolicyName = "Desktop_OutputFilenamePatternGlobal",
        PresentationId = "Feature_OutputFilenamePatternGlobal",
        Category = "DesktopLegal",
        PolicyClass = PolicyClass.Machine,
        DisplayNameKey = "Feature_OutputFilenamePatternGlobal",
        ExplainTextKey = "Feature_OutputFilenamePatternGlobal_Explain",
        PresentationLabelKey = "Feature_OutputFilenamePatternGlobal_Label",
        MaxLength = 1024,
        SupportedOn = "SupportedOn_Desktop_26_5_0")]
    public static readonly StringSetting OutputFilenamePatternGlobal =
        SettingsNamespace.LoadString(nameof(OutputFilenamePatternGlobal), string.Empty);

    /// <summary>
    /// Display and explain keys are built with nameof, so they follow a field rename; no
    /// presentation id or label is set, and the value defaults to true.
    /// </summary>
    [ManagedPolicy(
        Groups = ["DesktopLegal"],
        PolicyName = "Desktop_ThreePaneShowCommentsGlobal",
        Category = "DesktopLegal",
        PolicyClass = PolicyClass.Machine,
        DisplayNameKey = $"Feature_{nameof(ThreePaneShowCommentsGlobal)}",
        ExplainTextKey = $"Feature_{nameof(ThreePaneShowCommentsGlobal)}_Explain",
        SupportedOn = "SupportedOn_Desktop_26_5_0")]
    public static readonly BooleanSetting ThreePaneShowCommentsGlobal =
        SettingsNamespace.Bool(nameof(ThreePaneShowCommentsGlobal), true);

    /// <summary>
    /// Defaults to false and has no policy attribute.
    /// </summary>
    public static readonly BooleanSetting RememberViewerFilters =
        SettingsNamespace.Bool(nameof(RememberViewerFilters), false);
}
