/*
 * Start and end tags for inline and block content controls, numbered 0–3.
 */
namespace Lornetec.Docx.Layout.Parsing;

internal enum ContentControlTagKind
{
    InlineStart = 0,
    InlineEnd = 1,
    BlockStart = 2,
    BlockEnd = 3,
}
