/*
 * Describes one styled run of report text for JSON output. Text is always written, while every
 * other property is nullable and left out when unset, so a segment carries only the styling it
 * uses. Clone gives a copy that can be changed without touching the source.
 */
using System.Text.Json.Serialization;

namespace Lornetec.ComparisonData.Reporting
{
    public sealed class TextSegment
    {
        [JsonPropertyName("text")]
        public string Text
        {get;
// Defaults to empty rather than null, so the text property is present even for a segment that was
// never filled.
set;} = string.Empty;

        [JsonPropertyName("color")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string Color
        {get;
set;}

        [JsonPropertyName("backgroundColor")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string BackgroundColor
        {get;
set;}

        [JsonPropertyName("underline")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string Underline
        {get;
set;}

        [JsonPropertyName("strikethrough")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string Strikethrough
        {get;
set;}

        /// <summary>
        /// Nullable so a segment with no page omits pageIndex instead of writing 0.
        /// </summary>
        [JsonPropertyName("pageIndex")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public int? PageIndex
        {get;
set;}

        /// <summary>
        /// Name of the font family the text is rendered in (e.g. "Helvetica", "Courier New").
        /// </summary>
        [JsonPropertyName("fontFamily")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string FontFamily
        {get;
set;}

        /// <summary>
        /// The flags use bool? so that false and unset differ: only null is left out of the JSON,
        /// while an explicit false is still written.
        /// </summary>
        [JsonPropertyName("isAmbiguousDotSequence")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public bool? IsAmbiguousDotSequence
        {get;
set;}

        [JsonPropertyName("isDeemphasized")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public bool? IsDeemphasized
        {get;
set;}

        [JsonPropertyName("isMoveSubOperationInsert")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public bool? IsMoveSubOperationInsert
        {get;
set;}

        [JsonPropertyName("isMoveSubOperationDelete")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public bool? IsMoveSubOperationDelete
        {get;
set;}

        [JsonPropertyName("isMoveSubOperationMatch")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public bool? IsMoveSubOperationMatch
        {get;
set;}

        [JsonPropertyName("tooltip")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string Tooltip
        {get;
set;}
        /// <summary>
        /// A memberwise copy is enough here because every property is a string or a nullable value
        /// type, so the copy shares only immutable values.
        /// </summary>
        public TextSegment Clone()
        {
            return (TextSegment)MemberwiseClone();
        }
    }
}
