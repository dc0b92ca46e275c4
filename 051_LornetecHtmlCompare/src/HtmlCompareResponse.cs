/*
 * Compare result pairing a document string with its change counts, as camelCase JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Html.Compare;

/// <summary>
/// Json.NET throws if either property is missing or null.
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record HtmlCompareResponse(
    [property: JsonProperty(Required = Required.Always)] string Document,
    [property: JsonProperty(Required = Required.Always)] HtmlChangeCounts ChangeCounts
);
