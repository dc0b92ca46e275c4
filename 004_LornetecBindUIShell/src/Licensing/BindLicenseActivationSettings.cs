using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Lornetec.Licensing.Activation.Activator;
using Lornetec.Licensing.Activation.ProductKeys;
using Lornetec.Settings;

namespace Lornetec.Bind.UI.Shell.Licensing;

/// <summary>
/// Where the licence activation is kept between runs of the product.
/// </summary>
/// <remarks>
/// This is kept in the shared settings store, so the same licence is found after the product has been upgraded.
/// </remarks>
[SuppressMessage("ReSharper", "InvertIf", Justification = "Readability.")]
public sealed class BindLicenseActivationSettings : ILicenseActivationSettings
{
    /// <summary>The settings namespace the activation is kept in.</summary>
    public const string ActivationNamespace = @"Bind\Activation";

    /// <summary>
    /// The settings namespace the validator's trial settings are kept in.
    /// </summary>
    public const string ValidatorNamespace = "Validator";

    private readonly ProductValidatorSettings _validator;

    private readonly SettingsNamespace _activation;

    private StringSetting LastValidation => _activation.LoadString("lastValidation");

    private StringSetting ActivationPolicy => _activation.LoadString("activationPolicy");

    /// <summary>
    /// Makes the settings over the activation namespace and the validator namespace.
    /// </summary>
    public BindLicenseActivationSettings(
        SettingsNamespace activation,
        SettingsNamespace validator)
    {
        _activation = activation;
        // The trial settings are kept under the product "Bind" within the validator namespace.
        _validator = new ProductValidatorSettings("Bind", validator);
    }

    /// <inheritdoc />
    public string GetTrialSettingForProductId(string productId)
    {
        return _validator.GetTrial(productId);
    }

    /// <inheritdoc />
    public void SetTrialSettingForProductId(string productId, string value)
    {
        _validator.SetTrial(productId, value);
    }

    /// <inheritdoc />
    public void SaveActivationKeyOrigin(ProductKeyOrigin origin)
    {
        // Stored as the enum member's name, which the reader below parses.
        ActivationPolicy.Value = origin.ToString();
    }

    /// <inheritdoc />
    public ProductKeyOrigin GetActivationKeyOrigin()
    {
        // A missing or unparseable value gives the enum's default origin.
        return Enum.TryParse(ActivationPolicy.Value, out ProductKeyOrigin origin)
            ? origin
            : default;
    }

    /// <inheritdoc />
    public string GetActivatedProductKey()
    {
        // Read and written under the same name "ActivatedProductKey".
        return _activation
            .LoadString("ActivatedProductKey")
            .Value;
    }

    /// <inheritdoc />
    public void SetActivatedProductKey(string productKey)
    {
        _activation
            .LoadString("ActivatedProductKey")
            .Value = productKey;
    }

    /// <inheritdoc />
    public DateTime? GetLastLicenseValidation()
    {
        var stored = LastValidation.Value;
        // RoundtripKind keeps the UTC marker written by the round-trip "o" format. A missing or
        // unparseable value gives null, as when no validation has been recorded.
        return DateTime.TryParse(stored, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var result)
            ? result.ToUniversalTime()
            : null;
    }

    /// <inheritdoc />
    public void SetLastLicenseValidation(DateTime utcNow)
    {
        // A value of Unspecified kind is treated as local time and converted to UTC before it is
        // stored.
        LastValidation.Value = utcNow.ToUniversalTime()
            .ToString("o", CultureInfo.InvariantCulture);
    }
}
