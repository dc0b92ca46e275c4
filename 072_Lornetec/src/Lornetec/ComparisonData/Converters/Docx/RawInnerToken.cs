/*
 * Holds every field a token may carry under its JSON name; any absent property other than Id stays
 * null, so readers must check the ones they use.
 */
namespace Lornetec.ComparisonData.Converters.Docx
{
	using System.Collections.Generic;
	using System.Text.Json;
	using System.Text.Json.Serialization;
	public sealed class RawInnerToken
	{
		/// <summary>
		/// Kept as a raw JsonElement, so any JSON kind is accepted; ToPlainText renders it, e.g. 7
		/// as "7", and an omitted id as "undefined".
		/// </summary>
		[JsonPropertyName("id")]
		public JsonElement Id { get; set; }

		[JsonPropertyName("type")]
		public string Type { get; set; }

		[JsonPropertyName("text")]
		public string Text { get; set; }

		[JsonPropertyName("breakType")]
		public string BreakType { get; set; }

		[JsonPropertyName("value")]
		public string Value { get; set; }

		[JsonPropertyName("name")]
		public string Name { get; set; }

		[JsonPropertyName("childTokenIds")]
		public List<string> ChildTokenIds { get; set; }

		[JsonPropertyName("subType")]
		public string SubType { get; set; }

		/// <summary>
		/// Nullable, so an absent flag stays distinct from an explicit false.
		/// </summary>
		[JsonPropertyName("isPlaceholder")]
		public bool? IsPlaceholder { get; set; }

		[JsonPropertyName("altText")]
		public string AltText { get; set; }

		/// <summary>
		/// Nullable ints likewise keep a missing gridSpan, columnIndex, pageNumber or pageCount as
		/// null rather than 0.
		/// </summary>
		[JsonPropertyName("gridSpan")]
		public int? GridSpan { get; set; }

		[JsonPropertyName("vMerge")]
		public string VMerge { get; set; }

		[JsonPropertyName("columnIndex")]
		public int? ColumnIndex { get; set; }

		[JsonPropertyName("uri")]
		public string Uri { get; set; }

		[JsonPropertyName("anchor")]
		public string Anchor { get; set; }

		[JsonPropertyName("fieldType")]
		public string FieldType { get; set; }

		[JsonPropertyName("character")]
		public string Character { get; set; }

		[JsonPropertyName("font")]
		public string Font { get; set; }

		[JsonPropertyName("commentId")]
		public string CommentId { get; set; }

		[JsonPropertyName("footnoteId")]
		public string FootnoteId { get; set; }

		[JsonPropertyName("endnoteId")]
		public string EndnoteId { get; set; }

		[JsonPropertyName("pageNumber")]
		public int? PageNumber { get; set; }

		[JsonPropertyName("pageCount")]
		public int? PageCount { get; set; }
	}
}
