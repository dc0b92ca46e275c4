using System.Globalization;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Types.Storage;
using Lornetec.Sweeper.Types.Transport;
using Profile = Lornetec.Sweeper.Types.Storage.Profile;
using Lornetec.Metadata.WebHost;

namespace Lornetec.Sweeper.Types.Extensions;

public static class ProfileExtensions
{
    /// <summary>
    /// Pick the profile to clean with.
    /// When <paramref name="profileId"/> is supplied, the profile with that id is used.
    /// Otherwise the collection's configured default profile is used, falling back to
    /// the first profile in the collection.
    /// </summary>
    /// <exception cref="ProfileNotFoundException">
    /// Thrown when no matching profile is found.
    /// </exception>
    public static Profile ResolveProfile(
        this ProfileCollection collection,
        string? profileId = null
    )
    {
        // The null-coalescing operator binds tighter than the conditional, so the fallback to the
        // first profile applies only when no id is given. An explicit id that matches nothing
        // yields null and never falls back to another profile. Without an id, the configured
        // default is tried first, then the first profile. An empty collection yields null on
        // either path.
        var resolved =
            profileId != null
                ? collection.Profiles.FirstOrDefault(candidate => candidate.Id == profileId)
                : collection.Profiles.FirstOrDefault(candidate =>
                    candidate.Id == collection.DefaultProfileId
                )
                ?? collection.Profiles.FirstOrDefault();

        // The exception names the requested id when one was given, otherwise the configured
        // default id. When no id was given, this throw is reached only if the collection has no
        // profiles, so the reported default id may not be the cause.
        return resolved ?? throw new ProfileNotFoundException(profileId ?? collection.DefaultProfileId);
    }

    /// <summary>
    /// Build a runtime <see cref="Policy"/> from the profile's rules plus any
    /// caller-supplied overrides.
    /// </summary>
    public static Policy ToPolicy(
        this Profile profile,
        IEnumerable<PolicyOverride>? overrides = null
    )
    {
        // Each call builds a fresh policy, so rules and overrides from earlier calls never carry
        // over into this one.
        Policy policy = new(new MissingRulePolicy());

        // The profile's rules are added in their stored order, and all of them go in before any
        // override. Keep this order so that overrides are always applied on top of a complete rule
        // set.
        foreach (var rule in profile.Rules)
        {
            policy.AddRule(rule);
        }

        // Null overrides are treated as an empty sequence, so callers may leave the parameter out
        // and get a policy built only from the profile's rules.
        foreach (var o in overrides ?? Enumerable.Empty<PolicyOverride>())
        {
            // Overrides are added in the order the caller supplies them, after every profile rule.
            policy.AddOverride(o);
        }

        return policy;
    }

    /// <summary>
    ///  Convert a <see cref="ProfileCollection"/> to a <see cref="ProfileCollectionDto"/> for transport.
    /// </summary>
    public static ProfileCollectionDto ToDto(this ProfileCollection collection) =>
        new()
        {
            DefaultProfileId = collection.DefaultProfileId,
            Profiles = collection.Profiles
                .Select(p => p.ToDto())
                .Concat(collection.ErrorProfiles.Select(e => e.ToDto()))
                .ToList(),
        };

    /// <summary>
    /// Convert a profile-load result to a DTO for transport, including the
    /// editable flag, optional warning, and enforced metadata kinds.
    /// </summary>
    public static ProfileLoadResultDto ToDto(this ProfileLoadResult result) =>
        new()
        {
            Profiles = ToDto(result.Profiles),
            IsEditable = result.IsEditable,
            Warning = result.Warning,
            EnforcedKinds = result.EnforcedRules.Rules
                .Select(r => r.Kind.ToDto())
                .Distinct()
                .ToList(),
        };

    /// <summary>
    /// Convert an ErrorProfile to a DTO for transport.
    /// </summary>
    public static ProfileDto ToDto(this ErrorProfile error) =>
        new()
        {
            Id = error.Id,
            Name = error.Name ?? "(unknown)",
            Error = error.Error,
        };

    /// <summary>
    /// Convert a ProfileCollectionDto to a <see cref="ProfileCollection"/> for persistence.
    /// </summary>
    public static ProfileCollection FromDto(this ProfileCollectionDto dto) =>
        new()
        {
            DefaultProfileId = dto.DefaultProfileId,
            Profiles = dto.Profiles.Select(p => p.FromDto()).ToList(),
        };
    /// <summary>
    /// Convert a Profile to a ProfileDto for transport.
    /// </summary>
    public static ProfileDto ToDto(this Profile profile) =>
    new()
    {
        Id = profile.Id,
        Name = profile.Name,
        Type = profile.Type,
        Created = profile.Created?.ToString("O"), // ISO 8601 format
        Updated = profile.Updated?.ToString("O"),
        Rules = profile.Rules.Select(r => r.ToDto()).ToList(),
    };

