/*
 * Stores activation state for the licensing library. Trial markers and the last validation time go
 * in the "Validator" settings namespace. The key origin is kept in the application settings, and
 * the activated product key in the sensitive configuration registry.
 */
extern alias activation;
using System;
using System.Globalization;
using Lornetec.CompareTool.Configuration;
using activation::Lornetec.Licensing.Activation.Activator;
using activation::Lornetec.Licensing.Activation.ProductKeys;
using Lornetec.Settings;

namespace Lornetec.CompareTool.Activation;

public class CompareLicenseActivationSettings : ILicenseActivationSettings
{
    private readonly SettingsNamespace settingsNamespace;

    /// <summary>
    /// Trial markers are keyed "trial_" plus the product ID and default to empty when they have
    /// never been set.
    /// </summary>
    public string GetTrialSettingForProductId(string productId)
        => settingsNamespace.LoadString("trial_" + productId, "", TierScope.Standard).Value;
    
    public void SetTrialSettingForProductId(string productId, string value)
        => settingsNamespace.LoadString("trial_" + productId, "", TierScope.Standard).Value = value;


    public CompareLicenseActivationSettings()
    {
        settingsNamespace = new SettingsNamespace("Validator");
    }

    public void SaveActivationKeyOrigin(ProductKeyOrigin origin) => Configuration.Settings.ActivationPolicyUsed.Value = origin;

    public ProductKeyOrigin GetActivationKeyOrigin() => Configuration.Settings.ActivationPolicyUsed.Value;

    public string GetActivatedProductKey() => SensitiveConfigurationRegistry.ActivatedProductKey.Value;

    public void SetActivatedProductKey(string productKey) => SensitiveConfigurationRegistry.ActivatedProductKey.Value = productKey;

    public DateTime? GetLastLicenseValidation()
    {
        // Reads the round-trip text written by SetLastLicenseValidation; an unset or unparsable
        // value gives null.
        if (!DateTime.TryParse(
                settingsNamespace.LoadString("lastValidation", "", TierScope.Standard).Value,
                CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind,
                out var parsedDate))
        {
            return null;
        }

        return parsedDate.ToUniversalTime();
    }

    public void SetLastLicenseValidation(DateTime utcNow)
    {
        // The time is stored in UTC using the round-trip "o" format, which carries a Z suffix, so
        // parsing it with RoundtripKind restores a UTC value.
        settingsNamespace.LoadString("lastValidation", "", TierScope.Standard).Value =
            utcNow.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
    }
}
