using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Profiles;
using Lornetec.Dms.Imanage.Config;
using Lornetec.ExceptionHandling;
using Lornetec.Licensing.Validation;
using Lornetec.Settings;
using Lornetec.Utilities.NetStandard.Files;
using Newtonsoft.Json;

namespace Lornetec.CompareTool.SettingsUi.TroubleshootingSettings;

/// <summary>
/// Round-trips the desktop app's settings to a single JSON file, so the same state
/// can be exported off one machine and restored on another.
/// Each <see cref="SettingsFile"/> section is a flat string-keyed map;
/// <see cref="DeserializeSettings"/> flat-sets each section onto its underlying static type.
/// </summary>
public class SettingsSerializer {
	private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(SettingsSerializer));

	private readonly IOfflineLicenseValidator licenseValidator;
	private readonly IDesktopSettingsProvider settingsProvider;
	private readonly Func<Lornetec.CompareTool.Activation.LicensedFeatures> features;

	/// <summary>
	/// These iManage keys are left untouched on import, so a restored file does not overwrite the
	/// target machine's server address or client id.
	/// </summary>
	public string[] ImanagePropertiesToSkip = ["ImanageOnPremisesServerUrl", "ImanageOnPremisesClientId"];
	public string[] ComparePropertiesToSkip = [];
	private static readonly string[] FeaturePropertiesToSkip = [];

	public SettingsSerializer(IOfflineLicenseValidator licenseValidator = null, IDesktopSettingsProvider settingsProvider = null, Func<Lornetec.CompareTool.Activation.LicensedFeatures> features = null) {
		this.licenseValidator = licenseValidator;
		this.settingsProvider = settingsProvider;
		this.features = features;
	}

	public void SerializeSettings() {
		try {
			// The temp file is disposed on every path, including when the dialog is cancelled.
			using (DisposableTempFile tempFile = CreateSerializedSettings().AsDisposable()) {
				using (SaveFileDialog saveFileDialog = new SaveFileDialog()) {
					saveFileDialog.Filter = "Json File (.json)|*.json";
					saveFileDialog.FileName = "settings.json";

					DialogResult dialogResult = saveFileDialog.ShowDialog();

					if (dialogResult != DialogResult.OK) {
						return;
					}

					FilePath destinationFile = (FilePath)saveFileDialog.FileName;

					// Overwrite is needed because the save dialog has already let the user confirm
					// replacing an existing file.
					tempFile.FilePath.CopyTo(destinationFile, overwrite: true);
				}
			}
		} catch (Exception ex) {
			// Failures in building or copying the file are handed to the shared exception handling
			// instead of propagating to the caller.
			ExceptionsPubSub.Instance.RequestHandling(ex, LogLevel.Error);
		}
	}

	public TempFile CreateSerializedSettings() {
		// Every section is redacted before it is written to the file.
		var compareSettings = SettingsRedactor.Redact(Lornetec.CompareTool.Configuration.Settings.Export());
		// Merging happens before redaction, so a single redaction pass covers both sources.
		var featureSettings = SettingsRedactor.Redact(MergeFeatureSettings(
			FeatureConfigurationRegistry.Export(),
			ImanageConfigurationRegistry.Export()));
		var redlineProfiles = SettingsRedactor.Redact(RedlineProfileRepository.Export());

		// Keys are prefixed with their source section so the import path can route
		// each one to the matching static registry.
		var compareEnforced = Lornetec.CompareTool.Configuration.Settings.GetEnforcedKeysForExport();
		var featureEnforced = FeatureConfigurationRegistry.GetEnforcedKeysForExport().Concat(ImanageConfigurationRegistry.GetEnforcedKeysForExport()).ToList();

		List<string> enforced = [];
		AddEnforced(enforced, "Compare", compareEnforced);
		AddEnforced(enforced, "Feature", featureEnforced);

		var settingsFile = new SettingsFile() {
			LicenseProductName = licenseValidator?.Validate().Product,
			Compare = compareSettings,
			Feature = featureSettings,
			RedlineProfiles = redlineProfiles,
			// Null when nothing is enforced so the field is emitted as null rather than
			// as an empty array.
			Enforced = enforced.Count > 0 ? enforced : null,
			ComparisonTypeResolution = SnapshotComparisonTypeResolution(),
		};

		// Exported settings will always be newtonsoft formatted
		// This is the libraries default, so is easiest as a starter
		// even if we decide to move to the new Json library
		var json = JsonConvert.SerializeObject(settingsFile, Formatting.Indented);
		var jsonBytes = Encoding.UTF8.GetBytes(json);

		return TempFileFactory.Default.FromBytes(FileName.Parse("settings.json"), jsonBytes);
	}

	/// <summary>
	/// Snapshots the effective default comparison type and how it was resolved.
	/// Null when no settings provider is wired or the resolution fails.
	/// </summary>
	private ComparisonTypeResolutionReport SnapshotComparisonTypeResolution() {
		if (settingsProvider == null) {
			return null;
		}
		try {
			ComparisonOutputDefaults defaults = ComparisonOutputDefaults.From(settingsProvider);
			// Features may be unwired; the probe then receives null.
			var accessibility = ComparisonOutputCatalog.AccessibilityProbe(features?.Invoke());
			ComparisonOutputDefaultResolution resolution = ComparisonOutputDefaultResolver.Resolve(defaults, accessibility);
			ComparisonTypeResolutionReport report = new() {
				AdminValue = defaults.AdminValue?.ToString(),
				AdminStrategy = defaults.AdminStrategy.ToString(),
				UserValue = defaults.UserValue.ToString(),
				UserHasExplicitValue = defaults.UserHasExplicitValue,
				UserStrategy = defaults.UserStrategy.ToString(),
				Resolved = resolution.Resolved.ToString(),
				AppliedLayer = resolution.AppliedLayer.ToString(),
				Reason = resolution.Reason,
				// Empty → omitted (null), mirroring the Enforced-keys block above.
				SkippedLayers = resolution.SkippedLayers.Count > 0 ? new List<string>(resolution.SkippedLayers) : null,
			};
			return report;
		} catch (Exception ex) {
			// The resolved default is advisory diagnostics, never a reason to fail the export.
			Log.Warn("Could not snapshot the comparison type resolution for the settings export.", ex);
			return null;
		}
	}

	/// <summary>
	/// Merges the feature and imanage flat dictionaries into one map for the single
	/// "Feature" settings section, imanage keys winning on collision.
	/// </summary>
	private static IDictionary<string, object> MergeFeatureSettings(
		IDictionary<string, object> featureSettings,
		IDictionary<string, object> imanageSettings) {
		// Copying the feature map first means a key present in both maps ends up with the iManage
		// value, since later writes win.
		Dictionary<string, object> merged = new Dictionary<string, object>(featureSettings);
		foreach (KeyValuePair<string, object> imanageSetting in imanageSettings) {
			merged[imanageSetting.Key] = imanageSetting.Value;
		}
		return merged;
	}

	/// <summary>
	/// Appends each key of a section to the flat "Section\\Key" list.
	/// </summary>
	private static void AddEnforced(List<string> target, string section, IEnumerable<string> keys) {
		foreach (string key in keys) {
			// Backslash is the section separator; for example section "Feature" and key "X" gives
			// "Feature\X".
			target.Add(section + "\\" + key);
		}
	}

	public void DeserializeSettings(string settingsFilePath) {
		var json = File.ReadAllText(settingsFilePath);

		var settingsFile = JsonConvert.DeserializeObject<SettingsFile>(json);

		// A literal "null" JSON document deserializes to null and imports nothing. The enforced
		// keys, the redline profiles and the resolution report are read but never applied.
		if (settingsFile != null) {
			// The same Feature section is applied to both registries, reversing the merge on
			// export; each registry is given its own skip list.
			RegistrySettingsHelper.SetValuesFromDictionary(typeof(FeatureConfigurationRegistry), settingsFile.Feature, FeaturePropertiesToSkip);
			RegistrySettingsHelper.SetValuesFromDictionary(typeof(ImanageConfigurationRegistry), settingsFile.Feature, ImanagePropertiesToSkip);
			RegistrySettingsHelper.SetValuesFromDictionary(typeof(Lornetec.CompareTool.Configuration.Settings), settingsFile.Compare, ComparePropertiesToSkip);
		}
	}
}
