/*
 * Keeps per-product trial values and the last license validation time in a "Validator" settings
 * namespace. It also records the activation policy used. Every accessor loads its setting by key
 * with an empty-string default. The validation time is stored as round-trip ("o") text in UTC.
 */
extern alias activation;
using System;
using System.Globalization;

using Lornetec.Licensing;
using Lornetec.Licensing.Desktop;
using Lornetec.Settings;

using JetBrains.Annotations;

namespace Lornetec.CompareTool.Activation;

[UsedImplicitly]
public class DesktopSettingsWrapper : IDesktopSettingsWrapper
{
    private readonly SettingsNamespace settingsNamespace;

    public DesktopSettingsWrapper()
    {
        settingsNamespace = new SettingsNamespace("Validator");
    }

    public string GetTrialSettingForProductId(string productId)
    {
        var setting = settingsNamespace.LoadString("trial_" + productId, "");
        return setting.Value;
    }

    public void SetTrialSettingForProductId(string productId, string value)
    {
        var setting = settingsNamespace.LoadString("trial_" + productId, "");
        setting.Value = value;
    }

    public void ActivationPolicyUsed(Lornetec.Licensing.PolicyType policy)
    {
        // The stored key origin has the same members, in the same order, as the policy type.
        Configuration.Settings.ActivationPolicyUsed.Value = (activation::Lornetec.Licensing.Activation.ProductKeys.ProductKeyOrigin)policy;
    }

    public DateTime? GetLastLicenseValidation()
    {
        var setting = settingsNamespace.LoadString("lastValidation", "");
        // RoundtripKind keeps the kind that the "o" text carries, so "…Z" parses as UTC. Empty or
        // unparsable text (including a never-written setting) yields null instead of throwing.
        var result = DateTime.TryParse(setting.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var date)
            ? date.ToUniversalTime()
            : (DateTime?)null;
        return result;
    }

    public void SetLastLicenseValidation(DateTime utcNow)
    {
        var setting = settingsNamespace.LoadString("lastValidation", "");
        // If the caller passes a value of Unspecified kind, ToUniversalTime treats it as local
        // before it is formatted.
        setting.Value = utcNow.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
    }
}
