using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.HttpListener.CompareTool.Controllers
{
    /// <summary>
    /// A redline to serialize for, or prepare for, the editor, with the layout surface it is for
    /// (a LayoutOptimisation name). Keys stay "Redline" and "LayoutOptimisation", as the desktop
    /// reads them from the forwarded query.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(DefaultNamingStrategy))]
    public record HtmlEditorRedlineData(
        [property: JsonPropertyName("Redline")][property: JsonProperty(Required = Required.Always)] string Redline,
        [property: JsonPropertyName("LayoutOptimisation")][property: JsonProperty(Required = Required.Always)] string LayoutOptimisation);
}
