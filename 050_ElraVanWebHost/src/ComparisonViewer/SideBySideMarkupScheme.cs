/*
 * Maps each kind of comparison markup to a color palette key, with Newtonsoft attributes fixing
 * the lower-case, underscore-separated JSON names.
 */
using Newtonsoft.Json;

namespace ElraVan.WebHost.ComparisonViewer
{
    public class SideBySideMarkupScheme : ISideBySideMarkupScheme
    {
        /// <summary>
        /// A key absent from the JSON leaves its property at the enum's default value.
        /// </summary>
        [JsonProperty("delete")]
        public ESideBySideColorPaletteKey Delete { get; set; }

        [JsonProperty("ignore")]
        public ESideBySideColorPaletteKey Ignore { get; set; }

        [JsonProperty("insert")] public ESideBySideColorPaletteKey Insert { get; set; }

        [JsonProperty("match")] public ESideBySideColorPaletteKey Match { get; set; }

        [JsonProperty("modify")] public ESideBySideColorPaletteKey Modify { get; set; }

        /// <summary>
        /// Moves and replacements each take two keys, so "move_from" and "move_to" can name
        /// different palette entries.
        /// </summary>
        [JsonProperty("move_from")]
        public ESideBySideColorPaletteKey MoveFrom { get; set; }

        [JsonProperty("move_to")] public ESideBySideColorPaletteKey MoveTo { get; set; }
        
        [JsonProperty("replace_delete")]
        public ESideBySideColorPaletteKey ReplaceDelete { get; set; }

        [JsonProperty("replace_insert")]
        public ESideBySideColorPaletteKey ReplaceInsert { get; set; }
    }
}
