/*
 * Converts change tokens into operation objects. A single token becomes either a move half or a
 * plain operation, chosen by its revision kind. Replacements and whole moves are built from tokens
 * or sub-operations that the caller has already paired.
 */
using Lornetec.Docx.ChangeList.Models.Operations;
using Lornetec.Docx.ChangeList.Models.Tokens;
using static Lornetec.Docx.Model.Content.Revision;
using Lornetec.Utilities.NetStandard.Collections;

namespace Lornetec.Docx.ChangeList;

internal static class OperationFactory
{
    public static IUnaryOperation BuildUnaryOperation(Token token)
    {
        var author = token.Revision?.Author ?? string.Empty;

        switch (token.Revision)
        {
            // Only run content tokens become move halves. Other token kinds carrying a move
            // revision fall through to the default case. A missing range name becomes an empty
            // string.
            case MoveFrom moveFrom when token is RunContentToken fromToken:
                return new MoveSubOperation(OperationType.MoveFrom, author, moveFrom.RangeData?.Name ?? string.Empty,
                    fromToken);
            case MoveTo moveTo when token is RunContentToken toToken:
                return new MoveSubOperation(OperationType.MoveTo, author, moveTo.RangeData?.Name ?? string.Empty,
                    toToken);
            // A math token with no revision but flagged as modified is reported as a modification,
            // not by revision type.
            case null when token is MathToken { IsModified: true }:
                return new UnaryOperation(OperationType.Modification, author, token);
            default:
                return new UnaryOperation(token.Revision.ToOperationType(), author, token);
        }
    }

    public static IOperation BuildReplacement(Token deletion, Token insertion,
        string author) =>
        Replacement.From(author, deletion, insertion);

    public static IOperation BuildMoveOperation(string moveName, OperationType type, string author,
        ImmutableList<MoveSubOperation> subOperations)
        => MoveOperation.From(type, author, moveName, subOperations);
}
