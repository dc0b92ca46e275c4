using Lornetec.Settings;
using Lornetec.Settings.Policy;

namespace Lornetec.Sweeper.UI.Shell.Settings
{
    /// <summary>
    /// The in-app HTTP listener the Office add-ins talk to (064's SweeperListener, started by the
    /// platform shell).
    /// </summary>
    internal static class ListenerSettings
    {
        /// <summary>The native settings registry namespace for these values (::ZaldeRex\Listener).</summary>
        internal static SettingsNamespace Namespace => Registry;

        /// <summary>
        /// Must match the "Clean\\Listener" path used by the settings exporter and the policy template.
        /// </summary>
        private static readonly SettingsNamespace Registry = new("Clean\\Listener");

        /// <summary>
        /// The localhost port the listener binds. It is the port the Windows service listener uses
        /// too (HttpListener CommunicationPort, 4764), so the shell can see a running service on it
        /// and leave the port to it.
        /// </summary>
        [ManagedPolicy(DisplayNameKey = "ZaldeRex_HttpListenerPort", ExplainTextKey = "ZaldeRex_HttpListenerPort_Explain", PresentationLabelKey = "ZaldeRex_HttpListenerPort_Label", SupportedOn = "ZaldeRex_1_0")]
        public static readonly IntegerSetting HttpListenerPort =
            Registry.LoadInt(
                "HttpListenerPort",
                defaultValue: 4764,
                tierScope: TierScope.Standard);

        /// <summary>
        /// Whether the shell starts its own HTTP listener. Default on; turned off where the
        /// Windows service serves the add-ins.
        /// </summary>
        [ManagedPolicy(DisplayNameKey = "ZaldeRex_UseInAppHttpListener", ExplainTextKey = "ZaldeRex_UseInAppHttpListener_Explain", SupportedOn = "ZaldeRex_1_0")]
        public static readonly BooleanSetting UseInAppHttpListener =
            Registry.Bool(
                "UseInAppHttpListener",
                defaultValue: true,
                tierScope: TierScope.Standard);
    }
}
