/*
 * Holds a page count with its PageCountType as a token of type PageCount. It derives directly from
 * Token, not ContainerToken, so the container traversal yields it as a leaf.
 */
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Utilities.NetStandard.Collections;

namespace Lornetec.Docx.ChangeList.Models.Tokens
{
    internal sealed record PageCountToken : Token
    {
        public PageCountToken(TokenId Id, TokenId ParentId, int? PageCount, PageCountType PageCountType, Revision? Revision) : 
            base(Id, TokenType.PageCount, ParentId, Revision)
        {
            this.PageCount = PageCount;
            this.PageCountType = PageCountType;
        }

        /// <summary>
        /// Nullable, so a token can exist without a known count; it is stored as given.
        /// </summary>
        public int? PageCount { get; init; }
        public PageCountType PageCountType { get; init; }
    }
}
