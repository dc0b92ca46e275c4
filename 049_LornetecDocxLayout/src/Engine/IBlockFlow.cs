/*
 * Flow places blocks at a given x and y and returns their frames plus a height; Measure takes no
 * position and returns only a height.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

internal interface IBlockFlow
{
    (IReadOnlyList<BlockFrame> Frames, double Height) Flow(IReadOnlyList<DocumentBlock> blocks, double x, double width, double y, double defaultTabStop, LayoutOptions options, LayoutContext ctx);

    double Measure(IReadOnlyList<DocumentBlock> blocks, double width, double defaultTabStop, LayoutOptions options, LayoutContext ctx);
}
