/*
 * Converts Token model objects into flat TokenDto objects and walks those DTOs back as a tree.
 * ToDto chooses a case by the token's runtime type, copies the shared data through the TokenDto
 * constructor, and adds the fields of that kind. Children are stored as arrays of id strings
 * rather than as nested objects. DescendantsAndSelf and DescendantsTokenIdsAndSelf take a
 * dictionary from id to DTO and follow those ids recursively to collect a token and everything
 * beneath it. TokenWithRegionDto pairs a DTO with a list of regions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using Region = Lornetec.Docx.ChangeList.Models.Primitives.Region;
using System.Linq;
using Lornetec.Docx.ChangeList.Json.DTO.MarkupScheme;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.Model.Content;
using Lornetec.Json;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;
using Newtonsoft.Json;

namespace Lornetec.Docx.ChangeList.Json.DTO
{
    /// <summary>
    /// ToDto is internal, while the two traversal helpers are public. The helpers work only on DTOs
    /// and id strings, so callers need no Token model to use them.
    /// </summary>
    public static class TokenDtoExtensions
    {
        /// <summary>
        /// The switch arms are tested from top to bottom, and the first arm whose type matches
        /// wins. A more derived token type must therefore come before any base type it shares an
        /// arm order with. A token with no matching arm, including a null token, falls to the
        /// discard and throws ArgumentOutOfRangeException. TableCellToken writes GridSpan only when
        /// it is above 1: a span of 3 gives 3, while a span of 1 or null gives null, so the
        /// single-column case is left out of the DTO.
        /// </summary>
        internal static TokenDto ToDto(this Token token) =>
            token switch
            {
                BreakToken breakToken => new TokenDto(token)
                {
                    BreakType = breakToken.BreakType
                },
                CommentAnchorToken commentAnchorToken => new TokenDto(token)
                {
                    CommentId = commentAnchorToken.CommentId.ToString(), ChildTokenIds = commentAnchorToken.ChildTokens.IdsToArray()
                },
                CommentReferenceToken commentReferenceToken => new TokenDto(commentReferenceToken)
                {
                    CommentId = commentReferenceToken.CommentId.ToString()
                },
                BookmarkToken bookmarkToken => new TokenDto(bookmarkToken)
                {
                    Name = bookmarkToken.Name
                },
                FieldToken fieldToken => new TokenDto(fieldToken)
                {
                    FieldType = fieldToken.FieldType, Anchor = fieldToken.Anchor, ChildTokenIds = fieldToken.ChildTokens.IdsToArray()
                },
                PageNumberToken pageNumberToken => new TokenDto(pageNumberToken)
                {
                    PageNumber = pageNumberToken.PageNumber
                },
                PageCountToken pageCountToken => new TokenDto(pageCountToken)
                {
                    PageCount = pageCountToken.PageCount,
                    PageCountType = pageCountToken.PageCountType
                },
                EndnoteReferenceToken endnoteReferenceToken => new TokenDto(endnoteReferenceToken)
                {
                    EndnoteId = endnoteReferenceToken.EndnoteId.ToString()
                },
                FootnoteReferenceToken footnoteReferenceToken => new TokenDto(footnoteReferenceToken)
                {
                    FootnoteId = footnoteReferenceToken.FootnoteId.ToString()
                },
                ExternalHyperlinkToken externalHyperlinkToken => new TokenDto(externalHyperlinkToken)
                {
                    Uri = externalHyperlinkToken.Uri, ChildTokenIds = externalHyperlinkToken.ChildTokens.IdsToArray()
                },
                InternalHyperlinkToken internalHyperlinkToken => new TokenDto(internalHyperlinkToken)
                {
                    Anchor = internalHyperlinkToken.Anchor, ChildTokenIds = internalHyperlinkToken.ChildTokens.IdsToArray()
                },
                ImageToken imageToken => new TokenDto(imageToken)
                {
                    AltText = imageToken.AltText
                },
                MathToken mathToken => new TokenDto(mathToken),
                MoveFromRangeStartToken moveFromRangeStartToken => new TokenDto(moveFromRangeStartToken)
                {
                    MoveName = moveFromRangeStartToken.MoveName
                },
                MoveFromRangeEndToken moveFromRangeEndToken => new TokenDto(moveFromRangeEndToken),
                MoveToRangeStartToken moveToRangeStartToken => new TokenDto(moveToRangeStartToken)
                {
                    MoveName = moveToRangeStartToken.MoveName
                },
                MoveToRangeEndToken moveToRangeEndToken => new TokenDto(moveToRangeEndToken),
                NumberingToken numberingToken => new TokenDto(numberingToken)
                {
                    Value = numberingToken.Value
                },
                ParagraphToken paragraphToken => new TokenDto(paragraphToken)
                {
                    ChildTokenIds = paragraphToken.ChildTokens.IdsToArray()
                },
                PTabToken tabToken => new TokenDto(tabToken)
                {
                    Alignment = tabToken.Alignment
                },
                RootToken rootToken => new TokenDto(rootToken)
                {
                    ChildTokenIds = rootToken.ChildTokens.IdsToArray()
                },
                SdtToken sdtToken => new TokenDto(sdtToken)
                {
                    SubType = sdtToken.SubType, IsPlaceholder = sdtToken.IsPlaceholder, ChildTokenIds = sdtToken.ChildTokens.IdsToArray()
                },
                SoftHyphenToken softHyphenToken => new TokenDto(softHyphenToken),
                EndOfSectionToken endOfSectionToken => new TokenDto(endOfSectionToken),
                SymbolToken symbolToken => new TokenDto(symbolToken)
                {
                    Character = symbolToken.Character, Font = symbolToken.Font
                },
                TableOfContentsToken tableOfContentsToken => new TokenDto(tableOfContentsToken)
                {
                    ChildTokenIds = tableOfContentsToken.ChildTokens.IdsToArray()
                },
                TableToken tableToken => new TokenDto(tableToken)
                {
                    ChildTokenIds = tableToken.ChildTokens.IdsToArray()
                },
                TableRowToken tableRowToken => new TokenDto(tableRowToken)
                {
                    ChildTokenIds = tableRowToken.ChildTokens.IdsToArray()
                },
                TableCellToken tableCellToken => new TokenDto(tableCellToken)
                {
                    GridSpan = tableCellToken.GridSpan is > 1 ? tableCellToken.GridSpan : null, VMerge = tableCellToken.VMerge,
                    ColumnIndex = tableCellToken.ColumnIndex, ChildTokenIds = tableCellToken.ChildTokens.IdsToArray()
                },
                TextBoxToken textBoxToken => new TokenDto(textBoxToken)
                {
                    ChildTokenIds = textBoxToken.ChildTokens.IdsToArray()
                },
                TextToken textToken => new TokenDto(textToken)
                {
                    Text = textToken.Text
                },
                _ => throw new ArgumentOutOfRangeException(nameof(token))
            };

        /// <summary>
        /// Keeps the children in list order and turns each id into a string with ToString. An empty
        /// list gives an empty array.
        /// </summary>
        private static string[] IdsToArray(this ImmutableList<Token> tokens) => tokens.Select(t => t.Id.ToString()).ToArray();

        /// <summary>
        /// Returns <paramref name="tokenDto"/> and all of its dependencies (i.e. all of its descendants recursively).
        /// </summary>
        public static TokenDto[] DescendantsAndSelf(this TokenDto tokenDto, IDictionary<string, TokenDto> tokensById)
        {
            // A null ChildTokenIds counts as having no children and gives an empty array.
            // Otherwise each child id is looked up with the dictionary indexer, so an id missing
            // from tokensById throws KeyNotFoundException. DescendantsTokenIdsAndSelf differs
            // here: it skips the lookup for an unknown id and returns just that id. Each child's
            // subtree is collected in turn, in the order the ids appear.
            var children = tokenDto
                .ChildTokenIds
                ?.SelectMany(ct => tokensById[ct].DescendantsAndSelf(tokensById))
                .ToArray() ?? Array.Empty<TokenDto>();
            // The token passed in goes in the first argument, ahead of its collected descendants.
            // A fresh array is built on every call, so each level of recursion copies the subtree
            // beneath it once more.
            return EnumerableExtensions.Concat(new[] { tokenDto }, children).ToArray();
        }

        /// <summary>
        /// Returns <paramref name="tokenId"/> and the ids of all of its dependencies (i.e. all of its descendants recursively).
        /// </summary>
        public static string[] DescendantsTokenIdsAndSelf(this string tokenId, IDictionary<string, TokenDto> tokensById) =>
            Enumerable.Concat(
                new[] { tokenId },
                tokensById.TryGetValue(tokenId, out var token)
                    ? token.ChildTokenIds?.SelectMany(ct => ct.DescendantsTokenIdsAndSelf(tokensById)) ?? Array.Empty<string>()
                    : Array.Empty<string>()
            ).ToArray();
    }

    // extension record of Token with Region information
    public record TokenWithRegionDto(TokenDto Token, ImmutableList<Region> Regions)
    {
        /// <summary>
        /// Shows only the token id and type and leaves the Regions list out, so two instances that
        /// differ only in regions print the same text.
        /// </summary>
        public override string ToString()
        {
            // A null Token would throw NullReferenceException here, since Token.Id and Token.Type
            // are read without a check.
            return $"TokenWithRegion({this.Token.Id}, {this.Token.Type.ToString()})";
        }
    }
}
