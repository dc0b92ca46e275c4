using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Html.Compare;

/// <summary>
/// A redline to prepare for the editor, or an edited redline to serialize back, with the layout
/// surface it is for (a <see cref="Compare.LayoutOptimisation"/> name).
/// </summary>
[JsonObject(NamingStrategyType = typeof(DefaultNamingStrategy))]
public record HtmlEditorRedlineData(
	[property: JsonPropertyName("Redline")] [property: JsonProperty(Required = Required.Always)] string Redline,
	[property: JsonPropertyName("LayoutOptimisation")] [property: JsonProperty(Required = Required.Always)] string LayoutOptimisation
);
