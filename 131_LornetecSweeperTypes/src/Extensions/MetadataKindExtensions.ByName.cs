using System;
using Lornetec.Sweeper.Engine;
using Dto = Lornetec.Metadata.WebHost;

namespace Lornetec.Sweeper.Types.Extensions;

/// <summary>
/// Converts MetadataKind values between the Engine and DTO representations. The two enums name the
/// same kinds (the DTO spells some with other letter case, e.g. CustomUi for CustomUI), so a value
/// maps to the member of the same name; only the Engine's JavaScript is the DTO's JavaScriptAction.
/// </summary>
public static class MetadataKindExtensions
{
    /// <exception cref="ArgumentException">Thrown when kind has no DTO counterpart.</exception>
    public static Dto.EMetadataKind ToDto(this MetadataKind kind)
    {
        if (kind == MetadataKind.JavaScript)
        {
            return Dto.EMetadataKind.JavaScriptAction;
        }

        return Enum.TryParse<Dto.EMetadataKind>(kind.ToString(), ignoreCase: true, out var dto) && Enum.IsDefined(dto)
            ? dto
            : throw new ArgumentException($"Unknown MetadataKind: {kind}", nameof(kind));
    }

    /// <exception cref="ArgumentException">Thrown when kind has no Engine counterpart.</exception>
    public static MetadataKind FromDto(this Dto.EMetadataKind kind)
    {
        if (kind == Dto.EMetadataKind.JavaScriptAction)
        {
            return MetadataKind.JavaScript;
        }

        return Enum.TryParse<MetadataKind>(kind.ToString(), ignoreCase: true, out var engine) && Enum.IsDefined(engine)
            ? engine
            : throw new ArgumentException($"Unknown EMetadataKind: {kind}", nameof(kind));
    }
}
