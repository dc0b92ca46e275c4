using System;
using System.Globalization;

using Lornetec.Licensing.Activation.ProductKeys;
using Lornetec.Settings;

namespace Lornetec.Licensing.Activation.Activator
{
    /// <summary>
    /// Encapsulates product settings related to product key validation.
    /// </summary>
    public sealed class ProductValidatorSettings
    {
        private const string _activationPolicy = "activationPolicy";
        private const string _lastValidation = "lastValidation";

        private readonly SettingsNamespace validatorNamespace;
        private readonly string product;

        public ProductValidatorSettings(string product, SettingsNamespace validator = null)
        {
            this.product = product;
            validatorNamespace = validator ?? new SettingsNamespace("Validator");
        }

        /// <returns>The trial status in case one's been reported.</returns>
        public string GetTrial(string productId) =>
            validatorNamespace.LoadString("trial_" + productId, "").Value;

        public void SetTrial(string productId, string value) =>
            validatorNamespace.LoadString("trial_" + productId, "").Value = value;

        /// <returns>The policy stored with the last key that was applied by
        /// the validator, or <see cref="ProductKeyOrigin.None"/> if no key
        /// has been applied, or if the stored policy cannot be transitioned
        /// into a <see cref="ProductKeyOrigin"/> instance.</returns>
        public ProductKeyOrigin GetActivationKeyOrigin() =>
            Enum.TryParse(LoadNonEmptyProductSpecificOrGlobal(_activationPolicy),
                          out ProductKeyOrigin origin)
                              ? origin
                              : ProductKeyOrigin.None;

        public void SaveActivationKeyOrigin(ProductKeyOrigin origin)
        {
            // Only the product's own entry is written; the shared entry is never updated.
            ProductSpecific(_activationPolicy).Value = origin.ToString();
        }

        /// <returns>The last time the validator connected to the licensing
        /// portal in order to validate the key that is used.</returns>
        public DateTime? GetLastLicenseValidation() =>
            DateTime.TryParse(LoadNonEmptyProductSpecificOrGlobal(_lastValidation),
                              CultureInfo.InvariantCulture,
                              DateTimeStyles.RoundtripKind,
                              out var value)
                ? value.ToUniversalTime()
                : (DateTime?)null;

        public void SetLastLicenseValidation(DateTime utcNow)
        {
            // Round-trip "o" text keeps the UTC marker, so the parse with RoundtripKind restores
            // the same instant. A value of Unspecified kind is treated as local time here.
            ProductSpecific(_lastValidation).Value =
                utcNow.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
        }

        private StringSetting ProductSpecific(string key)
        {
            // For key "lastValidation" and product "P" this is "lastValidation_P".
            return validatorNamespace.LoadString(key + "_" + product, "");
        }

        /// <summary>
        /// Returns the product's own value when non-empty, otherwise the shared value under the
        /// bare key, or empty when both are empty.
        /// </summary>
        private string LoadNonEmptyProductSpecificOrGlobal(string key)
        {
            StringSetting item = ProductSpecific(key);
            if (item.Value.Length > 0)
            {
                return item.Value;
            }

            string value = validatorNamespace.LoadString(key, "").Value;
            if (value.Length > 0)
            {
                // Copies the shared value into the product's entry so later reads stop falling
                // back; the shared entry is left as it is.
                item.Value = value;
            }

            return value;
        }
    }
}
