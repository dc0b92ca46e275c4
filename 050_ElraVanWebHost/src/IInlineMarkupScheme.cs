/*
 * Maps each kind of change to a style. Cell, row and column changes use the cell style, which
 * holds only a highlight color. Text changes and cellModified use the text style, with colors,
 * emphasis, strikethrough, underline and weight. A null entry is omitted, so a scheme can set just
 * the styles it needs.
 */
namespace ElraVan.WebHost;

using Newtonsoft.Json;

public interface IInlineMarkupScheme
{
	[JsonProperty(
		"cellDelete",
		NullValueHandling = NullValueHandling.Ignore)]
	IInlineMarkupSchemeCellStyle CellDelete { get; set; }

	[JsonProperty(
		"cellInsert",
		NullValueHandling = NullValueHandling.Ignore)]
	IInlineMarkupSchemeCellStyle CellInsert { get; set; }

	[JsonProperty(
		"cellMerge",
		NullValueHandling = NullValueHandling.Ignore)]
	IInlineMarkupSchemeCellStyle CellMerge { get; set; }

	/// <summary>
	/// cellModified is the only cell-named entry typed as a text style, so it can carry text color
	/// and decorations that the other cell entries cannot.
	/// </summary>
	[JsonProperty(
		"cellModified",
		NullValueHandling = NullValueHandling.Ignore)]
	IInlineMarkupSchemeTextStyle CellModified { get; set; }

	[JsonProperty(
		"cellSplit",
		NullValueHandling = NullValueHandling.Ignore)]
	IInlineMarkupSchemeCellStyle CellSplit { get; set; }

	[JsonProperty(
		"columnDeleted",
		NullValueHandling = NullValueHandling.Ignore)]
	IInlineMarkupSchemeCellStyle ColumnDeleted { get; set; }

	[JsonProperty(
		"columnInserted",
		NullValueHandling = NullValueHandling.Ignore)]
	IInlineMarkupSchemeCellStyle ColumnInserted { get; set; }

	[JsonProperty(
		"rowDeleted",
		NullValueHandling = NullValueHandling.Ignore)]
	IInlineMarkupSchemeCellStyle RowDeleted { get; set; }

	[JsonProperty(
		"rowInserted",
		NullValueHandling = NullValueHandling.Ignore)]
	IInlineMarkupSchemeCellStyle RowInserted { get; set; }

	[JsonProperty(
		"textDeletion",
		NullValueHandling = NullValueHandling.Ignore)]
	IInlineMarkupSchemeTextStyle TextDeletion { get; set; }

	[JsonProperty(
		"textInsertion",
		NullValueHandling = NullValueHandling.Ignore)]
	IInlineMarkupSchemeTextStyle TextInsertion { get; set; }

	/// <summary>
	/// Moves are split into from and to entries, so each end of a move gets its own style.
	/// </summary>
	[JsonProperty(
		"textMoveFrom",
		NullValueHandling = NullValueHandling.Ignore)]
	IInlineMarkupSchemeTextStyle TextMoveFrom { get; set; }

	[JsonProperty(
		"textMoveTo",
		NullValueHandling = NullValueHandling.Ignore)]
	IInlineMarkupSchemeTextStyle TextMoveTo { get; set; }
}
