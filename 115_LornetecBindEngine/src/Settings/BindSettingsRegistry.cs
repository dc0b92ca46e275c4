/*
 * Declares Bind's machine policies under the Bind\Settings and Bind\iManage keys. Most fields
 * alias settings from one BindSettingsSource, while the intake and terms fields alias a
 * BindShellSettings object. Each alias carries ManagedPolicy metadata whose keys name resource
 * strings for the display name, explanation and label. Static initializers run in textual order,
 * so the source and shell objects must stay above the fields that read them.
 */
using Lornetec.Settings;
using Lornetec.Settings.Policy;

namespace Lornetec.Bind.Engine.Settings;

/// <summary>
/// Bind's registry service definition — the one source of truth.
/// </summary>
public static class BindSettingsRegistry
{
    /// <summary>
    /// Declared first because every Setting-based field below reads it during type initialization.
    /// Moving it lower would throw a null dereference inside the static constructor.
    /// </summary>
    private static readonly BindSettingsSource Setting = BindSettingsSource.From(new SettingsNamespace(@"Bind\Settings"));

    /// <summary>
    /// This field has no ManagedPolicy attribute, so it is exposed to code but not described as a
    /// policy.
    /// </summary>
    public static readonly StringSetting UserCollection = Setting.UserCollection;

    /// <summary>
    /// This policy and DefaultOnPatterns share PatternIds_Label as their presentation label.
    /// </summary>
    [ManagedPolicy(
        SupportedOn = BindAdmxDefinition.SupportedOn_1_0,
        PolicyClass = PolicyClass.Machine,
        DisplayNameKey = "AlwaysOnPatterns",
        ExplainTextKey = "AlwaysOnPatterns_Explain",
        PresentationLabelKey = "PatternIds_Label",
        PolicyName = "AlwaysOnPatterns")]
    public static readonly StringSetting AlwaysOnPatternIds = Setting.AlwaysOnPatternIds;

    [ManagedPolicy(
        SupportedOn = BindAdmxDefinition.SupportedOn_1_0,
        PolicyClass = PolicyClass.Machine,
        DisplayNameKey = "DefaultOnPatterns",
        ExplainTextKey = "DefaultOnPatterns_Explain",
        PresentationLabelKey = "PatternIds_Label",
        PolicyName = "DefaultOnPatterns")]
    public static readonly StringSetting DefaultOnPatternIds = Setting.DefaultOnPatternIds;

    /// <summary>
    /// The policy name AllowUserRulePacks differs from the field name and the display key, so
    /// renaming one does not rename the others.
    /// </summary>
    [ManagedPolicy(
        SupportedOn = BindAdmxDefinition.SupportedOn_1_0,
        PolicyClass = PolicyClass.Machine,
        DisplayNameKey = "AllowUserDefined",
        ExplainTextKey = "AllowUserDefined_Explain",
        PolicyName = "AllowUserRulePacks")]
    public static readonly BooleanSetting AllowUserDefined = Setting.AllowUserDefined;

    /// <summary>
    /// The policy name DefaultRulePack differs from the field name DefaultPackId and the display
    /// key DefaultPack.
    /// </summary>
    [ManagedPolicy(
        SupportedOn = BindAdmxDefinition.SupportedOn_1_0,
        PolicyClass = PolicyClass.Machine,
        DisplayNameKey = "DefaultPack",
        ExplainTextKey = "DefaultPack_Explain",
        PresentationLabelKey = "DefaultPack_Label",
        PolicyName = "DefaultRulePack")]
    public static readonly StringSetting DefaultPackId = Setting.DefaultPackId;

    /// <summary>
    /// The boolean policies in this class carry no PresentationLabelKey, and the string policies
    /// each have one.
    /// </summary>
    [ManagedPolicy(
        SupportedOn = BindAdmxDefinition.SupportedOn_1_0,
        PolicyClass = PolicyClass.Machine,
        DisplayNameKey = "AllowUpdateInMatter",
        ExplainTextKey = "AllowUpdateInMatter_Explain",
        PolicyName = "AllowUpdateInMatter")]
    public static readonly BooleanSetting AllowUpdateInMatter = Setting.AllowUpdateInMatter;

    [ManagedPolicy(
        SupportedOn = BindAdmxDefinition.SupportedOn_1_0,
        PolicyClass = PolicyClass.Machine,
        DisplayNameKey = "AllowCustomiseInMatter",
        ExplainTextKey = "AllowCustomiseInMatter_Explain",
        PolicyName = "AllowCustomiseInMatter")]
    public static readonly BooleanSetting AllowCustomiseInMatter = Setting.AllowCustomiseInMatter;

