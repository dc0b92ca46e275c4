/*
 * Maps each kind of change operation onto one flat JSON record. Only the fields that kind uses are
 * set, and the rest are left null so they are not written. Moves nest their sub-operations as
 * further records of the same type. The token helper walks that tree to collect every token id an
 * operation refers to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.ChangeList.Models.Operations;
using Lornetec.Utilities.NetStandard.Extensions;
using Newtonsoft.Json;

namespace Lornetec.Docx.ChangeList.Json.DTO;

/// <summary>
/// Every optional field is skipped in JSON when null, so each operation kind only emits its own
/// fields.
/// </summary>
[Serializable]
public record OperationDto(
    OperationType Type,
    string Author)
{
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? DeletionTokenId { get; init; }
    
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? InsertionTokenId { get; init; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? CommentId { get; init; }
    
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? MoveName { get; init; }
    
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public OperationDto[]? SubOperations { get; init; }
    
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public Models.Primitives.Region[]? Region { get; init; }
    
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public Models.Primitives.Region[]? Regions { get; init; }
    
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? TokenId { get; init; }
}

internal static class OperationDtoExtensions
{
    public static OperationDto ToDto(this IOperation operation)
    {
        // Cases are tested top to bottom, so an operation that matches several patterns takes the
        // first. Any other type throws ArgumentOutOfRangeException.
        switch (operation)
        {
            case CommentAnchorOperation o:
                return new OperationDto(o.Type, o.Author)
                {
                    TokenId = o.Token.Id.ToString(),
                    CommentId = o.CommentId.ToString()
                };
            
            case MoveOperation o:
            {
                // Sub-operations are converted by recursing into ToDto. Null Regions stay null and
                // are omitted, while a present sequence is copied into an array.
                return new OperationDto(o.Type, o.Author)
                {
                    MoveName = o.MoveName,
                    SubOperations = 
                        o
                            .SubOperations
                            .Select(so => so.ToDto())
                            .ToArray(),
                    Regions = o.Regions?.ToArray()
                };
            }
            
            case MoveSubOperation o:
                return new OperationDto(o.Type, o.Author)
                {
                    TokenId = o.Token.Id.ToString(),
                    MoveName = o.MoveName,
                };
            
            case Replacement replacement:
                // Replacements fill Region, not Regions, and carry two token ids instead of
                // TokenId.
                return new OperationDto(replacement.Type, replacement.Author)
                {
                    DeletionTokenId = replacement.Deletion.Id.ToString(),
                    InsertionTokenId = replacement.Insertion.Id.ToString(),
                    Region = replacement.Region?.ToArray()
                };
            
            case UnaryOperation o:
                return new OperationDto(o.Type, o.Author)
                {
                    TokenId = o.Token.Id.ToString()
                };
            default:
                throw new ArgumentOutOfRangeException(nameof(operation));
        }
    }
}

public static class OperationDtoTokenExtensions
{
    /// <summary>
    /// Yields this operation's own ids in the order TokenId, DeletionTokenId, InsertionTokenId,
    /// then the ids of each sub-operation depth-first. For example, a move with sub-operations
    /// holding tokens "a" and "b" yields "a", "b", because the move itself has no token ids.
    /// </summary>
    public static IEnumerable<string> GetTokensIds(this OperationDto operation)
    {
        var idsList = new List<string?>
        {
            operation.TokenId,
            operation.DeletionTokenId,
            operation.InsertionTokenId
        };
        // This is null when there are no sub-operations, and EmptyIfNull below turns that into an
        // empty sequence.
        var subOperations = operation.SubOperations?.SelectMany(op => op.GetTokensIds());
        return idsList.WhereNotNull().Concat(subOperations.EmptyIfNull());
    }
}
