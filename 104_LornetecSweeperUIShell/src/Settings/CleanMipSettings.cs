using Lornetec.Settings;
using Lornetec.Settings.Policy;
using Lornetec.Sweeper.Types.Settings;

namespace Lornetec.Sweeper.UI.Shell.Settings
{
    /// <summary>
    /// Microsoft Purview (MIP) support: the feature switch, what to do when an export would write a
    /// file whose protection was removed, and the app registration used to sign in.
    /// </summary>
    internal static class CleanMipSettings
    {
        /// <summary>The native settings registry namespace for these values (::ZaldeRex\Feature).</summary>
        internal static SettingsNamespace Namespace => Registry;

        /// <summary>
        /// Must match the "Clean\\Feature" path used by the settings exporter and the policy template.
        /// </summary>
        private static readonly SettingsNamespace Registry = new("Clean\\Feature");

        /// <summary>
        /// Whether protected files are opened through MIP. Default off; the settings screen edits it
        /// unless a policy pins it.
        /// </summary>
        [ManagedPolicy(DisplayNameKey = "ZaldeRex_MipEnabled", ExplainTextKey = "ZaldeRex_MipEnabled_Explain", SupportedOn = "ZaldeRex_1_0")]
        public static readonly BooleanSetting MipEnabled =
            Registry.Bool(
                "MipEnabled",
                defaultValue: false,
                tierScope: TierScope.Standard);

        /// <summary>
        /// Read by the export gate on every export: Warn asks the person to confirm, Block refuses.
        /// </summary>
        [ManagedPolicy(DisplayNameKey = "ZaldeRex_MipSaveBehavior", ExplainTextKey = "ZaldeRex_MipSaveBehavior_Explain", PresentationLabelKey = "ZaldeRex_MipSaveBehavior_Label", SupportedOn = "ZaldeRex_1_0", EnumItemKeys = new[] { "ZaldeRex_MipSaveBehavior_Warn", "ZaldeRex_MipSaveBehavior_Block" })]
        public static readonly EnumSetting<MipSaveBehaviorKind> MipSaveBehavior =
            Registry.Enum(
                "MipSaveBehavior",
                defaultValue: MipSaveBehaviorKind.Warn,
                tierScope: TierScope.Standard);

        /// <summary>
        /// The organisation's own app registration. Empty uses the shared default registration.
        /// </summary>
        [ManagedPolicy(DisplayNameKey = "ZaldeRex_MipClientId", ExplainTextKey = "ZaldeRex_MipClientId_Explain", PresentationLabelKey = "ZaldeRex_MipClientId_Label", SupportedOn = "ZaldeRex_1_0")]
        public static readonly StringSetting MipClientId =
            Registry.LoadString(
                "MipClientId",
                defaultValue: "",
                tierScope: TierScope.Standard);

        /// <summary>
        /// The sign-in authority, used only together with an own app registration. Empty leaves the
        /// authority to the sign-in library.
        /// </summary>
        [ManagedPolicy(DisplayNameKey = "ZaldeRex_MipAuthority", ExplainTextKey = "ZaldeRex_MipAuthority_Explain", PresentationLabelKey = "ZaldeRex_MipAuthority_Label", SupportedOn = "ZaldeRex_1_0")]
        public static readonly StringSetting MipAuthority =
            Registry.LoadString(
                "MipAuthority",
                defaultValue: "",
                tierScope: TierScope.Standard);
    }
}
