/*
 * JSON shape of a status tag, mapped to lowercase keys through Newtonsoft.Json attributes.
 */
using Newtonsoft.Json;

namespace Lornetec.CompareTool.SettingsUi.WebSettings
{
    internal class StatusTagDto
    {
        [JsonProperty("id")]
        public string Id { get; set; } = "";

        [JsonProperty("label")]
        public string Label { get; set; } = "";

        [JsonProperty("color")]
        public string Color { get; set; } = "";

        /// <summary>
        /// The only nullable field: it stays null when the key is absent, while the others default
        /// to "".
        /// </summary>
        [JsonProperty("shortcut")]
        public string? Shortcut { get; set; }
    }
}
