using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.UI.Shell.Metadata
{
    /// <summary>
    /// The provider capability flags the page gates its UI on, one flag per
    /// provider, plus the document extensions available for conversion.
    /// </summary>
    [Serializable]
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public record ShellCapabilities
    {
        /// <summary>
        /// The flags are serialised in camelCase, for example supportsIManage, and all default to
        /// false unless set.
        /// </summary>
        public bool SupportsExport { get; init; }

        public bool SupportsIManage { get; init; }

        public bool SupportsNetDocuments { get; init; }

        public bool SupportsSharePoint { get; init; }

        public bool SupportsQuaritra { get; init; }

        /// <summary>
        /// Whether Microsoft Information Protection sensitivity features are available.
        /// </summary>
        public bool SupportsMip { get; init; }

        /// <summary>
        /// The document extensions that can be converted. Empty by default.
        /// </summary>
        public IReadOnlyList<string> ConvertSupportedExtensions { get; init; } =
            Array.Empty<string>();

    }
}
