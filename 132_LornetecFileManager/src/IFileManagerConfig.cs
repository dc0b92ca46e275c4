/*
 * Settings passed to IFileManagerWindowLauncher.LaunchAsync: mode, locale, providers, a default
 * location, save-file path and name, accepted extensions and telemetry options. Json.NET cannot
 * construct an interface, so deserializing this shape, or its IItemLocator and IProviderDetails
 * members, needs concrete types or a converter.
 */
using System;
using Newtonsoft.Json;

namespace Lornetec.FileManager
{
    /// <summary>
    /// Null-ignoring only affects members that can be null. EnableTelemetry and
    /// EnableFetchTrackingTelemetry are plain bools and are always written, false when unset,
    /// whereas HideMinorVersionsByDefault and Locale are nullable and drop out when null. Mode is
    /// also always written; its default value 0 is Select, so an unset mode goes out as "select".
    /// Strings and lists that are null, such as SaveFileLocalPath or AcceptedExtensions, are
    /// omitted rather than sent as null.
    /// </summary>
    public interface IFileManagerConfig
    {
        /// <summary>accepted extensions</summary>
        [JsonProperty("acceptedExtensions", NullValueHandling = NullValueHandling.Ignore)]
        System.Collections.Generic.List<string> AcceptedExtensions { get; set; }

        /// <summary>default location</summary>
        [JsonProperty("defaultLocation", NullValueHandling = NullValueHandling.Ignore)]
        IItemLocator DefaultLocation { get; set; }

        /// <summary>default provider Id</summary>
        [JsonProperty("defaultProviderId", NullValueHandling = NullValueHandling.Ignore)]
        string DefaultProviderId { get; set; }

        /// <summary>enables fetch-tracking telemetry</summary>
        [JsonProperty("enableFetchTrackingTelemetry", NullValueHandling = NullValueHandling.Ignore)]
        bool EnableFetchTrackingTelemetry { get; set; }

        /// <summary>enables telemetry</summary>
        [JsonProperty("enableTelemetry", NullValueHandling = NullValueHandling.Ignore)]
        bool EnableTelemetry { get; set; }

        /// <summary>hide minor versions by default</summary>
        [JsonProperty("hideMinorVersionsByDefault", NullValueHandling = NullValueHandling.Ignore)]
        System.Nullable<bool> HideMinorVersionsByDefault { get; set; }

        /// <summary>locale</summary>
        [JsonProperty("locale", NullValueHandling = NullValueHandling.Ignore)]
        System.Nullable<ELocale> Locale { get; set; }

        /// <summary>mode</summary>
        [JsonProperty("mode", NullValueHandling = NullValueHandling.Ignore)]
        EFileManagerMode Mode { get; set; }

        /// <summary>providers</summary>
        [JsonProperty("providers", NullValueHandling = NullValueHandling.Ignore)]
        System.Collections.Generic.List<IProviderDetails> Providers { get; set; }

        /// <summary>save file's local path</summary>
        [JsonProperty("saveFileLocalPath", NullValueHandling = NullValueHandling.Ignore)]
        string SaveFileLocalPath { get; set; }

        /// <summary>save file's suggested name</summary>
        [JsonProperty("saveFileSuggestedName", NullValueHandling = NullValueHandling.Ignore)]
        string SaveFileSuggestedName { get; set; }

        /// <summary>telemetry host</summary>
        [JsonProperty("telemetryHost", NullValueHandling = NullValueHandling.Ignore)]
        string TelemetryHost { get; set; }

        /// <summary>telemetry key</summary>
        [JsonProperty("telemetryKey", NullValueHandling = NullValueHandling.Ignore)]
        string TelemetryKey { get; set; }
    }
}
