/*
 * Turns a comment model into a JSON record with string ids and operation DTOs, and rebuilds a
 * comment's text from the document tokens that its operations reference.
 */
using System;
using System.Linq;
using Lornetec.Docx.ChangeList.Models.Comments;
using Lornetec.Utilities.NetStandard.Extensions;
using Newtonsoft.Json;

namespace Lornetec.Docx.ChangeList.Json.DTO;

[Serializable]
public sealed record CommentDetailsDto(
    string Id,
    string Date,
    string Author,
    string? Initials,
    OperationDto[] Operations,
    string? ThreadRootId)
{
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public bool? Resolved { get; init; }
}

internal static class CommentDetailsDtoExtensions
{
    public static CommentDetailsDto ToDto(this CommentDetails c)
    {
        return new CommentDetailsDto(
            Id: c.Id.ToString(), 
            Date: c.Date, 
            Author: c.Author, 
            Initials: c.Initials, 
            Operations: c.Operations.Select(op => op.ToDto()).ToArray(),
            ThreadRootId: c.ThreadRootId?.ToString())
        {
            // A false Resolved becomes null, so the JsonProperty setting leaves it out of the JSON
            // entirely.
            Resolved = c.Resolved ? true : null
        };
    }

    public static string? GetCommentText(this CommentDetailsDto comment, ChangeListData changeListData)
    {
        // ToDictionary throws on a duplicate id, and the lookup below throws KeyNotFoundException
        // for any referenced id missing from DocumentTokens.
        var tokens = changeListData.DocumentTokens.ToDictionary(t => t.Token.Id);
        return
            comment.Operations
                .SelectMany(op => op.GetTokensIds())
                .Select(id => tokens[id].Token.Text)
                .WhereNotNull().StringConcat();
    }
}
