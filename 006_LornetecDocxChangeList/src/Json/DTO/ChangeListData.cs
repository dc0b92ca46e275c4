/*
 * Holds the four parts of a serialized change list: tokens, operations, comments and the inline
 * markup scheme. Each part must be set at creation.
 */
using Lornetec.Docx.ChangeList.Json.DTO.MarkupScheme;

namespace Lornetec.Docx.ChangeList.Json.DTO;

[Serializable]
public sealed record ChangeListData
{
    public required IReadOnlyList<TokenWithRegionDto> DocumentTokens { get; init; }

    public required IReadOnlyList<OperationWithPartDto> Operations { get; init; }

    public required IReadOnlyList<CommentDetailsDto> Comments { get; init; }

    public required RedlineSettingsDto InlineMarkupScheme { get; init; }
}
