using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Everything an operation carries beyond its operation + user outer fields, shared by
/// <c>operation.apply</c>, <c>operation.revert</c>, and the Comparer's fills.
/// </summary>
public sealed record OperationPayloadsGroup
{
    /// <summary>
    /// The kind of operation the group belongs to.
    /// </summary>
    [JsonPropertyName("of")]
    public required OperationKind Of { get; init; }

    /// <summary>
    /// The resolved source the download wrote. Null where no download was made.
    /// </summary>
    [JsonPropertyName("check")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public SourceCheck? Check { get; init; }

    /// <summary>
    /// The one Find this group runs, if any.
    /// </summary>
    [JsonPropertyName("run")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public OperationPayloadsGroupRun? Run { get; init; }

    /// <summary>
    /// The re-derivation's validation query, if any.
    /// </summary>
    [JsonPropertyName("rederived")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public OperationPayloadsGroupRederived? Rederived { get; init; }

    /// <summary>
    /// For <see cref="OperationKind.FillContentControl"/> <i>before</i>,
    /// <see cref="OperationKind.FillTextBox"/> <i>before</i>, and
    /// <see cref="OperationKind.Bind"/>. The arrangement this Driver decided to cover and which
    /// placeholders it filled.
    /// </summary>
    [JsonPropertyName("covers")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyDictionary<string, IReadOnlyList<string>>? Covers { get; init; }

    /// <summary>
    /// For <see cref="OperationKind.FillContentControl"/> <i>before</i>. The names this Driver chose
    /// not to scan, so the Editor won't inspect them per floater.
    /// </summary>
    [JsonPropertyName("namesNotScanned")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<NotScannedDto>? NamesNotScanned { get; init; }
}

/// <summary>
/// A re-derivation's validation query: the requests that decide whether a recorded arrangement still
/// holds.
/// </summary>
public sealed record OperationPayloadsGroupRederived
{
    /// <summary>
    /// The arrangement's Lornetec Metadata Graph (DMG) version the run records.
    /// </summary>
    [JsonPropertyName("from")]
    public required int From { get; init; }

    /// <summary>
    /// The file-poll runs, in order, until one matches.
    /// </summary>
    [JsonPropertyName("runs")]
    public required IReadOnlyList<FindRequestDto> Runs { get; init; }
}

/// <summary>
/// One Find: the Find Text to match and how the scan matches it.
/// </summary>
public sealed record OperationPayloadsGroupRun
{
    /// <summary>
    /// The Find Text's Find Request, as scanned and never rebuilt, so its Qualifier survives at any
    /// depth.
    /// </summary>
    [JsonPropertyName("request")]
    public required FindRequestDto Request { get; init; }

    /// <summary>
    /// The one Transaction ID the scan matches exactly, isn't set where there isn't one.
    /// </summary>
    [JsonPropertyName("tx")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Tx { get; init; }

    /// <summary>
    /// The Revert's Transaction Date the scan matches exactly, isn't set where there isn't one.
    /// </summary>
    [JsonPropertyName("at")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? At { get; init; }
}

/// <summary>
/// Declares a payload as used by an Operation.
/// </summary>
public sealed record OperationPayloadsKeepOriginalSize
{
    /// <summary>
    /// Whether the Artwork Editor should scale the artwork to the size it had before, instead of to
    /// the placeholder's.
    /// </summary>
    [JsonPropertyName("on")]
    public required bool On { get; init; }
}
