using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Html.Compare;

/// <summary>
/// The two e-mail bodies whose text is to be masked.
/// </summary>
[JsonObject(NamingStrategyType = typeof(DefaultNamingStrategy))]
public record HtmlObfuscateData(
	[property: JsonPropertyName("Original")] [property: JsonProperty(Required = Required.Always)] string Original,
	[property: JsonPropertyName("Modified")] [property: JsonProperty(Required = Required.Always)] string Modified
);
