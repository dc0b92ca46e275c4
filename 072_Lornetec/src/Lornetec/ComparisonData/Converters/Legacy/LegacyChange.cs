/*
 * Legacy change record read from JSON. The style converter uses its texts and StylesInfo, and it
 * takes Text ahead of LeftText or RightText for both sides.
 */
using System.Text.Json.Serialization;
using Lornetec.ComparisonData.Converters.Ideal;

namespace Lornetec.ComparisonData.Converters.Legacy
{
    public sealed class LegacyChange
    {
        [JsonPropertyName("kind")]
        public string Kind { get; set; } = string.Empty;

        [JsonPropertyName("leftText")]
        public string? LeftText { get; set; }

        [JsonPropertyName("rightText")]
        public string? RightText { get; set; }

        [JsonPropertyName("text")]
        public string? Text { get; set; }

        [JsonPropertyName("leftRegion")]
        public LegacyRegion? LeftRegion { get; set; }

        [JsonPropertyName("rightRegion")]
        public LegacyRegion? RightRegion { get; set; }

        [JsonPropertyName("deletionMark")]
        public Mark? DeletionMark { get; set; }

        [JsonPropertyName("insertionMark")]
        public Mark? InsertionMark { get; set; }

        /// <summary>
        /// Source of the style changes and of the style lists their indexes point into.
        /// </summary>
        [JsonPropertyName("stylesInfo")]
        public LegacyStylesInfo? StylesInfo { get; set; }

        /// <summary>
        /// Read through JsScalarStringConverter rather than through plain string binding.
        /// </summary>
        [JsonPropertyName("moveId")]
        [JsonConverter(typeof(JsScalarStringConverter))]
        public string? MoveId { get; set; }

        [JsonPropertyName("viewerProperties")]
        public LegacyViewerProperties? ViewerProperties { get; set; }
    }
}
