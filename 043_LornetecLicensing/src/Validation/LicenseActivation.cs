using System;
using System.Globalization;
using Newtonsoft.Json;
using log4net;

namespace Lornetec.Licensing.Validation;

/// <summary>
/// Holds a stored activation exactly as serialised; the JSON names must match what the signer
/// emitted.
/// </summary>
internal class LicenseActivation
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(LicenseActivation));

    #region Serialized fields. Order here matches GetSigningBlob (see ActivationVerifier).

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

    [JsonProperty("license_checkPeriodDays")]
    public int LicenseCheckPeriod { get; set; }

    [JsonProperty("license_gracePeriodDays")]
    public int LicenseGracePeriod { get; set; }

    [JsonProperty("license_expiresOn")]
    public string LicenseExpiresOn { get; set; }

    /// <summary>
    /// The value is not part of the signed data, since the signature covers the literal "{}" in its
    /// place.
    /// </summary>
    [JsonProperty("license_constraints")]
    public object LicenseConstraints { get; set; }

    [JsonProperty("license_systemId")]
    public string LicenseSystemId { get; set; }

    [JsonProperty("license_activationId")]
    public string LicenseActivationId { get; set; }

    [JsonProperty("license_activationSig")]
    public string LicenseActivationSig { get; set; }

    #endregion

    // Parsed forms of the timestamps above. With AdjustToUniversal and AssumeUniversal a
    // timestamp without an offset is taken as UTC and one with an offset is converted to UTC,
    // so activated/expiry arrive as Kind=Utc.
    [JsonIgnore]
    public DateTime ActivatedOn => ParseUtc(LicenseActivatedOn);

    /// <summary>
    /// ParseUtc throws on a missing or malformed timestamp; use the OrNull forms where the input is
    /// not known to parse.
    /// </summary>
    [JsonIgnore]
    public DateTime ExpiresOn => ParseUtc(LicenseExpiresOn);

    [JsonIgnore]
    public DateTime? ActivatedOnOrNull => TryParseUtc(LicenseActivatedOn);

    /// <summary>
    /// These return null instead of throwing when the timestamp is null, empty or malformed.
    /// </summary>
    [JsonIgnore]
    public DateTime? ExpiresOnOrNull => TryParseUtc(LicenseExpiresOn);

    /// <summary>
    /// True when the product, activation date, expiry, system id, activation id and
    /// signature fields are all present.
    /// </summary>
    [JsonIgnore]
    internal bool HasSignedFields =>
        !string.IsNullOrWhiteSpace(ProductName)
        && !string.IsNullOrWhiteSpace(ProductKey)
        && !string.IsNullOrWhiteSpace(LicenseActivatedOn)
        && !string.IsNullOrWhiteSpace(LicenseExpiresOn)
        && !string.IsNullOrWhiteSpace(LicenseSystemId)
        && !string.IsNullOrWhiteSpace(LicenseActivationId)
        && !string.IsNullOrWhiteSpace(LicenseActivationSig);

    /// <summary>
    /// Serialises only the JSON fields; the parsed dates and HasSignedFields are ignored.
    /// </summary>
    public string ToJson() => JsonConvert.SerializeObject(this);

    public static LicenseActivation FromJson(string json)
    {
        // A null input yields null without logging, unlike malformed input.
        if (json == null)
        {
            return null;
        }

        try
        {
            // Missing fields keep their defaults (null strings, 0 numbers, false), so a parse may
            // succeed while HasSignedFields is false.
            var activation = JsonConvert.DeserializeObject<LicenseActivation>(json);
            if (activation == null)
            {
                // Valid JSON with no content (e.g. "null"): log it, as the stored licence
                // may be corrupted.
                Log.Warn("Stored licence deserialised to null; it may be corrupted.");
            }
            return activation;
        }
        catch (Exception e)
        {
            // A corrupt or partial stored licence degrades to null rather than throwing.
            Log.Error("Could not parse the stored licence. We will return null.", e);
            return null;
        }
    }

    /// <summary>
    /// The combined styles give Kind=Utc: "2024-01-01T10:00+02:00" parses as 08:00 UTC, and a time
    /// without an offset stays as given.
    /// </summary>
    private static DateTime ParseUtc(string timestamp) => DateTime.Parse(
        timestamp, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

    private static DateTime? TryParseUtc(string timestamp) =>
        DateTime.TryParse(
            timestamp, CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var parsed)
            ? parsed
            : null;
}
