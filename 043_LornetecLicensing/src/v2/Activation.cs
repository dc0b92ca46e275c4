/*
 * Holds the JSON form of a licence activation, mapping snake_case field names onto properties. The
 * activation and expiry dates are stored as strings. ActivatedOn and ExpiresOn parse them again
 * with DateTime.Parse on each read, and they are left out of serialization.
 */
using Newtonsoft.Json;
using System;

namespace Lornetec.Licensing.v2
{
    public class Activation
    {
        [JsonProperty("version")]
        public int Version { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("product_name")]
        public string ProductName { get; set; }

        [JsonProperty("product_key")]
        public string ProductKey { get; set; }

        [JsonProperty("customer_name")]
        public string CustomerName { get; set; }

        [JsonProperty("license_type")]
        public string LicenseType { get; set; }

        [JsonProperty("license_isTrial")]
        public bool LicenseIsTrial { get; set; }

        [JsonProperty("license_activatedOn")]
        public string LicenseActivatedOn { get; set; }

        /// <summary>
        /// DateTime.Parse throws on a null or badly formatted LicenseActivatedOn, and that happens
        /// at read time, not when deserializing.
        /// </summary>
        [JsonIgnore]
        public DateTime ActivatedOn { get { return DateTime.Parse(LicenseActivatedOn); } }

        [JsonProperty("license_checkPeriodDays")]
        public int LicenseCheckPeriod { get; set; }

        [JsonProperty("license_gracePeriodDays")]
        public int LicenseGracePeriod { get; set; }

        [JsonProperty("license_expiresOn")]
        public string LicenseExpiresOn { get; set; }

        /// <summary>
        /// Read by Validator to compute LicenseRemaining and the trial setting, so a bad
        /// LicenseExpiresOn string makes those steps throw.
        /// </summary>
        [JsonIgnore]
        public DateTime ExpiresOn { get { return DateTime.Parse(LicenseExpiresOn); } }

        [JsonProperty("license_constraints")]
        public object LicenseConstraints { get; set; }

        [JsonProperty("license_systemId")]
        public string LicenseSystemId { get; set; }

        [JsonProperty("license_systemVendor")]
        public string LicenseSystemVendor { get; set; }

        [JsonProperty("license_activationId")]
        public string LicenseActivationId { get; set; }

        [JsonProperty("license_activationSig")]
        public string LicenseActivationSig { get; set; }
    }
}