    [ManagedPolicy(
        SupportedOn = BindAdmxDefinition.SupportedOn_1_0,
        PolicyClass = PolicyClass.Machine,
        DisplayNameKey = "AllowRegex",
        ExplainTextKey = "AllowRegex_Explain",
        PolicyName = "AllowRegex")]
    public static readonly BooleanSetting AllowRegex = Setting.AllowRegex;

    /// <summary>
    /// DefaultNumberingStyleId is a string policy and takes its label from
    /// DefaultNumberingStyle_Label.
    /// </summary>
    [ManagedPolicy(
        SupportedOn = BindAdmxDefinition.SupportedOn_1_0,
        PolicyClass = PolicyClass.Machine,
        DisplayNameKey = "DefaultNumberingStyle",
        ExplainTextKey = "DefaultNumberingStyle_Explain",
        PresentationLabelKey = "DefaultNumberingStyle_Label",
        PolicyName = "DefaultNumberingStyle")]
    public static readonly StringSetting DefaultNumberingStyleId = Setting.DefaultNumberingStyleId;

    [ManagedPolicy(
        SupportedOn = BindAdmxDefinition.SupportedOn_1_0,
        PolicyClass = PolicyClass.Machine,
        DisplayNameKey = "SuggestionsEnabled",
        ExplainTextKey = "SuggestionsEnabled_Explain",
        PolicyName = "SuggestionsEnabled")]
    public static readonly BooleanSetting SuggestionsEnabled = Setting.SuggestionsEnabled;

    /// <summary>
    /// Must stay above the intake and terms fields that read it. It also binds Bind\iManage, and
    /// BindImanageRegistry reaches its server URL setting through this internal field. It opens its
    /// own Bind\Settings namespace, separate from the one inside Setting.
    /// </summary>
    internal static readonly BindShellSettings Shell = BindShellSettings.From(
        new SettingsNamespace(@"Bind\Settings"), new SettingsNamespace(@"Bind\iManage"));

    /// <summary>
    /// Read from Shell rather than from Setting, although it lives under the same Bind\Settings
    /// key.
    /// </summary>
    [ManagedPolicy(
        SupportedOn = BindAdmxDefinition.SupportedOn_1_0,
        PolicyClass = PolicyClass.Machine,
        DisplayNameKey = "IntakeIncludeSubfolders",
        ExplainTextKey = "IntakeIncludeSubfolders_Explain",
        PolicyName = "IntakeIncludeSubfolders")]
    public static readonly BooleanSetting IntakeIncludeSubfolders = Shell.IntakeIncludeSubfolders;

    [ManagedPolicy(
        SupportedOn = BindAdmxDefinition.SupportedOn_1_0,
        PolicyClass = PolicyClass.Machine,
        DisplayNameKey = "IntakeFileTypes",
        ExplainTextKey = "IntakeFileTypes_Explain",
        PresentationLabelKey = "IntakeFileTypes_Label",
        PolicyName = "IntakeFileTypes")]
    public static readonly StringSetting IntakeFileTypes = Shell.IntakeFileTypes;

    /// <summary>
    /// TermsAccepted also comes from Shell, not from Setting.
    /// </summary>
    [ManagedPolicy(
        SupportedOn = BindAdmxDefinition.SupportedOn_1_0,
        PolicyClass = PolicyClass.Machine,
        DisplayNameKey = "TermsAccepted",
        ExplainTextKey = "TermsAccepted_Explain",
        PolicyName = "TermsAccepted")]
    public static readonly BooleanSetting TermsAccepted = Shell.TermsAccepted;

    /// <summary>
    /// Only this policy and AdminPatterns set IsLargeText, and both share AdminCollection_Label.
    /// </summary>
    [ManagedPolicy(
        SupportedOn = BindAdmxDefinition.SupportedOn_1_0,
        PolicyClass = PolicyClass.Machine,
        IsLargeText = true,
        DisplayNameKey = "AdminRulePacks",
        ExplainTextKey = "AdminRulePacks_Explain",
        PresentationLabelKey = "AdminCollection_Label",
        PolicyName = "AdminRulePacks")]
    public static readonly StringSetting AdminRulePacks = Setting.AdminRulePacks;

    [ManagedPolicy(
        SupportedOn = BindAdmxDefinition.SupportedOn_1_0,
        PolicyClass = PolicyClass.Machine,
        IsLargeText = true,
        DisplayNameKey = "AdminPatterns",
        ExplainTextKey = "AdminPatterns_Explain",
        PresentationLabelKey = "AdminCollection_Label",
        PolicyName = "AdminPatterns")]
    public static readonly StringSetting AdminPatterns = Setting.AdminPatterns;

    /// <summary>
    /// Returns the same shared instance on every call, so callers see the same setting objects the
    /// fields above alias.
    /// </summary>
    public static BindSettingsSource Source() => Setting;
}
