using System;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Lornetec.Xlsx.ChangeList.DTO;

/// <summary>
/// A reference to a <see cref="Lib.IToken"/>.
/// </summary>
[Serializable]
[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
public record TokenRefDto
{
    /// <summary>
    /// A token ID from the first compared document.
    /// </summary>
    [JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public string? Original { get; init; }

    /// <summary>
    /// A token ID from the second compared document.
    /// </summary>
    [JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public string? Modified { get; init; }

    /// <summary>
    /// Serialization only, do not use!
    /// </summary>
    public TokenRefDto()
    { }
}
