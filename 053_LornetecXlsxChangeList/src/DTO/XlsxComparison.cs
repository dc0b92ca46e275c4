using Newtonsoft.Json;

namespace Lornetec.Xlsx.ChangeList.DTO;

/// <summary>
/// A rectangular bounds of a cell region.
/// </summary>
/// <param name="SheetId">Unique identifier of the sheet. Normally different from its name.</param>
/// <param name="Kind">Kind of the region.</param>
[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
[Serializable]
public record RegionDto(int SheetId, RegionKind Kind)
{
    /// <summary>
    /// Index empty data, indicates in which row it should be inserted.
    /// </summary>
    [Newtonsoft.Json.JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public int? Index { get; init; }
    
    /// <summary>
    /// Index of the cell, should be present if <see cref="RowIndex"/> is present.
    /// </summary>
    [Newtonsoft.Json.JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public int? ColIndex { get; init; }
    
    /// <summary>
    /// Index of the row, should be present if <see cref="ColIndex"/> is present.
    /// </summary>
    [Newtonsoft.Json.JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public int? RowIndex { get; init; }
    
    /// <summary>
    /// Start of the region, used for row and column types.
    /// </summary>
    [Newtonsoft.Json.JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public RegionDto? Start { get; init; }
    
    /// <summary>
    /// End of the region, used for row and column types.
    /// </summary>
    [Newtonsoft.Json.JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public RegionDto? End { get; init; }
    
    /// <summary>
    /// Column spans listed as excluded. Each span is inclusive at both ends, so Start 2 and End 4
    /// covers columns 2, 3 and 4. Only a null list is left out of the JSON; an empty list is still
    /// written as [].
    /// </summary>
    [Newtonsoft.Json.JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public IReadOnlyList<SpanDto>? ExcludeColumns { get; init; }
    /// <summary>
    /// Row spans, read the same inclusive way as ExcludeColumns, and also omitted only when null.
    /// This record does not check that Start is not greater than End, or that the spans are sorted
    /// or do not overlap.
    /// </summary>
    [Newtonsoft.Json.JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public IReadOnlyList<SpanDto>? ExcludeRows { get; init; }
}

/// <summary>
/// Region between an inclusive start and end.
/// </summary>
/// <param name="Start">Start index of the segment.</param>
/// <param name="End">End index of the segment.</param>
[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
[Serializable]
public record SpanDto(int Start, int End);

/// <summary>
/// Information about one operation of the diff.
/// </summary>
/// <param name="TokenId">Token identifier.</param>
/// <remarks>
/// Needs to be a reference since all the different infos are in references.
/// </remarks>
[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
[Serializable]
public record OperationDto(string Id, OperationKind Kind, string TokenId)
{
    /// <summary>
    /// Content, can be present when the operation is <see cref="OperationKind.Replaced"/>.
    /// </summary>
    [Newtonsoft.Json.JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public IReadOnlyList<PrimitiveEditDto>? Content { get; init; }
}

/// <summary>
/// Change of a formula.
/// </summary>
/// <param name="Address">Affected address.</param>
/// <param name="Content">Primitive edits with versions of the formula (token/token id).</param>
[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
[Serializable]
public record FormulaDto(RegionDto Address, IReadOnlyList<PrimitiveEditDto> Content);

/// <summary>
/// Primitive edit over some information (usually a token id).
/// </summary>
/// <param name="Kind">Kind of an operation.</param>
/// <param name="TokenId">Token identifier and position (old vs new).</param>
/// <remarks>
/// Needs to be a reference since all the other infos are in references.
/// </remarks>
[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
[Serializable]
public record PrimitiveEditDto(PrimitiveEditKind Kind, TokenRefDto TokenId);
