/*
 * Holds an optional page number as a token of type PageNumber. It derives directly from Token, so
 * the container traversal treats it as a leaf.
 */
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Utilities.NetStandard.Collections;

namespace Lornetec.Docx.ChangeList.Models.Tokens
{
    internal sealed record PageNumberToken : Token
    {
        public PageNumberToken(TokenId Id, TokenId ParentId, int? PageNumber, Revision? Revision) : 
            base(Id, TokenType.PageNumber, ParentId, Revision)
        {
            this.PageNumber = PageNumber;
        }

        /// <summary>
        /// Null means no number is known; the constructor stores it as given.
        /// </summary>
        public int? PageNumber { get; init; }
    }
}
