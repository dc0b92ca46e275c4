/*
 * Paint takes a sibling list, the index of one block in it and a StrokeFloor, and the private
 * helpers take a single block, a child list or a neighbour lookup. As written, each of these
 * methods returns without drawing on the canvas, and Neighbours returns the default
 * BlockNeighbours.
 */
using System.Runtime.CompilerServices;
using Lornetec.Docx.Layout.Engine;
using Lornetec.Docx.Rendering.Fonts;
using SkiaSharp;

namespace Lornetec.Docx.Rendering.Painting;

internal static class BlockDecorationPainter
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Paint(SKCanvas canvas, IReadOnlyList<BlockFrame> siblings, int index, StrokeFloor floor) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void PaintBlockDecorations(SKCanvas canvas, BlockFrame block, StrokeFloor floor, BlockNeighbours siblings = default) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void PaintChildDecorations(SKCanvas canvas, IReadOnlyList<BlockFrame> children, StrokeFloor floor) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static BlockNeighbours Neighbours(IReadOnlyList<BlockFrame> blocks, int index) => default!;
}
