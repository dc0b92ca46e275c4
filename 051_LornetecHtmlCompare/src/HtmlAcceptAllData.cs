using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Html.Compare;

/// <summary>
/// An annotated redline all of whose revisions are to be accepted, or all rejected.
/// </summary>
[JsonObject(NamingStrategyType = typeof(DefaultNamingStrategy))]
public record HtmlAcceptAllData(
	[property: JsonPropertyName("AnnotatedRedline")] [property: JsonProperty(Required = Required.Always)] string AnnotatedRedline
);
