extern alias activation;
using activation::Lornetec.Licensing.Activation.ProductKeys;

namespace Lornetec.CompareTool.Configuration;

using System;
using System.Collections.Generic;
using System.Windows.Input;
using Lornetec.CompareTool.Viewer;
using Lornetec.Docx.Common;
using Lornetec.CompareRunner;
using Lornetec.ExceptionHandling;
using Lornetec.Settings;
using Lornetec.Settings.Policy;
using Lornetec.Setup.ShellExtension;
using Lornetec.Culture;
using activation::Lornetec.Licensing.Activation;
using Lornetec.Office.Word;

internal static class Settings
{
    /// <summary>
    /// All settings below live under the "Compare" namespace, so their keys have to be unique
    /// within it.
    /// </summary>
    private static readonly TelemetrySettingsNamespace SettingsNamespace = new TelemetrySettingsNamespace("Compare");

    /// <summary>
    /// Machine-class managed policy; the setting itself is created without an explicit tier scope.
    /// </summary>
    [ManagedPolicy(
        Groups = new[] { "Desktop" },
        PolicyName = "Desktop_wereTermsAndConditionsAccepted",
        Category = "Desktop",
        PolicyClass = PolicyClass.Machine,
        DisplayNameKey = "Desktop_wereTermsAndConditionsAccepted",
        ExplainTextKey = "Desktop_wereTermsAndConditionsAccepted_Explain",
        SupportedOn = "SupportedOn_Desktop_2_1")]
    public static readonly BooleanSetting WereTermsAndConditionsAccepted = SettingsNamespace.Bool("wereTermsAndConditionsAccepted", false);

    /// <summary>
    /// User-tier flag, default false.
    /// </summary>
    public static readonly BooleanSetting WasJustUpdated = SettingsNamespace.Bool("wasJustUpdated", false, TierScope.UserOnly);

    /// <summary>
    /// Whether the web compare viewer should use hardware-accelerated rendering.
    /// </summary>
    public static readonly BooleanSetting HardwareAcceleratedRenderingEnabled =
        SettingsNamespace.Bool("hardwareAcceleratedRenderingEnabled", true, TierScope.UserOnly);

    /// <summary>
    /// Stored as a string with an empty default rather than as a typed date value.
    /// </summary>
    public static readonly StringSetting LastSystemVerificationRun =
        SettingsNamespace.LoadString("LastSystemVerificationRun", "", TierScope.UserOnly);

    /// <summary>
    /// Stored as a string with an empty default, like LastSystemVerificationRun.
    /// </summary>
    public static readonly StringSetting LornetecFirstLaunchDate =
        SettingsNamespace.LoadString("LornetecFirstLaunchDate", "", TierScope.UserOnly);

    /// <summary>Ui Language setting.</summary>
    public static readonly EnumSetting<SupportedCulture> Culture = SettingsNamespace.Enum("Culture", defaultValue: SupportedCulture.EnUS);

    /// <summary>The application level telemetry acknowledge setting</summary>
    public static readonly BooleanSetting TelemetryAcknowledge =
        SettingsNamespace.Bool("TelemetryAcknowledge", false, TierScope.UserOnly);

    /// <summary>HotKey for listening for a second Word document.</summary>
    public static readonly EnumSetting<KeyModifier> HotKeyModifier =
        SettingsNamespace.Enum("hotKeyModifier", KeyModifier.Ctrl | KeyModifier.Shift, TierScope.UserOnly);

    /// <summary>HotKey for listening for a second Word document.</summary>
    public static readonly EnumSetting<Key> HotKeyKey = SettingsNamespace.Enum("hotKeyKey", Key.F12, TierScope.UserOnly);

    /// <summary>Is the hot key listening enable or not</summary>
    public static readonly BooleanSetting HotKeyEnabled = SettingsNamespace.Bool("hotKeyEnabled", true, TierScope.UserOnly);

    /// <summary>Describes the default viewer behaviour for document changes</summary>
    public static readonly EnumSetting<ViewerViewMode> DefaultViewerViewMode =
        SettingsNamespace.Enum("DefaultViewerViewMode", ViewerViewMode.SideBySide, TierScope.UserOnly);

    /// <summary>Describes the default document changes type the comparevisualizer opens with.</summary>
    public static readonly EnumSetting<ViewerChangesType> DefaultViewerChangesType =
        SettingsNamespace.Enum("DefaultViewerChangesTypeOption", ViewerChangesType.Change, TierScope.UserOnly);

    /// <summary>Describes the default side panel visibility</summary>
    public static readonly EnumSetting<ChangeListVisibilityType> ChangeListVisibility =
        SettingsNamespace.Enum("DefaultSidePanelVisibility", ChangeListVisibilityType.Shown, TierScope.UserOnly);

    /// <summary>Describes what shortcuts to use for viewer navigation</summary>
    public static readonly EnumSetting<ViewerChangeNavigationShortcutsType> ViewerChangeNavigationShortcuts =
        SettingsNamespace.Enum("ViewerChangeNavigationShortcuts", ViewerChangeNavigationShortcutsType.CtrlArrows, TierScope.UserOnly);

    /// <summary>User can configure so that they don't see font-size changes</summary>
    public static readonly StringSetting FontSizeChangeThreshold =
        SettingsNamespace.LoadString("FontSizeChangeThreshold", "0", TierScope.UserOnly);

