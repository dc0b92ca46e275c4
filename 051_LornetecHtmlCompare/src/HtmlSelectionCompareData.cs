using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Html.Compare;

/// <summary>
/// Record that represents the metadata accompanying the HTML and Selection data.
/// </summary>
[JsonObject(NamingStrategyType = typeof(DefaultNamingStrategy))]
public record HtmlSelectionCompareData(
    [property: JsonPropertyName("Original")][Newtonsoft.Json.JsonProperty(Required = Required.Always)] string Original,
    [property: JsonPropertyName("Modified")][Newtonsoft.Json.JsonProperty(Required = Required.Always)] string Modified,
    [property: JsonPropertyName("Selection")][Newtonsoft.Json.JsonProperty(Required = Required.Always)] string Selection,
    [property: JsonPropertyName("LayoutOptimisation")][Newtonsoft.Json.JsonProperty(Required = Required.Always)] string LayoutOptimisation,
    [property: JsonPropertyName("CompareImages")][Newtonsoft.Json.JsonProperty] bool CompareImages = false);
