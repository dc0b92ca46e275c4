/*
 * Supplies the listener's communication port and per-user enablement flag. Each comes from its own
 * settings entry but falls back to the matching Imanage setting while that entry still equals its
 * default.
 */
using Lornetec.Dms.Imanage.Config;
using Lornetec.Settings;

namespace Lornetec.HttpListener.CompareTool.Config
{
    public class HttpListenerConfig
    {
        /// <summary>
        /// If CommunicationPort still reads "4764", the Imanage port is returned; "5000" would be
        /// returned as is. A value set explicitly to "4764" also falls back.
        /// </summary>
        public string CommunicationPort => HttpListenerConfigurationRegistry.CommunicationPort.Value != HttpListenerConfigurationRegistry.CommunicationPort.DefaultValue
            ? HttpListenerConfigurationRegistry.CommunicationPort.Value
            : ImanageConfigurationRegistry.ImanageCommunicationPort.Value;
        /// <summary>
        /// Same fallback applies here, so only an explicit false overrides the Imanage flag.
        /// </summary>
        public bool PerUserCommunicationEnabled => HttpListenerConfigurationRegistry.CommunicationEnabled.Value != HttpListenerConfigurationRegistry.CommunicationEnabled.DefaultValue
            ? HttpListenerConfigurationRegistry.CommunicationEnabled.Value
            : ImanageConfigurationRegistry.ImanageCommunicationEnabled.Value;
    }

    public class HttpListenerConfigurationRegistry
    {
        private static readonly SettingsNamespace Ns = new(nameof(HttpListener));

        public static readonly BooleanSetting CommunicationEnabled = Ns.Bool(
            key: nameof(CommunicationEnabled),
            defaultValue: true,
            tierScope: TierScope.Standard
        );

        public static readonly StringSetting CommunicationPort = Ns.LoadString(
            key: nameof(CommunicationPort),
            defaultValue: "4764",
            tierScope: TierScope.Standard
        );
    }
}
