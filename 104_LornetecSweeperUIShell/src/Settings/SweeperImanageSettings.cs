using Lornetec.Settings;
using Lornetec.Settings.Policy;

namespace Lornetec.Sweeper.UI.Shell.Settings
{
    /// <summary>
    /// The cross-platform iManage configuration; all fields are managed policies. ENABLED is the
    /// master switch for the whole integration. Only the non-secret app binding (ServerUrl) lives
    /// in settings. Sweeper OWNS this namespace.
    /// </summary>
    internal static class SweeperImanageSettings
    {
        /// <summary>The native settings registry namespace for these values (::ZaldeRex\iManage).</summary>
        internal static SettingsNamespace Namespace => Registry;

        /// <summary>
        /// The exporter lists this namespace under "Clean\\iManage"; both strings must change
        /// together.
        /// </summary>
        private static readonly SettingsNamespace Registry = new("Clean\\iManage");

        /// <summary>
        /// Whether a sweep's output is delivered to iManage as a finishing action at all.
        /// </summary>
        [ManagedPolicy(PolicyName = "ImanageEnabled", DisplayNameKey = "ZaldeRex_Imanage_Enabled", ExplainTextKey = "ZaldeRex_Imanage_Enabled_Explain", SupportedOn = "ZaldeRex_1_0")]
        public static readonly BooleanSetting Enabled = Registry.Bool(
            "Enabled",
            defaultValue: false,
            tierScope: TierScope.Standard);

        /// <summary>The iManage server the integration signs in to.</summary>
        [ManagedPolicy(DisplayNameKey = "ZaldeRex_Imanage_ServerUrl", ExplainTextKey = "ZaldeRex_Imanage_ServerUrl_Explain", PresentationLabelKey = "ZaldeRex_Imanage_ServerUrl_Label", SupportedOn = "ZaldeRex_1_0")]
        public static readonly StringSetting ServerUrl = Registry.LoadString(
            "ServerUrl",
            defaultValue: "https://cloudimanage.com",
            tierScope: TierScope.Standard);

        /// <summary>Whether the iManage sign-in is attempted automatically.</summary>
        [ManagedPolicy(DisplayNameKey = "ZaldeRex_Imanage_AutoLoginEnabled", ExplainTextKey = "ZaldeRex_Imanage_AutoLoginEnabled_Explain", SupportedOn = "ZaldeRex_1_0")]
        public static readonly BooleanSetting AutoLoginEnabled = Registry.Bool(
            "AutoLoginEnabled",
            defaultValue: false,
            tierScope: TierScope.Standard);

        /// <summary>
        /// The sign-in surface toggle: true routes the sign-in (and sign-out) to the system
        /// browser instead of an in-app pane. Off by default.
        /// </summary>
        [ManagedPolicy(DisplayNameKey = "ZaldeRex_ImanageUseSystemBrowser", ExplainTextKey = "ZaldeRex_ImanageUseSystemBrowser_Explain", SupportedOn = "ZaldeRex_1_0")]
        public static readonly BooleanSetting UseSystemBrowserForSignin = Registry.Bool(
            "UseSystemBrowserForSignin",
            defaultValue: false,
            tierScope: TierScope.Standard);

        /// <summary>
        /// Suppresses the notice shown when sign-in moves to the system browser.
        /// Off by default.
        /// </summary>
        [ManagedPolicy(DisplayNameKey = "ZaldeRex_ImanageSkipSystemBrowserConfirm", ExplainTextKey = "ZaldeRex_ImanageSkipSystemBrowserConfirm_Explain", SupportedOn = "ZaldeRex_1_0")]
        public static readonly BooleanSetting SystemBrowserSkipConfirm = Registry.Bool(
            "SystemBrowserSkipConfirm",
            defaultValue: false,
            tierScope: TierScope.Standard);
    }
}
