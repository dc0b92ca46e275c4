/*
 * Public enum naming parsing, layout and rendering as 0, 1 and 2.
 */
namespace Lornetec.Docx.Layout.Engine;

public enum LayoutStage
{
    Parsing = 0,
    Layout = 1,
    Rendering = 2,
}
