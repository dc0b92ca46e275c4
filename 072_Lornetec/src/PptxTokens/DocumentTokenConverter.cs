/*
 * Turns each raw presentation token into a DocumentToken whose Kind is a lower-case, hyphenated
 * name. ConvertRawToken first maps the raw regions. A token with no resulting regions is treated
 * as slide-note content, and any other token is treated as a positioned token chosen by its raw
 * type. Positioned tokens are built through CreateToken, which copies the id and the mapped region
 * list from a small context struct, and container kinds start with an empty child id list. Raw
 * types not listed produce null, so callers receive null for unsupported tokens.
 */
using System;
using System.Collections.Generic;
using Lornetec.ComparisonData.Converters.Ideal;
using Lornetec.ComparisonData.Converters.Pptx;
using RegionConversion;

namespace PptxTokens
{
    internal static class DocumentTokenConverter
    {
        /// <summary>
        /// Carries the id and regions used for the token built from one raw token, and is passed by
        /// reference to CreateToken.
        /// </summary>
        private struct TokenContext
        {
            public string Id;
            public List<Region> Regions;
        }

        private static bool IsPrivateUseSymbol(string text)
        {
            // Only one-character text can qualify, so longer runs stay ordinary text.
            if (text.Length != 1)
            {
                return false;
            }
            int code = text[0];
            // Any code unit from 57344 to 63743, the Unicode Private Use Area, skips these checks
            // and returns true.
            if (code < 57344 || code > 63743)
            {
                if (code < 983040 || code > 1048573)
                {
                    return code >= 1048576 && code <= 1114109;
                }
            }
            return true;
        }

        private static DocumentToken ConvertPositionedToken(RawPptxToken token, string id, List<Region> regions)
        {
            TokenContext context = default(TokenContext);
            context.Id = id;
            context.Regions = regions;
            RawPptxInnerToken inner = token.Token;
            string type = inner.Type;
            switch (type)
            {
                case "text":
                    {
                        string text = inner.Text ?? string.Empty;
                        // Private-use characters in text tokens are re-labelled as symbols and
                        // given a fixed font name, rather than the raw token's font.
                        if (IsPrivateUseSymbol(text))
                        {
                            DocumentToken symbolToken = CreateToken("symbol", ref context);
                            symbolToken.Value = text;
                            symbolToken.Font = "Wingdings";
                            return symbolToken;
                        }
                        DocumentToken textToken = CreateToken("text", ref context);
                        textToken.Value = text;
                        return textToken;
                    }
                case "symbol":
                    {
                        DocumentToken symbolToken = CreateToken("symbol", ref context);
                        symbolToken.Value = inner.Text ?? string.Empty;
                        symbolToken.Font = inner.Font ?? string.Empty;
                        return symbolToken;
                    }
                case "numbering":
                    {
                        DocumentToken numberingToken = CreateToken("numbering", ref context);
                        numberingToken.Value = inner.Value ?? string.Empty;
                        return numberingToken;
                    }
                case "shape":
                    return CreateToken("shape", ref context);
                case "table":
                    {
                        DocumentToken tableToken = CreateToken("table", ref context);
                        tableToken.ChildTokenIds = new List<string>();
                        return tableToken;
                    }
                case "tableCell":
                    {
                        // Raw camel-case table names map to hyphenated kinds, for example
                        // tableCell becomes table-cell, and the child list starts empty.
                        DocumentToken cellToken = CreateToken("table-cell", ref context);
                        cellToken.ChildTokenIds = new List<string>();
                        return cellToken;
                    }
                case "tableRow":
                    {
                        DocumentToken rowToken = CreateToken("table-row", ref context);
                        rowToken.ChildTokenIds = new List<string>();
                        return rowToken;
                    }
                case "tableColumn":
                    {
                        DocumentToken columnToken = CreateToken("table-column", ref context);
                        columnToken.ChildTokenIds = new List<string>();
                        return columnToken;
                    }
                case "break":
                    // Every raw break among positioned tokens becomes a page break.
                    return CreateToken("break-page", ref context);
                case "slide":
                    {
                        DocumentToken slideToken = CreateToken("slide", ref context);
                        // The slide's page index comes from the first raw region, taken before
                        // mapping, and is 0 when there are none.
                        slideToken.PageIndex = ((token.Regions != null && token.Regions.Count > 0)
                            ? new int?(token.Regions[0].PageIndex)
                            : new int?(0));
                        slideToken.ChildTokenIds = new List<string>();
                        return slideToken;
                    }
                case "image":
                    return CreateToken("image", ref context);
                default:
                    return null;
            }
        }

        private static DocumentToken ConvertNoteToken(RawPptxToken token, string id)
        {
            string type = token.Token.Type;
            // Only text and break survive in notes; a break gives Value "" while text "Hi" gives
            // "Hi".
            if (type != "text" && type != "break")
            {
                return null;
            }
            // Note tokens get no Regions, unlike positioned ones.
            DocumentToken noteToken = new DocumentToken
            {
                Id = id,
                Kind = "text-meta-slide-note"
            };
            DocumentToken target = noteToken;
            string value;
            if (!(type == "text"))
            {
                value = string.Empty;
            }
            else
            {
                value = token.Token.Text ?? string.Empty;
            }
            target.Value = value;
            return noteToken;
        }

        public static DocumentToken ConvertRawToken(RawPptxToken token)
        {
            string id = token.Token.TokenId;
            List<Region> regions = RegionMapper.ConvertRegions(token.Regions);
            // An empty mapped region list is what routes a token to note handling.
            if (regions.Count == 0)
            {
                return ConvertNoteToken(token, id);
            }
            return ConvertPositionedToken(token, id, regions);
        }

        private static DocumentToken CreateToken(string kind, ref TokenContext context)
        {
            // The token holds the context's list itself rather than a copy.
            return new DocumentToken
            {
                Id = context.Id,
                Kind = kind,
                Regions = context.Regions
            };
        }
    }
}
