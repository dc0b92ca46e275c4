using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.ComparisonData.Reporting
{
    /// <summary>
    /// Row
    /// </summary>
    public sealed class Row
    {
        /// <summary>
        /// A user-specified identifier of the operation the row belongs to.
        /// </summary>
        [JsonPropertyName("identifier")]
        public string Identifier
        {get;
// Defaults to empty rather than null so the identifier is always written to JSON.
set;} = string.Empty;

        /// <summary>
        /// Operation id.
        /// Opt-in via <see cref="ReportOptions.IncludeOperationIds">IncludeOperationIds</see>.
        /// Not part of the public report JSON by default.
        /// </summary>
        [JsonPropertyName("operationId")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string OperationId
        {get;
set;}

        /// <summary>
        /// A human-readable location description for this row. The content and format of location description is
        /// specific to the Content type, and can be used by users of the library to gain an understanding of the
        /// portion of the document a row came from. For instance, for a whole-page row type, location will be translate
        /// to a page number. For a box, true box ID might be used.
        /// </summary>
        [JsonPropertyName("location")]
        public string Location
        {get;
set;} = string.Empty;

        /// <summary>
        /// The original operation type, which might encapsulate multiple atomic differences.
        /// </summary>
        [JsonPropertyName("operationType")]
        public string OperationType
        {get;
set;} = string.Empty;

        /// <summary>
        /// Unlike OperationType, omitted from JSON when null.
        /// </summary>
        [JsonPropertyName("operationKind")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string OperationKind
        {get;
set;}
        /// <summary>
        /// Content type, Text, Table, Cell and so on.
        /// </summary>
        [JsonPropertyName("contentType")]
        public string ContentType
        {get;
set;} = string.Empty;

        /// <summary>
        /// Status id
        /// </summary>
        [JsonPropertyName("statusId")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string StatusId
        {get;
set;}

        /// <summary>
        /// Differs between types, used to display changes
        /// </summary>
        [JsonPropertyName("textSegments")]
        public List<TextSegment> TextSegments
        {get;
set;} = new List<TextSegment>();

        /// <summary>
        /// Text of any comments that pertain to this operation, separated by a newline (\n) character.
        /// </summary>
        [JsonPropertyName("notes")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string Notes
        {get;
// Null leaves the key out of the JSON entirely, which differs from an empty string that is
// written.
set;}

        /// <summary>
        /// Token ids pertaining to this row. Only populated upon <see cref="ReportOptions.IncludeTokenIds"/>
        /// being enabled.
        /// </summary>
        [JsonPropertyName("tokenIds")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public List<string> TokenIds
        {get;
// Null rather than empty when IncludeTokenIds is off, so the key is not serialized.
set;}

        /// <summary>
        /// Name of the owning move-operation. Only populated for move sub-operations.
        /// </summary>
        [JsonPropertyName("moveName")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string MoveName
        {get;
set;}

        /// <summary>
        /// Omitted from JSON when null; the row then has no status label either.
        /// </summary>
        [JsonPropertyName("statusDetails")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public StatusTagDetails StatusDetails
        {get;
set;}

        /// <summary>
        /// Convenience accessor only, never serialized; null whenever StatusDetails is null.
        /// </summary>
        [JsonIgnore]
        public string StatusLabel
        {get
{
return StatusDetails?.Label;
}}
    }
}
