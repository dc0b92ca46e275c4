/*
 * Wraps a token-with-regions DTO with an optional revision and the IDs of attached comments,
 * exposing the token's fields as read-through properties.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.ChangeList.Json.DTO;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.Model.Content;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Models;

/// <summary>
/// Extends TokenWithRegionDto with a revision and comment IDs.
/// </summary>
public sealed record ExtendedTokenInfo(
    TokenWithRegionDto Source,
    Revision? Revision,
    IReadOnlyList<string> CommentIds)
{
    public string Id => Source.Token.Id;
    public TokenDto Token => Source.Token;
    public IReadOnlyList<Region> Regions => Source.Regions;

    public string? Text => Token.Text;
    public string? Value => Token.Value;
    public TokenType Type => Token.Type;
    public string? CommentId => Token.CommentId;
    /// <summary>
    /// Checks only CommentIds, not the token's own CommentId, so a token with CommentId set but an
    /// empty list reports false.
    /// </summary>
    public bool HasComments => CommentIds.Any();
}
