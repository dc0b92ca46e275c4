using System.Collections.Generic;
using System.Text.RegularExpressions;
using JsonExtensions;
using RegionConversion;
using D = Lornetec.ComparisonData.Converters.Docx;
using I = Lornetec.ComparisonData.Converters.Ideal;

namespace TokenConversion;

/**
 * DocxParserのツリー構造をWUD IDEALトークン列に変換するモジュール。
 */
internal static class RawTokenConverter
{
    private static readonly HashSet<string> RangeTokens = [
        "moveRangeToken",
        "commentRangeStart",
        "commentRangeEnd",
        "commentReference",
    ];

    private static readonly Dictionary<string, string> BreakKindMap = new()
    {
        { "line", "break-line" },
        { "page", "break-page" },
        { "column", "break-column" },
        { "paragraph", "break-paragraph" },
    };

    /// <summary>
    /// Matches text made only of CR and LF characters; the empty string does not match, because +
    /// needs at least one.
    /// </summary>
    private static readonly Regex LineBreakOnlyPattern = new("^[\r\n]+$", RegexOptions.Compiled);

    /// <summary>
    /// A token with a null type is never ignored.
    /// </summary>
    public static bool IsIgnoredToken(D.RawToken t) =>
        t.Token.Type != null && RangeTokens.Contains(t.Token.Type);

    /// <summary>
    /// Removes one pair of enclosing quotes, first double and then single, so "\"'a'\"" becomes a.
    /// The .+ needs at least one inner character, so a bare pair of quotes stays as it is. Null
    /// input becomes the empty string.
    /// </summary>
    private static string StripQuotes(string input)
    {
        var stripped = Regex.Replace(input ?? string.Empty, @"^""(.+(?=""$))""$", "$1");
        return Regex.Replace(stripped, @"^'(.+(?='$))'$", "$1");
    }

