using System.Collections.Generic;

namespace Lornetec.FileManager
{
    /// <summary>
    /// Settings handed to the file manager window launcher: providers, default provider and
    /// location, accepted extensions, mode and the save-file details.
    /// </summary>
    public class FileManagerConfig : IFileManagerConfig
    {
        public List<string> AcceptedExtensions { get; set; }
        public IItemLocator DefaultLocation { get; set; }
        public string DefaultProviderId { get; set; }
        public bool EnableFetchTrackingTelemetry { get; set; }
        public bool EnableTelemetry { get; set; }
        public bool? HideMinorVersionsByDefault { get; set; }
        public ELocale? Locale { get; set; }
        public EFileManagerMode Mode { get; set; }
        public List<IProviderDetails> Providers { get; set; }
        public string SaveFileLocalPath { get; set; }
        public string SaveFileSuggestedName { get; set; }
        public string TelemetryHost { get; set; }
        public string TelemetryKey { get; set; }
    }
}
