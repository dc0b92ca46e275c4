/*
 * Turns serialized redline profile JSON into a version-specific DTO, either for a single profile
 * or for a profile container. Each parse reads the text twice: first into a small type holding
 * only the Version number, then into the DTO class for version 1, 2 or 3. Any other version, or
 * any exception thrown while parsing, is logged and returned as false with a null out value, so
 * callers get no exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Lornetec.CompareTool.Profiles.Serialization.V1;
using Lornetec.CompareTool.Profiles.Serialization.V2;
using Lornetec.CompareTool.Profiles.Serialization.V3;
using Lornetec.Json;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using JetBrains.Annotations;
using log4net;
using Newtonsoft.Json;

namespace Lornetec.CompareTool.Profiles.Serialization;

internal static class RedlineProfileParser
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(RedlineProfileParser));

    /// <summary>
    /// Parses a raw input string containing serialized redline profile data and attempts
    /// to convert it into a valid instance of <see cref="IRedlineProfileDto"/>.
    /// </summary>
    public static bool TryParseProfileDto(string rawString, [NotNullWhen(true)] out IRedlineProfileDto? profileDto)
    {
        // Set up front so the out value stays null on every path that returns false.
        profileDto = null;

        if (string.IsNullOrWhiteSpace(rawString))
        {
            return false;
        }

        var trimmed = rawString.Trim();
        // A cheap pre-check. Text that is not a JSON object or array after trimming, such as a
        // plain name, is refused without logging an error.
        if (!trimmed.StartsWith('{') && !trimmed.StartsWith('['))
        {
            return false;
        }

        try
        {
            // The untrimmed string is parsed here; the trimmed copy is used only for the check
            // above.
            profileDto = ParseProfileDato(rawString);
            return true;
        }
        catch (Exception ex)
        {
            Log.Error("Could not parse profile", ex);
            return false;
        }
    }

    private static IRedlineProfileDto ParseProfileDato(string rawString)
    {
        var versionDto = rawString.FromJson<ProfilesVersion>();
        var version = versionDto.Version;
        // For example, "Version": 4 throws InvalidCaseException, which the catch below turns into
        // a false return.
        return version switch
        {
            1 => rawString.FromJson<RedlineProfileDtoV1>(),
            2 => rawString.FromJson<RedlineProfileDtoV2>(),
            3 => rawString.FromJson<RedlineProfileDtoV3>(),
            _ => throw new InvalidCaseException(version),
        };
    }

    public static bool TryParseContainerDto(string rawString, [NotNullWhen(true)] out IRedlineProfilesContainerDto? containerDto)
    {
        if (string.IsNullOrWhiteSpace(rawString))
        {
            containerDto = null;
            return false;
        }

        try
        {
            var versionDto = rawString.FromJson<ProfilesVersion>();
            var version = versionDto.Version;
            containerDto = version switch
            {
                1 => rawString.FromJson<RedlineProfilesContainerDtoV1>(),
                2 => rawString.FromJson<RedlineProfilesContainerDtoV2>(),
                3 => rawString.FromJson<RedlineProfilesContainerDtoV3>(),
                _ => throw new InvalidCaseException(version),
            };
            return true;
        }
        catch (Exception ex)
        {
            Log.Error("Could not parse profile container", ex);
            containerDto = null;
            return false;
        }
    }

    [Serializable]
    [JsonObject]
    private class ProfilesVersion : IProfilesVersion
    {
        /// <summary>
        /// This is the only value used from the first pass. It decides which DTO type reads the
        /// full text.
        /// </summary>
        public int Version { get; set; }
    }
}
