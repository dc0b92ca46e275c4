/*
 * Represents a comment anchor, paired with its comment id, as a unary operation that counts as a
 * match.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.Model.Ids;
using JetBrains.Annotations;

namespace Lornetec.Docx.ChangeList.Models.Operations;

[PublicAPI]
[UsedImplicitly]
[SuppressMessage("Performance", "CA1067:Override Equals when implementing IEquatable")]
internal sealed record CommentAnchorOperation(CommentAnchorToken Token, CommentId CommentId) : IUnaryOperation
{
    public OperationType Type => OperationType.Match;

    /// <summary>
    /// Returns the text "null", not a null reference.
    /// </summary>
    public string Author => "null";

    Token IUnaryOperation.Token => Token;
}
