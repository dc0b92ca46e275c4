/*
 * Wraps the list of preview pages that a generate result carries in its optional standIn JSON
 * member.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types
{
    public sealed record GenerateResultStandInDto
    {
        [JsonPropertyName("pages")]
        public required IReadOnlyList<PreviewPageDto> Pages { get; init; }
    }
}
