/*
 * Serializable pair of tag id lists, hidden and required, written under the JSON names
 * hiddenTagIds and requiredTagIds.
 */
namespace Lornetec.CompareTool.Configuration
{
    using System.Collections.Generic;
    using ElraVan.WebHost;
    using global::Newtonsoft.Json;

    public class TagSelections : IPersistedViewerValuesTagSelections
    {
        [JsonProperty("hiddenTagIds")]
        public List<string> HiddenTagIds { get; set; }

        [JsonProperty("requiredTagIds")]
        public List<string> RequiredTagIds { get; set; }
    }
}
