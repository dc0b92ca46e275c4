/*
 * Defines the JSON shape of a document token. Every token carries a string id and a type, and the
 * optional fields are filled in only for the kinds of token that use them. Newtonsoft.Json drops
 * any field left null, so each serialized token holds only its id, its type and whatever fields
 * were set.
 */
using System;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.Model.Content;
using Newtonsoft.Json;

#nullable disable warnings

namespace Lornetec.Docx.ChangeList.Json.DTO;

/// <summary>
/// The properties are init-only, so the fields are set once in an object initializer at
/// construction.
/// </summary>
[Serializable]
public record TokenDto(string Id, TokenType Type)
{
	/// <summary>
	/// Starts the DTO of <paramref name="token"/> with its id and type; the type-specific fields are
	/// set by the caller.
	/// </summary>
	internal TokenDto(Token token) : this(token.Id.ToString(), token.Type)
	{
	}

	/// <summary>
	/// Every optional property below has this attribute: a null value is left out of the output
	/// instead of being written as null. For example, a token with only Text set serializes as Id,
	/// Type and Text.
	/// </summary>
	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public string MoveName { get; init; }

	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public string Name { get; init; }

	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public ChangeListBreakType? BreakType { get; init; }

	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public string CommentId { get; init; }

	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public string FieldType { get; init; }

	/// <summary>
	/// Value types such as int, bool, char and enums are declared nullable so that an unset value
	/// stays null and is omitted. A plain int would write 0 for every token.
	/// </summary>
	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public int? PageNumber { get; init; }

	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public int? PageCount { get; init; }

	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public PageCountType? PageCountType { get; init; }

	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public string EndnoteId { get; init; }

	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public string FootnoteId { get; init; }

	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public string Uri { get; init; }

	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public string Anchor { get; init; }

	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public string Value { get; init; }

	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public PTabAlignment? Alignment { get; init; }

	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public string SubType { get; init; }

	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public bool? IsPlaceholder { get; init; }

	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public char? Character { get; init; }

	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public string Font { get; init; }

	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public string Text { get; init; }

	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public string AltText { get; init; }

	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public int? GridSpan { get; init; }

	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public string VMerge { get; init; }

	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public int? ColumnIndex { get; init; }

	/// <summary>
	/// Record equality compares this array by reference, so two DTOs holding separate arrays with
	/// the same ids are not equal.
	/// </summary>
	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
	public string[] ChildTokenIds { get; init; }
}
