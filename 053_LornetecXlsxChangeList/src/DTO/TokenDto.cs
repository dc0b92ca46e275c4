using System;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Lornetec.Xlsx.ChangeList.DTO;

/// <summary>
/// A base class for a tokenized document.
/// </summary>
[Serializable]
[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
public record TokenDto(string Id, TokenKind Kind)
{
    /// <summary>
    /// An identifier of this token.
    /// Tokens share a single, unified address space.
    /// </summary>
    public string Id { get; init; } = Id;

    /// <summary>
    /// Identifies the kind of this annotated text token.
    /// </summary>
    public TokenKind Kind { get; init; } = Kind;

    /// <summary>
    /// If this token was a cell or a range, this member is set to its <see cref="RegionDto"/>
    /// describing the location within the document, otherwise, it will be <c>null</c>.
    /// </summary>
    [JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public RegionDto? Address { get; init; }

    /// <summary>
    /// A text value for this token.
    /// </summary>
    [JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public string? Text { get; init; }
}