    public static I.DocumentToken? ToDocumentToken(D.RawToken t)
    {
        var rawToken = t.Token;
        // Id and regions are computed before the switch, so this work also runs for tokens that
        // end up returning null.
        var id = JsonElementExtensions.ToPlainText(rawToken.Id);
        var regions = RegionMapper.ConvertRegions(t.Regions);

        switch (rawToken.Type)
        {
            case "text":
                {
                    var text = rawToken.Text ?? string.Empty;
                    // Text such as "\r\n" becomes a line break with no Value. Empty text does not
                    // match and becomes a text token with an empty value.
                    if (LineBreakOnlyPattern.IsMatch(text))
                    {
                        return NewToken("break-line");
                    }
                    var token = NewToken("text");
                    token.Value = text;
                    return token;
                }
            case "break":
                {
                    var breakType = rawToken.BreakType;
                    // A null break type and any unlisted break type both drop the token.
                    if (breakType == null || !BreakKindMap.TryGetValue(breakType, out var kind))
                        return null;
                    return NewToken(kind);
                }
            case "field":
                // Only the exact string PageRef takes this branch; every other field type,
                // including null, becomes dynamic-content labelled with that type.
                if (rawToken.FieldType == "PageRef")
                {
                    var token = NewToken("page-reference");
                    // A null anchor stays null here, while internalHyperlink turns a null anchor
                    // into the empty string and leaves its quotes in place.
                    token.Link = rawToken.Anchor == null ? null : StripQuotes(rawToken.Anchor);
                    token.ChildTokenIds = rawToken.ChildTokenIds;
                    return token;
                }
                else
                {
                    var token = NewToken("dynamic-content");
                    token.Label = rawToken.FieldType ?? string.Empty;
                    token.ChildTokenIds = rawToken.ChildTokenIds;
                    return token;
                }
            case "image":
                {
                    var token = NewToken("image");
                    token.Label = rawToken.AltText;
                    return token;
                }
            case "moveToken":
                {
                    var token = NewToken("container");
                    // The raw token's children are not copied; the container starts with an empty
                    // list of its own.
                    token.ChildTokenIds = new List<string>();
                    return token;
                }
            case "numbering":
                {
                    var token = NewToken("numbering");
                    token.Value = rawToken.Value ?? string.Empty;
                    return token;
                }
            case "tableCell":
                {
                    var token = NewToken("table-cell");
                    token.GridSpan = rawToken.GridSpan;
                    token.VMerge = rawToken.VMerge;
                    token.ColumnIndex = rawToken.ColumnIndex;
                    token.ChildTokenIds = rawToken.ChildTokenIds;
                    return token;
                }
            case "table":
                {
                    var token = NewToken("table");
                    token.ChildTokenIds = rawToken.ChildTokenIds;
                    return token;
                }
            case "externalHyperlink":
                {
                    var token = NewToken("hyperlink-external");
                    // StripQuotes turns a null Uri into the empty string.
                    token.Link = StripQuotes(rawToken.Uri);
                    token.ChildTokenIds = rawToken.ChildTokenIds;
                    return token;
                }
            case "internalHyperlink":
                {
                    var token = NewToken("hyperlink-internal");
                    token.Link = rawToken.Anchor ?? string.Empty;
                    token.ChildTokenIds = rawToken.ChildTokenIds;
                    return token;
                }
            case "footnoteReference":
                {
                    var token = NewToken("footnote-reference");
                    token.NoteId = rawToken.FootnoteId;
                    return token;
                }
            case "endnoteReference":
                {
                    var token = NewToken("endnote-reference");
                    token.NoteId = rawToken.EndnoteId;
                    return token;
                }
            case "tableOfContents":
                {
                    var token = NewToken("table-of-contents");
                    token.ChildTokenIds = rawToken.ChildTokenIds;
                    return token;
                }
            case "sdt":
                {
                    var token = NewToken("dynamic-content");
                    token.Label = rawToken.SubType ?? string.Empty;
                    token.IsContentControl = true;
                    // Both false and a missing value become null, so only true is ever written.
                    token.IsPlaceholder = rawToken.IsPlaceholder is true ? true : null;
                    token.ChildTokenIds = rawToken.ChildTokenIds;
                    return token;
                }
            case "symbol":
                {
                    var token = NewToken("symbol");
                    token.Value = rawToken.Character ?? string.Empty;
                    token.Font = rawToken.Font ?? string.Empty;
                    return token;
                }
            case "commentAnchor":
                {
                    var token = NewToken("comment-anchor");
                    token.CommentId = rawToken.CommentId ?? string.Empty;
                    token.ChildTokenIds = rawToken.ChildTokenIds;
                    return token;
                }
            case "paragraph":
                {
                    var token = NewToken("paragraph");
                    token.ChildTokenIds = rawToken.ChildTokenIds;
                    return token;
                }
            case "tableRow":
                {
                    var token = NewToken("table-row");
                    token.ChildTokenIds = rawToken.ChildTokenIds;
                    return token;
                }
            case "bookmark":
                {
                    var token = NewToken("bookmark");
                    token.Label = rawToken.Name;
                    return token;
                }
            case "math":
                return NewToken("math");
            case "softHyphen":
                // The output kind keeps the raw camelCase spelling rather than a hyphenated form.
                return NewToken("softHyphen");
            case "pageNumber":
                {
                    var token = NewToken("page-number");
                    token.PageNumber = rawToken.PageNumber;
                    return token;
                }
            case "pageCount":
                {
                    var token = NewToken("page-count");
                    token.PageCount = rawToken.PageCount;
                    return token;
                }
            case "textBox":
                {
                    var token = NewToken("text-box");
                    token.ChildTokenIds = rawToken.ChildTokenIds;
                    return token;
                }
            default:
                return null;
        }

        // Local function that closes over the id and regions computed above, so every branch
        // stamps the same values onto its token.
        I.DocumentToken NewToken(string kind)
        {
            return new I.DocumentToken
            {
                Id = id,
                Kind = kind,
                Regions = regions,
            };
        }
    }
}