    /// <summary>The type of license check used</summary>
    public static readonly EnumSetting<ProductKeyOrigin> ActivationPolicyUsed =
        SettingsNamespace.Enum("ActivationPolicyUsed", ProductKeyOrigin.None, TierScope.UserOnly);

    /// <summary>Controls whether the app will automatically fetch and apply updates</summary>
    [ManagedPolicy(
         Groups = new[] { "Desktop" },
         PolicyName = "Desktop_AutomaticUpdatesEnabled",
         Category = "Desktop",
         PolicyClass = PolicyClass.Machine,
         DisplayNameKey = "Desktop_AutomaticUpdatesEnabled",
         ExplainTextKey = "Desktop_AutomaticUpdatesEnabled_Explain",
         SupportedOn = "SupportedOn_Desktop_2_8")]
    public static readonly BooleanSetting AutomaticUpdatesEnabled =
        SettingsNamespace.Bool("AutomaticUpdatesEnabled", true, TierScope.Standard);

    /// <summary>
    /// Policy-tier setting under the DesktopLegal group, default false.
    /// </summary>
    [ManagedPolicy(
        Groups = new[] { "DesktopLegal" },
        PolicyName = "Desktop_NeverShareObfuscatedDocuments",
        Category = "DesktopLegal",
        PolicyClass = PolicyClass.Machine,
        DisplayNameKey = "Desktop_NeverShareObfuscatedDocuments",
        ExplainTextKey = "Desktop_NeverShareObfuscatedDocuments_Explain",
        SupportedOn = "SupportedOn_Desktop_2_10")]
    public static readonly BooleanSetting NeverShareObfuscatedDocuments =
        SettingsNamespace.Bool("NeverShareObfuscatedDocuments", false, TierScope.Standard);

    /// <summary>The theme chosen by the user</summary>
    public static readonly StringSetting Theme = SettingsNamespace.LoadString("Theme", "Blue", TierScope.UserOnly);

    /// <summary>The theme chosen by the user for changes</summary>
    public static readonly StringSetting ChangesTheme = SettingsNamespace.LoadString("ChangesTheme", "Blue", TierScope.UserOnly);

    /// <summary>
    /// The EnumItemKeys order lists the multiple-instance item first, followed by the
    /// single-instance item.
    /// </summary>
    [ManagedPolicy(
        Groups = new[] { "Desktop" },
        PolicyName = "Desktop_WordApplicationInstancePolicy",
        PresentationId = "Desktop_WordApplicationInstancePolicy",
        Category = "Desktop",
        PolicyClass = PolicyClass.Machine,
        DisplayNameKey = "Desktop_WordApplicationInstancePolicy",
        ExplainTextKey = "Desktop_WordApplicationInstancePolicy_Explain",
        PresentationLabelKey = "Desktop_WordApplicationInstancePolicy_Label",
        EnumItemKeys = new []
        {
            "Desktop_WordApplicationInstancePolicy_MultipleInstance",
            "Desktop_WordApplicationInstancePolicy_SingleInstance"
        },
        SupportedOn = "SupportedOn_Desktop_2_10")]
    public static readonly EnumSetting<WordInteropInstancePolicy> WordApplicationInstancePolicy =
        SettingsNamespace.Enum("WordApplicationInstancePolicy", WordInteropInstancePolicy.MultipleInstance);

    /// <summary>Conversion Engine to use when converting Docx to Pdf</summary>
    public static readonly EnumSetting<DocxToPdfConversionEngineDto> DocxToPdfConversionEngine =
        SettingsNamespace.Enum("DocxConversionEngine", DocxToPdfConversionEngineDto.Office);

    /// <summary>Conversion Engine to be used when converting Pdf to Docx</summary>
    public static readonly EnumSetting<PdfToDocxConversionEngineDto> PdfToDocxConversionEngine =
        SettingsNamespace.Enum("PdfToDocxConversionEngineV2", PdfToDocxConversionEngineDto.Default);

    /// <summary>Should we Start on startup.</summary>
    public static readonly EnumSetting<WindowsStartOnStartupOptions> StartOnStartupOption =
        SettingsNamespace.Enum("StartOnStartupOption", WindowsStartOnStartupOptions.Start);

    /// <summary>Whether CefSharp logging is enabled.</summary>
    public static readonly BooleanSetting CefSharpLoggingEnabled =
        SettingsNamespace.Bool("cefSharpLoggingEnabled", false, TierScope.UserOnly);

    /// <summary>If user has decided they don't want this, this setting will be true</summary>
    public static readonly BooleanSettingInstanceWithTelemetry UserRemovedDefaultContextMenu =
        SettingsNamespace.Bool("UserRemovedDefaultContextMenu", false, TierScope.UserOnly);

    /// <summary>
    /// Exports the values of every setting in the Compare namespace keyed by name.
    /// </summary>
    public static IDictionary<string, object> Export()
    {
        return SettingsNamespace.Export();
    }

    /// <summary>
    /// Reports which exported keys are enforced, so consumers can tell policy-fixed values from
    /// user choices.
    /// </summary>
    public static IEnumerable<string> GetEnforcedKeysForExport()
    {
        return SettingsNamespace.GetEnforcedKeys();
    }
}
