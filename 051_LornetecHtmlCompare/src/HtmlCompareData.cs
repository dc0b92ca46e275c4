/*
 * Carries the two HTML strings to compare, plus layout and image options. Its attributes make
 * System.Text.Json and Newtonsoft.Json read and write the same unchanged PascalCase property
 * names.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Html.Compare;

/// <summary>
/// Newtonsoft rejects input that omits any of the three strings or sets one to null. CompareImages
/// may be left out, and then it stays false.
/// </summary>
[Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(DefaultNamingStrategy))]
public record HtmlCompareData(
    [property: JsonPropertyName("Original")]
    [property: Newtonsoft.Json.JsonProperty(Required = Newtonsoft.Json.Required.Always)]
    string Original,
    [property: JsonPropertyName("Modified")]
    [property: Newtonsoft.Json.JsonProperty(Required = Newtonsoft.Json.Required.Always)]
    string Modified,
    [property: JsonPropertyName("LayoutOptimisation")]
    [property: Newtonsoft.Json.JsonProperty(Required = Newtonsoft.Json.Required.Always)]
    string LayoutOptimisation,
    [property: JsonPropertyName("CompareImages")]
    [property: Newtonsoft.Json.JsonProperty]
    bool CompareImages = false);
