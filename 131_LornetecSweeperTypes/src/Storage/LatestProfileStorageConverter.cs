/*
 * Maps profiles between the domain Profile and the version-1 storage DTO in both directions.
 * ProfileFromDomain writes dates in round-trip "O" form and metadata kinds as their JSON enum
 * text, and ProfileToDomain reads them back in the same way. Unrecognised profile types and
 * document families fall back to defaults when read. Unknown kinds, unknown actions and malformed
 * dates throw.
 */
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Engine.Policies;
using Newtonsoft.Json;

namespace Lornetec.Sweeper.Types.Storage;


internal static class LatestProfileStorageConverter
{
    /// <summary>
    /// Type text is matched without regard to case. Text that does not parse falls back to
    /// ProfileType.User.
    /// </summary>
    internal static Profile ProfileToDomain(ProfileStorageDtoV1 dto) => new()
    {
        Id = dto.Id,
        Name = dto.Name,
        Type = Enum.TryParse<ProfileType>(dto.Type, ignoreCase: true, out var type)
            ? type
            : ProfileType.User,
        Created = string.IsNullOrEmpty(dto.Created)
            ? null
            : DateTime.Parse(dto.Created, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind),
        Updated = string.IsNullOrEmpty(dto.Updated)
            ? null
            : DateTime.Parse(dto.Updated, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind),
        Rules = dto.Rules.Select(d => new PolicyRule(
            Family: Enum.TryParse<DocumentFamily>(d.Family, ignoreCase: true, out var fam)
                ? fam
                : DocumentFamily.Unknown,
            Kind: ParseMetadataKind(d.Kind),
            Action: FromStorageDto(d.Action)
        )).ToList()
    };


    private static CleaningAction FromStorageDto(CleaningActionStorageDtoV1 dto) => dto.Action switch
    {
        "preserve"       => new CleaningAction.Preserve(),
        "remove"         => new CleaningAction.Remove(),
        "string-replace" => new CleaningAction.StringReplace(dto.Value ?? ""),
        "image-replace"  => new CleaningAction.ImageReplace(),
        "flatten"        => new CleaningAction.Flatten(),
        _ => throw new ArgumentException("Unknown cleaning action: " + dto.Action)
    };

    /// <summary>
    /// Quotes are added so that Json.NET parses the kind as a JSON string. This is the inverse of
    /// SerialiseMetadataKind.
    /// </summary>
    private static MetadataKind ParseMetadataKind(string s)
        => JsonConvert.DeserializeObject<MetadataKind>("\"" + s + "\"");

    /// <summary>
    /// The stored version is always written as 1, whatever the profile was loaded from.
    /// </summary>
    internal static ProfileStorageDtoV1 ProfileFromDomain(Profile profile) => new()
    {
        Version = 1,
        Id      = profile.Id,
        Name    = profile.Name,
        Type    = profile.Type.ToString(),
        Created = profile.Created is { } c ? c.ToString("O") : null,
        Updated = profile.Updated is { } u ? u.ToString("O") : null,
        Rules   = profile.Rules.Select(r => new PolicyRuleStorageDtoV1
        {
            Family = r.Family.ToString(),
            Kind   = SerialiseMetadataKind(r.Kind),
            Action = ToStorageDto(r.Action)
        }).ToList()
    };
    /// <summary>
    /// Each action maps to the same names that FromStorageDto reads, so a saved action loads back
    /// unchanged. Only StringReplace carries a Value.
    /// </summary>
    private static CleaningActionStorageDtoV1 ToStorageDto(CleaningAction action) => action switch
    {
        CleaningAction.Preserve            => new() { Action = "preserve" },
        CleaningAction.Remove              => new() { Action = "remove" },
        CleaningAction.StringReplace sr    => new() { Action = "string-replace", Value = sr.Value },
        CleaningAction.ImageReplace        => new() { Action = "image-replace" },
        CleaningAction.Flatten             => new() { Action = "flatten" },
        _                                  => throw new ArgumentOutOfRangeException(nameof(action), action, "Unknown cleaning action")
    };

    /// <summary>
    /// Removes the surrounding quotes from Json.NET's output, so the stored kind is the bare text
    /// that ParseMetadataKind wraps again.
    /// </summary>
    private static string SerialiseMetadataKind(MetadataKind k)
        => JsonConvert.SerializeObject(k).Trim('"');

}
