/*
 * Turns inline run content and text box containers into change-list tokens. Each handler takes the
 * next token id from the shared state and has the state's shader produce a shaded element tagged
 * with that id. It swaps that element into the document in place of the original and builds the
 * token from the shaded element. Text boxes call RevisionTokenizer.SerializeChildren with their
 * own id as parent, so nested content is tokenized before the container token is yielded.
 */
using System.Collections.Generic;
using Lornetec.Docx.ChangeList.Models.Operations;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Utilities.NetStandard.Collections;

#pragma warning disable 1591

namespace Lornetec.Docx.ChangeList.Serializers
{
    internal static class RunContentSerializer
    {
        /// <summary>
        /// As an iterator, nothing here runs (no id is taken, no replacement made) until the caller
        /// enumerates the result.
        /// </summary>
        public static IEnumerable<Token> HandleRunContent(IStyledRunContent content, TokenId parentId, ChangeListState state)
        {
            var tokenId = state.TokenIdManager.GetNextTokenId();
            var shadedContent = state.Shader.Shade(content, tokenId);

            content.ReplaceWith(shadedContent);

            // A set custom revision wins. A custom-revisable element with no custom revision falls
            // back to its plain Revision through a cast to IRevisable. Anything neither
            // custom-revisable nor revisable gets no revision.
            var revision = shadedContent switch
            {
                ICustomRevisable {CustomRevision: { } customRevision} => customRevision.ToOperationType(),
                ICustomRevisable => ((IRevisable) shadedContent).Revision,
                IRevisable revisable => revisable.Revision,
                _ => null
            };

            // Unrecognized content yields an empty sequence, yet the id has been consumed and the
            // shaded element already replaced the original.
            if (CreateToken(shadedContent, tokenId, parentId, revision) is { } token)
                yield return token;
        }

        public static IEnumerable<Token> HandleTextBox(DrawingTextBoxContainer textBox, TokenId parentId, ChangeListState state)
        {
            var tokenId = state.TokenIdManager.GetNextTokenId();
            var shadedTextBox = state.Shader.Shade(textBox, tokenId);
            // Children are listed eagerly from the shaded box so their tokens exist before the
            // parent token is built.
            var children = RevisionTokenizer.SerializeChildren(shadedTextBox, tokenId, state).AsImmutableList();
            
            textBox.ReplaceWith(shadedTextBox);

            yield return new TextBoxToken(tokenId, parentId, children, shadedTextBox.Revision);
        }
        
        public static IEnumerable<Token> HandlePictTextBox(PictTextBoxContainer textBox, TokenId parentId, ChangeListState state)
        {
            var tokenId = state.TokenIdManager.GetNextTokenId();
            var shadedTextBox = state.Shader.Shade(textBox, tokenId);
            var children = RevisionTokenizer.SerializeChildren(shadedTextBox, tokenId, state).AsImmutableList();
            
            textBox.ReplaceWith(shadedTextBox);

            yield return new TextBoxToken(tokenId, parentId, children, shadedTextBox.Revision);
        }

        private static RunContentToken? CreateToken(IStyledRunContent runContentElement, TokenId tokenId, TokenId parentId, Revision? revision) =>
            runContentElement switch
            {
                Text {Value: var value} when IsSoftHyphen(value) => new SoftHyphenToken(tokenId, parentId, revision),
                Text {Value: var value} when IsSoftHyphen(value) == false => new TextToken(tokenId, parentId, value, revision),
                FootnoteReference {Id: var id} =>
                    new FootnoteReferenceToken(tokenId, parentId, id, revision),
                RedlineFootnoteMark {Id: var id} =>
                    new FootnoteReferenceToken(tokenId, parentId, id, revision),
                EndnoteReference {Id: var id} =>
                    new EndnoteReferenceToken(tokenId, parentId, id, revision),
                Break @break =>
                    new BreakToken(tokenId, parentId, @break.Type?.ToChangeListBreakType() ?? ChangeListBreakType.Line, revision),
                Symbol {Character: var character, Font: var font} =>
                    new SymbolToken(tokenId, parentId, character, font, revision),
                PTab {Alignment: var alignment} =>
                    new PTabToken(tokenId, parentId, alignment, revision),
                _ => null
            };

        /// <summary>
        /// Plain string equality, so only the one-character string U+00AD matches.
        /// </summary>
        private static bool IsSoftHyphen(string value) => value == "\x00AD";
    }
}
