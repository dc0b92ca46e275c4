using System.Collections.Generic;
using System.Globalization;
using Lornetec.Culture;
using Lornetec.Licensing.Validation;
using Lornetec.Utilities.NetStandard;
using Lornetec.WebFrame.Abstractions.Settings;

namespace Lornetec.CompareTool.SettingsUi.WebSettings.Settings;

/// <summary>
/// Renders the read-only License tab, including the activation step
/// state held in <see cref="LicensingActivationContext"/>.
/// </summary>
public static class LicensingSettingsSchema
{
    /// <summary>
    /// Product display name.
    /// </summary>
    private static string Product(LicenseSnapshot l) =>
        l.Product == "lornetec-legal" ? Shared.LornetecLegal : Shared.Lornetec;

    /// <summary>
    /// Expires label:
    ///   - Not valid: empty (no Expires line shown).
    ///   - Valid with no expiry: "Never (perpetual)".
    ///   - Valid with expiry: "&lt;d MMMM yyyy&gt; (in N days)".
    /// </summary>
    private static string ExpiresLabel(LicenseSnapshot l) => l.Status switch
    {
        _ when l.Status != LicenseStatus.Valid => "",
        _ when l.ExpiresOnUtc is null => "Never (perpetual)",
        _ => $"{FormatExpiry(l.ExpiresOnUtc.Value)} (in {DaysRemainingLabel(l.ExpiresOnUtc.Value)})",
    };

    /// <summary>
    /// Shows customer name plus a days-remaining tag where the license
    /// expires, plus trial suffix where applicable.
    /// </summary>
    private static string LicensedToLabel(LicenseSnapshot l)
    {
        // Any status other than Valid, expired or invalid alike, reads as not activated.
        if (l.Status != LicenseStatus.Valid) return "Not activated";
        var name = l.CustomerName ?? "Unknown";
        // With no expiry, the label uses the Trial tag when IsTrial is set, otherwise Perpetual.
        if (l.ExpiresOnUtc is null)
            return $"{name} ({(l.IsTrial ? "Trial" : "Perpetual")})";
        var remaining = DaysRemainingLabel(l.ExpiresOnUtc.Value) + " remaining";
        return l.IsTrial
            ? $"{name} (Trial — {remaining})"
            : $"{name} ({remaining})";
    }

    private static string FormatExpiry(System.DateTime utc)
    {
        // Converts to local time first, so a UTC instant just after midnight can fall on the
        // previous or next local day. The month name follows the current culture.
        return utc.ToLocalTime().ToString("d MMMM yyyy", CultureInfo.CurrentCulture);
    }

    /// <summary>"1 day" / "N days". Caller composes into the
    /// surrounding parentheses.</summary>
    private static string DaysRemainingLabel(System.DateTime utc)
    {
        // Rounds up, so any part of a day counts as a whole one: 1.2 days left shows "2 days", and
        // 0.3 shows "1 day". Once the expiry has passed, this yields 0 or negative counts, such as
        // "-1 days".
        var days = (int)System.Math.Ceiling((utc - DateTimeProvider.UtcNow).TotalDays);
        return days == 1 ? "1 day" : $"{days} days";
    }

    /// <summary>
    /// Every getter calls Validate again, so each value shows the licence state at the moment it is
    /// read, not a cached one. A null validator is treated as a missing licence.
    /// </summary>
    public static IEnumerable<ISetting> CreateSettings(
        IOfflineLicenseValidator licenseValidator,
        LicensingActivationContext activationContext)
    {
        yield return new ReadOnlySetting(
            stateKey: "licensing.product",
            getValue: () => Product(licenseValidator?.Validate() ?? LicenseSnapshot.Missing));

        yield return new ReadOnlySetting(
            stateKey: "licensing.licenseType",
            getValue: () => (licenseValidator?.Validate() ?? LicenseSnapshot.Missing).LicenseType ?? "");

        // Falls back to masking null, so the key line is never left blank when the snapshot has no
        // masked key.
        yield return new ReadOnlySetting(
            stateKey: "licensing.productKey",
            getValue: () => (licenseValidator?.Validate() ?? LicenseSnapshot.Missing).MaskedProductKey
                          ?? LicenseSnapshot.MaskProductKey(null));

        yield return new ReadOnlySetting(
            stateKey: "licensing.licensedTo",
            getValue: () => LicensedToLabel(licenseValidator?.Validate() ?? LicenseSnapshot.Missing));

        yield return new ReadOnlySetting(
            stateKey: "licensing.expires",
            getValue: () => ExpiresLabel(licenseValidator?.Validate() ?? LicenseSnapshot.Missing));

        yield return new ReadOnlySetting(
            stateKey: "licensing.isActivated",
            getValue: () =>
                (licenseValidator?.Validate() ?? LicenseSnapshot.Missing).Status == LicenseStatus.Valid);

        // The Buy button is only surfaced while the active license is
        // a valid trial.
        yield return new ReadOnlySetting(
            stateKey: "licensing.isBuyVisible",
            getValue: () =>
            {
                var l = licenseValidator?.Validate() ?? LicenseSnapshot.Missing;
                // Needs both conditions: an expired trial does not offer Buy.
                return l is { Status: LicenseStatus.Valid, IsTrial: true };
            });

        // Activation step state.
        yield return new ReadOnlySetting(
            stateKey: "licensing.activationStep",
            getValue: () => activationContext.Step);

        yield return new ReadOnlySetting(
            stateKey: "licensing.activationError",
            getValue: () => activationContext.Error);
    }
}
