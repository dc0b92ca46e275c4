/*
 * Plain data shapes for deserializing a presentation comparison result with System.Text.Json:
 * document tokens with their inner data and regions, a tree of operations, per-page note
 * operations and an unparsed markup scheme. The classes hold no logic, and each JSON name is fixed
 * by its attribute.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lornetec.ComparisonData.Converters.Docx;

namespace Lornetec.ComparisonData.Converters.Pptx
{
    public sealed class RawPptxInnerToken
    {
        /// <summary>
        /// Defaults to an empty string when the JSON omits the field, but an explicit JSON null
        /// still sets it to null.
        /// </summary>
        [JsonPropertyName("tokenId")]
        public string? TokenId { get; set; } = string.Empty;

        [JsonPropertyName("type")]
        public string? Type { get; set; }

        [JsonPropertyName("text")]
        public string? Text { get; set; }

        [JsonPropertyName("font")]
        public string? Font { get; set; }

        [JsonPropertyName("value")]
        public string? Value { get; set; }
    }

    public sealed class RawPptxToken
    {
        /// <summary>
        /// Starts as a fresh empty inner token, so a missing "token" field still leaves a non-null
        /// object.
        /// </summary>
        [JsonPropertyName("token")]
        public RawPptxInnerToken? Token { get; set; } = new RawPptxInnerToken();

        [JsonPropertyName("regions")]
        public List<RawRegion>? Regions { get; set; }
    }

    public sealed class RawPptxOperation
    {
        [JsonPropertyName("type")]
        public string? Type { get; set; }

        [JsonPropertyName("tokenId")]
        public string? TokenId { get; set; }

        [JsonPropertyName("deletionTokenId")]
        public string? DeletionTokenId { get; set; }

        [JsonPropertyName("insertionTokenId")]
        public string? InsertionTokenId { get; set; }

        [JsonPropertyName("moveName")]
        public string? MoveName { get; set; }

        /// <summary>
        /// Operations nest recursively through this list, so a consumer has to walk them as a tree.
        /// </summary>
        [JsonPropertyName("subOperations")]
        public List<RawPptxOperation>? SubOperations { get; set; }
    }

    public sealed class RawPptxNote
    {
        [JsonPropertyName("pageIndex")]
        public int PageIndex { get; set; }

        [JsonPropertyName("operations")]
        public List<RawPptxOperation> Operations { get; set; } = new List<RawPptxOperation>();
    }

    public sealed class RawPptxData
    {
        [JsonPropertyName("documentTokens")]
        public List<RawPptxToken>? DocumentTokens { get; set; }

        [JsonPropertyName("operations")]
        public List<RawPptxOperation>? Operations { get; set; }

        [JsonPropertyName("notes")]
        public List<RawPptxNote>? Notes { get; set; }

        /// <summary>
        /// Kept as a raw JsonElement, and null when the field is absent.
        /// </summary>
        [JsonPropertyName("inlineMarkupScheme")]
        public JsonElement? InlineMarkupScheme { get; set; }
    }
}
