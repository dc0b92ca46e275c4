/*
 * Absolute-positioned tab run content with an alignment and optional revision.
 */
using Lornetec.Docx.Model.Content;

namespace Lornetec.Docx.ChangeList.Models.Tokens;

internal sealed record PTabToken(TokenId Id, TokenId ParentId, PTabAlignment Alignment, Revision? Revision)
    : RunContentToken(Id, TokenType.AbsolutePositionedTab, ParentId, Revision)
{
    /// <summary>
    /// Read as a plain tab whatever the alignment.
    /// </summary>
    public override string AsText() => "\t";
}
