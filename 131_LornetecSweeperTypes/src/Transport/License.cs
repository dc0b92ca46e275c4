using System;
using System.Globalization;
using Lornetec.Licensing.Validation;
using Lornetec.Utilities.NetStandard;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

/// <summary>
/// Status payload returned by the sweeper for a given license key. JSON is camelCase.
/// </summary>
[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public sealed record LicenseStatusDto
{
    /// <summary>
    /// Whether the license is active.
    /// </summary>
    public bool Activated { get; init; }

    /// <summary>
    /// The masked form of the submitted product key (not the full key).
    /// </summary>
    public string? ProductKey { get; init; }

    /// <summary>
    /// The licensed product name.
    /// </summary>
    public string? ProductName { get; init; }

    /// <summary>
    /// Whether this is a trial key.
    /// </summary>
    public bool IsTrial { get; init; }

    /// <summary>
    /// Days remaining under the license (rounded up); null when not active or without expiry.
    /// </summary>
    public int? LicenseRemaining { get; init; }

    /// <summary>
    /// ISO-8601 expiry date; null when the license has no expiry.
    /// </summary>
    public string? LicenseExpiresOn { get; init; }

    /// <summary>
    /// Customer name of the validated license.
    /// </summary>
    public string? ValidatedName { get; init; }
}

/// <summary>
/// Builds the transport DTO from a <see cref="LicenseSnapshot"/>.
/// </summary>
public static class LicenseStatusDtoBuilder
{
    /// <summary>
    /// Build the camelCase DTO from a validated snapshot. A null
    /// snapshot yields an unactivated empty status.
    /// </summary>
    public static LicenseStatusDto BuildStatusDto(LicenseSnapshot? licence)
    {
        // Null input gives Activated and IsTrial false with every other member left null.
        if (licence is null)
        {
            return new LicenseStatusDto
            {
                Activated = false,
                IsTrial = false
            };
        }

        // Only the Active status counts as activated; any other status leaves LicenseRemaining
        // null while the expiry date is still reported.
        var activated = licence.Status == LicenseStatus.Valid;

        return new LicenseStatusDto
        {
            Activated = activated,
            ProductKey = licence.MaskedProductKey,
            ProductName = licence.Product,
            IsTrial = licence.IsTrial,
            LicenseRemaining = activated && licence.ExpiresOnUtc is { } e
                ? (int?)Math.Ceiling((e - DateTimeProvider.UtcNow).TotalDays)
                : null,
            LicenseExpiresOn = licence.ExpiresOnUtc is { } exp
                ? exp.ToString("O", CultureInfo.InvariantCulture)
                : null,
            ValidatedName = licence.CustomerName
        };
    }
}
