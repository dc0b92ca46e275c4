/*
 * Represents a footnote reference within run content as a token whose type is always
 * FootnoteReference, holding the referenced footnote id and a short text form.
 */
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Docx.Model.Ids;

namespace Lornetec.Docx.ChangeList.Models.Tokens
{
    internal sealed record FootnoteReferenceToken : RunContentToken
    {
        public FootnoteReferenceToken(TokenId Id, TokenId ParentId, FootnoteId FootnoteId, Revision? Revision) : 
            base(Id, TokenType.FootnoteReference, ParentId, Revision)
        {
            this.FootnoteId = FootnoteId;
        }

        public FootnoteId FootnoteId { get; init; }

        /// <summary>
        /// Produces text such as FootnoteRef(3) by interpolating the id, so footnote and endnote
        /// references stay distinct in text output.
        /// </summary>
        public override string AsText() => 
            $"FootnoteRef({FootnoteId})";
    }
}
