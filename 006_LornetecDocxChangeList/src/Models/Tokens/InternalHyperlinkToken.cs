/*
 * Groups child tokens under a container of type InternalHyperlink and adds an anchor name. The
 * ContainerToken traversal reaches the children, and the Region is left null.
 */
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Utilities.NetStandard.Collections;

namespace Lornetec.Docx.ChangeList.Models.Tokens
{
    internal sealed record InternalHyperlinkToken : ContainerToken
    {
        public InternalHyperlinkToken(TokenId Id, TokenId ParentId, string? Anchor, ImmutableList<Token> ChildTokens, Revision? Revision) : 
            base(Id, TokenType.InternalHyperlink, ParentId, ChildTokens, Revision)
        {
            this.Anchor = Anchor;
        }

        /// <summary>
        /// May be null; the constructor stores the value as given, with no check.
        /// </summary>
        public string? Anchor { get; init; }
    }
}
