/*
 * Plain classes that System.Text.Json fills from camelCase JSON fields, with RawXlsxData at the
 * root holding token, operation, formula and inline-markup sections. Tokens, operation content and
 * formula addresses and parts stay as raw JsonElement values whose shape these classes do not fix.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Collections.Generic;
namespace Lornetec.ComparisonData.Converters.Xlsx {
  public sealed class RawXlsxOperation {
    /// <summary>
    /// Id, Kind and TokenId default to empty strings, so a field missing from the input reads as
    /// empty text rather than null.
    /// </summary>
    [JsonPropertyName("id")]
    public string Id { get; set; } = "";
    [JsonPropertyName("kind")]
    public string Kind { get; set; } = "";
    [JsonPropertyName("tokenId")]
    public string TokenId { get; set; } = "";
    /// <summary>
    /// Nullable, so an absent content field leaves this null instead of holding an element.
    /// </summary>
    [JsonPropertyName("content")]
    public JsonElement? Content { get; set; } = null;
  }
  public sealed class RawXlsxFormula {
    /// <summary>
    /// A default JsonElement has ValueKind Undefined, which is what a formula without an address
    /// field keeps.
    /// </summary>
    [JsonPropertyName("address")]
    public JsonElement Address { get; set; } = default;
    /// <summary>
    /// Each part is kept raw, so parts of different JSON kinds can share one list.
    /// </summary>
    [JsonPropertyName("content")]
    public List<JsonElement> Content { get; set; } = new List<JsonElement>();
  }
  public sealed class RawXlsxTextStyle {
    [JsonPropertyName("decoration")]
    public string? Decoration { get; set; } = null;
    [JsonPropertyName("textColour")]
    public string? TextColour { get; set; } = null;
  }
  /// <summary>
  /// Both text styles start as empty objects and stay non-null when their fields are absent, while
  /// every colour field defaults to null.
  /// </summary>
  public sealed class RawXlsxInlineMarkupScheme {
    [JsonPropertyName("insertedTextStyle")]
    public RawXlsxTextStyle InsertedTextStyle { get; set; } = new RawXlsxTextStyle();
    [JsonPropertyName("deletedTextStyle")]
    public RawXlsxTextStyle DeletedTextStyle { get; set; } = new RawXlsxTextStyle();
    [JsonPropertyName("changedCellValueColour")]
    public string? ChangedCellValueColour { get; set; } = null;
    [JsonPropertyName("changedCellFormulaColour")]
    public string? ChangedCellFormulaColour { get; set; } = null;
    [JsonPropertyName("deletedRowColour")]
    public string? DeletedRowColour { get; set; } = null;
    [JsonPropertyName("insertedRowColour")]
    public string? InsertedRowColour { get; set; } = null;
    [JsonPropertyName("deletedColumnColour")]
    public string? DeletedColumnColour { get; set; } = null;
    [JsonPropertyName("insertedColumnColour")]
    public string? InsertedColumnColour { get; set; } = null;
  }
  /// <summary>
  /// Only DocumentTokens defaults to an empty list; a missing operations, formulas or markup
  /// section stays null, whereas an empty array gives an empty list.
  /// </summary>
  public sealed class RawXlsxData {
    [JsonPropertyName("documentTokens")]
    public List<JsonElement> DocumentTokens { get; set; } = new List<JsonElement>();
    [JsonPropertyName("operations")]
    public List<RawXlsxOperation>? Operations { get; set; } = null;
    [JsonPropertyName("formulas")]
    public List<RawXlsxFormula>? Formulas { get; set; } = null;
    [JsonPropertyName("inlineMarkupScheme")]
    public RawXlsxInlineMarkupScheme? InlineMarkupScheme { get; set; } = null;
  }
}
