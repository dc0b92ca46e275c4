/*
 * Holds three change totals (changes, insertions, deletions) as camelCase JSON for Json.NET.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Html.Compare;

/// <summary>
/// Required.Always makes Json.NET throw when any of the three counts is absent.
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record HtmlChangeCounts(
    [property: JsonProperty(Required = Required.Always)] int Changes,
    [property: JsonProperty(Required = Required.Always)] int Insertions,
    [property: JsonProperty(Required = Required.Always)] int Deletions
);
