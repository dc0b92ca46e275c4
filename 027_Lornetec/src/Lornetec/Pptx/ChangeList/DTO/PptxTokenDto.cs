/*
 * Describes one presentation token for JSON: its id, its content type and the regions it covers.
 * Optional text, value and font are each dropped from the output when null.
 */
using System;
using System.Collections.Generic;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Pptx.ChangeList.DTO;

[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
internal sealed record PptxTokenDto(PptxTokenInfoDto Token, IReadOnlyList<Region> Regions)
{
    /// <summary>
    /// Sets only Text on the inner info. A call such as From("t1", type, regions) therefore leaves
    /// Text, Value and Font all null, and none of them is written.
    /// </summary>
    public static PptxTokenDto From(
        string tokenId,
        ContentType type,
        IReadOnlyList<Region> regions,
        string? text = null) =>
        new(new(tokenId, type) { Text = text }, regions);
}

[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
internal sealed record PptxTokenInfoDto(string TokenId, ContentType Type)
{
    /// <summary>
    /// Omitted rather than written as null, so consumers must treat a missing key as no text.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? Text { get; init; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? Value { get; init; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? Font { get; init; }
}
