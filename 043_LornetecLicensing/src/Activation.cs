/*
 * Holds a license activation as exchanged in JSON with the licensing service, each property mapped
 * to a snake-case field by its JsonProperty name. Timestamps are kept as strings so they serialize
 * unchanged. The ignored ActivatedOn and ExpiresOn properties parse those strings into UTC
 * DateTime values on every read through one shared helper, so a malformed stored timestamp only
 * surfaces when those properties are read.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace Lornetec.Licensing;

public class Activation
{
    [JsonProperty("version")]
    public int Version { get; set; }

    [JsonProperty("description")]
    public string? Description { get; set; }

    [JsonProperty("product_name")]
    public string? ProductName { get; set; }

    [JsonProperty("product_key")]
    public string? ProductKey { get; set; }

    [JsonProperty("customer_name")]
    public string? CustomerName { get; set; }

    [JsonProperty("license_type")]
    public string? LicenseType { get; set; }

    [JsonProperty("license_isTrial")]
    public bool LicenseIsTrial { get; set; }

    [JsonProperty("license_activatedOn")]
    public string? LicenseActivatedOn { get; set; }

    [JsonProperty("license_checkPeriodDays")]
    public int LicenseCheckPeriod { get; set; }

    [JsonProperty("license_gracePeriodDays")]
    public int LicenseGracePeriod { get; set; }

    [JsonProperty("license_expiresOn")]
    public string? LicenseExpiresOn { get; set; }

    [JsonProperty("license_constraints")]
    public object? LicenseConstraints { get; set; }

    [JsonProperty("license_systemId")]
    public string? LicenseSystemId { get; set; }

    [JsonProperty("license_activationId")]
    public string? LicenseActivationId { get; set; }
    
    [JsonProperty("license_activationSig")]
    public string? LicenseActivationSig { get; set; }

    /// <summary>
    /// Recomputed on each read; throws if LicenseActivatedOn is null or is not a parsable
    /// timestamp.
    /// </summary>
    [JsonIgnore]
    public DateTime ActivatedOn => ParseUtc(LicenseActivatedOn);

    [JsonIgnore]
    public DateTime ExpiresOn => ParseUtc(LicenseExpiresOn);

    /// <summary>
    /// Text without an offset is taken as UTC and text with one is converted, so 10:00 at +02:00
    /// yields 08:00 with Kind Utc.
    /// </summary>
    private static DateTime ParseUtc(string? timestamp)
    {
        return DateTime.Parse(timestamp!, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
    }
}
