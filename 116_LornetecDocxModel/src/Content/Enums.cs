/*
 * Gathers small option enums for document content: break kinds and clearing, custom insert or
 * delete revisions, drawing and picture kinds, field-character roles, and positional tab
 * alignment, leader and reference.
 */
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Model.Content;

public enum BreakClear
{
    None,
    Left,
    Right,
    All,
}

public enum BreakType
{
    TextWrapping,
    Page,
    Column,
}

public enum CustomRevision
{
    Delete,
    Insert,
}

public enum DrawingType
{
    TextBox,
    Image,
    Chart,
    Shape,
    Diagram,
    CustomContent,
    Unknown,
}

public enum FldCharType
{
    Begin,
    Separate,
    End,
}

public enum PTabAlignment
{
    Left,
    Center,
    Right,
}

public enum PTabLeader
{
    None,
    Dot,
    Hyphen,
    Underscore,
    MiddleDot,
}

public enum PTabRelativeTo
{
    Margin,
    Indent,
}

public enum PictType
{
    Image,
    TextBox,
    Other,
}
