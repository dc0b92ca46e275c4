/*
 * Keeps trial values, the activation key's origin and the last validation time as user-tier
 * strings in the "Validator" settings namespace, and keeps the activated product key in the
 * shell's settings registry. Each getter and setter loads its setting again with an empty default
 * and without persisting on load, then reads or assigns Value. Non-string values are stored as
 * text: the origin through ToString and Enum.TryParse, falling back to None, and the validation
 * time as round-trip "o" text in UTC.
 */
extern alias activation;
using System;
using System.Globalization;
using activation::Lornetec.Licensing.Activation;
using activation::Lornetec.Licensing.Activation.Activator;
using activation::Lornetec.Licensing.Activation.ProductKeys;
using Lornetec.Sweeper.UI.Shell.Settings;
using Lornetec.Settings;

namespace Lornetec.Sweeper.UI.Shell.Licensing;

/// <summary>
/// Persists trial / activation state under the <c>Validator</c> settings namespace.
/// </summary>
internal sealed class CleanLicenseActivationSettings : ILicenseActivationSettings
{
    /// <summary>
    /// Every key in this class lives under this namespace in the user tier (the settings store has
    /// no writable machine tier), as 025's ProductValidatorSettings keeps the same keys.
    /// </summary>
    private static readonly SettingsNamespace LicenseValidatorSettings = new("Validator");

    /// <summary>
    /// One key shared by the getter and the setter, so both address the same stored string.
    /// </summary>
    private const string LastValidationKey = "lastValidation";

    /// <inheritdoc />
    public string GetTrialSettingForProductId(string productId) =>
        LicenseValidatorSettings
            .LoadString("trial_" + productId, "", TierScope.UserOnly, persistOnInit: false)
            .Value;

    /// <inheritdoc />
    public void SetTrialSettingForProductId(string productId, string value) =>
        LicenseValidatorSettings.LoadString("trial_" + productId, "", TierScope.UserOnly, persistOnInit: false)
            .Value = value;

    /// <inheritdoc />
    public void SaveActivationKeyOrigin(ProductKeyOrigin origin) =>
        LicenseValidatorSettings.LoadString("activationPolicy", "", TierScope.UserOnly, persistOnInit: false)
            .Value = origin.ToString();

    /// <inheritdoc />
    public ProductKeyOrigin GetActivationKeyOrigin() =>
        Enum.TryParse(
            LicenseValidatorSettings.LoadString("activationPolicy", "", TierScope.UserOnly, persistOnInit: false).Value,
            out ProductKeyOrigin origin)
            ? origin
            : ProductKeyOrigin.None;

    /// <inheritdoc />
    public string? GetActivatedProductKey() => SweeperSettingsRegistry.ActivatedProductKey.Value;

    /// <inheritdoc />
    public void SetActivatedProductKey(string productKey) =>
        SweeperSettingsRegistry.ActivatedProductKey.Value = productKey;

    /// <inheritdoc />
    public DateTime? GetLastLicenseValidation()
    {
        // Invariant culture with RoundtripKind reads back the "o" text that
        // SetLastLicenseValidation writes, so a value ending in "Z" parses with Utc kind.
        if (!DateTime.TryParse(
                LicenseValidatorSettings
                    .LoadString(LastValidationKey, "", TierScope.UserOnly, persistOnInit: false)
                    .Value,
                CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind,
                out DateTime value))
        {
            // A never-written (empty) or unparseable value yields null instead of throwing.
            return null;
        }

        // Returns UTC to callers; a value that already has Utc kind comes back unchanged.
        return value.ToUniversalTime();
    }

    /// <inheritdoc />
    public void SetLastLicenseValidation(DateTime utcNow) =>
        LicenseValidatorSettings
            .LoadString(LastValidationKey, "", TierScope.UserOnly, persistOnInit: false)
            .Value = utcNow.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
}
