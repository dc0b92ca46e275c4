/*
 * Classifies tokens: the root, inline content, fields and page-number tokens, hyperlinks, note and
 * comment references, tables with rows and cells, move markers, bookmarks, breaks and section
 * properties.
 */
using System;
using Lornetec.Json;
using Newtonsoft.Json;

namespace Lornetec.Docx.ChangeList.Models.Tokens;

[Serializable]
[JsonConverter(typeof(CamelCaseStringEnumConverter))]
public enum TokenType
{
    /// <summary>
    /// Values are positional with Root as 0, so inserting a member renumbers every later one.
    /// </summary>
    Root,
    Text,
    Image,
    Paragraph,
    Numbering,
    Sdt,
    Field,
    PageNumber,
    PageCount,
    SectionPagesCount,
    InternalHyperlink,
    ExternalHyperlink,
    FootnoteReference,
    EndnoteReference,
    TextBox,
    TableOfContents,
    Math,
    Table,
    TableRow,
    TableCell,
    CommentRangeStart,
    CommentRangeEnd,
    CommentReference,
    CommentAnchor,
    Comment,
    MoveToken,
    MoveRangeToken,
    Bookmark,
    OtherContent,
    Break,
    Symbol,
    AbsolutePositionedTab,
    SoftHyphen,
    SectionProperties
}
