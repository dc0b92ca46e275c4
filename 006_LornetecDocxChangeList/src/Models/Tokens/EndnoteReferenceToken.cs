/*
 * Represents an endnote reference within run content as a token whose type is always
 * EndnoteReference, holding the referenced endnote id and a short text form.
 */
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Docx.Model.Ids;

namespace Lornetec.Docx.ChangeList.Models.Tokens
{
    internal sealed record EndnoteReferenceToken : RunContentToken
    {
        public EndnoteReferenceToken(TokenId Id, TokenId ParentId, EndnoteId EndnoteId, Revision? Revision) : 
            base(Id, TokenType.EndnoteReference, ParentId, Revision)
        {
            this.EndnoteId = EndnoteId;
        }

        public EndnoteId EndnoteId { get; init; }

        /// <summary>
        /// Produces text such as EndnoteRef(5) by interpolating the id, so two references to the
        /// same endnote print the same way.
        /// </summary>
        public override string AsText() => 
            $"EndnoteRef({EndnoteId})";
    }
}
