/*
 * Groups child tokens under a container of type ExternalHyperlink and adds the link target. The
 * ContainerToken traversal reaches the children, and the Region is left null.
 */
using System;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Utilities.NetStandard.Collections;

namespace Lornetec.Docx.ChangeList.Models.Tokens
{
    internal sealed record ExternalHyperlinkToken : ContainerToken
    {
        public ExternalHyperlinkToken(TokenId Id, TokenId ParentId, string? Uri, ImmutableList<Token> ChildTokens, Revision? Revision) : 
            base(Id, TokenType.ExternalHyperlink, ParentId, ChildTokens, Revision)
        {
            this.Uri = Uri;
        }

        /// <summary>
        /// May be null; the constructor stores the value as given, with no check.
        /// </summary>
        public string? Uri { get; init; }
    }
}
