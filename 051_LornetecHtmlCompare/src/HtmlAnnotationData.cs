using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Html.Compare;

/// <summary>
/// A redline (the HTML a compare returned) whose revision annotations are to be added or cleared.
/// </summary>
[JsonObject(NamingStrategyType = typeof(DefaultNamingStrategy))]
public record HtmlAnnotationData(
	[property: JsonPropertyName("Redline")] [property: JsonProperty(Required = Required.Always)] string Redline
);