    /// <summary>
    /// Convert a PolicyRule to a PolicyRuleDto for transport.
    /// </summary>
    public static PolicyRuleDto ToDto(this PolicyRule rule) =>
        new()
        {
            Family = rule.Family.ToDto(),
            Kind = rule.Kind.ToDto(),
            Action = rule.Action.ToDto(),
        };

    /// <summary>
    /// Convert a ProfileDto to a Profile for persistence.
    /// </summary>
    public static Profile FromDto(this ProfileDto dto) =>
        new()
        {
            Id = dto.Id,
            Name = dto.Name,
            Type = dto.Type,
            Created = string.IsNullOrEmpty(dto.Created)
                ? null
                : DateTime.Parse(dto.Created, CultureInfo.CurrentCulture),
            Updated = string.IsNullOrEmpty(dto.Updated)
                ? null
                : DateTime.Parse(dto.Updated, CultureInfo.CurrentCulture),
            Rules = dto.Rules.Select(r => r.FromDto()).ToList(),
        };

    /// <summary>
    /// Convert a PolicyRuleDto to a PolicyRule for persistence or runtime use.
    /// </summary>
    public static PolicyRule FromDto(this PolicyRuleDto dto) =>
        new(
            dto.Family.FromDto(),
            dto.Kind.FromDto(),
            dto.Action.ToAction()
        );

    /// <summary>
    /// Convert a <see cref="DocumentFamily"/> to its transport EDocumentFamily.
    /// </summary>
    /// <exception cref="ArgumentException">
    /// Thrown when the supplied <paramref name="family"/> is not a known value.
    /// </exception>
    /// <returns>The corresponding EDocumentFamily value.</returns>
    public static EDocumentFamily ToDto(this DocumentFamily family) =>
        family switch
        {
            DocumentFamily.Word => EDocumentFamily.Word,
            DocumentFamily.Excel => EDocumentFamily.Excel,
            DocumentFamily.Slides => EDocumentFamily.Slides,
            DocumentFamily.Image => EDocumentFamily.Image,
            DocumentFamily.Pdf => EDocumentFamily.Pdf,
            _ => throw new ArgumentException($"Unknown DocumentFamily: {family}", nameof(family)),
        };

    /// <summary>
    /// Convert the transport EDocumentFamily to an engine
    /// <see cref="DocumentFamily"/>.
    /// </summary>
    /// <exception cref="ArgumentException">
    /// Thrown when the supplied <paramref name="family"/> is not a known value.
    /// </exception>
    public static DocumentFamily FromDto(this EDocumentFamily family) =>
        family switch
        {
            EDocumentFamily.Word => DocumentFamily.Word,
            EDocumentFamily.Excel => DocumentFamily.Excel,
            EDocumentFamily.Slides => DocumentFamily.Slides,
            EDocumentFamily.Image => DocumentFamily.Image,
            EDocumentFamily.Pdf => DocumentFamily.Pdf,
            _ => throw new ArgumentException($"Unknown EDocumentFamily: {family}", nameof(family)),
        };

    /// <summary>
    /// Convert the transport DTO back to a runtime <see cref="PolicyOverride"/>.
    /// </summary>
    public static PolicyOverride FromDto(this PolicyOverrideDto dto) =>
        new(
            dto.Path.ToPath(),
            dto.Kind.FromDto(),
            dto.Action.ToAction()
        );

    /// <summary>
    /// Convert a collection of transport DTOs back to runtime
    /// <see cref="PolicyOverride"/>s.
    /// </summary>
    public static List<PolicyOverride> FromDto(this IEnumerable<PolicyOverrideDto> dtos) =>
        dtos.Select(d => d.FromDto()).ToList();

    /// <summary>
    /// Convert a runtime <see cref="PolicyOverride"/> to its transport DTO.
    /// The resource path is serialised as the list of its segment ids.
    /// </summary>
    public static PolicyOverrideDto ToDto(this PolicyOverride o) =>
        new()
        {
            Path = o.Resource.ToList().Select(r => r.Id).ToList(),
            Kind = o.Kind.ToDto(),
            Action = o.Action.ToDto(),
        };
}
