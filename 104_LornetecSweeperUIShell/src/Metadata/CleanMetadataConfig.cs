using System;
using Lornetec.Sweeper.UI.Shell;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.UI.Shell.Metadata
{
    /// <summary>
    /// Cockpit-wide settings carried on the page config: the host mode, the
    /// capability flags, and the providers of the licence snapshot and the update
    /// status.
    /// </summary>
    [Serializable]
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public record CleanMetadataConfig()
    {
        /// <summary>
        /// The host mode the page boots in.
        /// </summary>
        public ShellAppMode AppMode { get; init; }

        /// <summary>
        /// The capability flags the page gates provider UI on.
        /// </summary>
        public ShellCapabilities Capabilities { get; init; } = new();

        /// <summary>
        /// Provides the licence snapshot.
        /// </summary>
        public Func<ShellLicenseInfo> GetLicense { get; init; } = () => new ShellLicenseInfo();

        /// <summary>
        /// Provides the update status.
        /// </summary>
        public Func<Sweeper.Types.Transport.UpdateStatusDto> GetUpdateStatus { get; init; }
    }
}
