/*
 * Decorates one block frame on a Skia canvas, picked by its index within a sibling list, and hands
 * the same stroke floor to each helper. Neighbours reads that list and index into a
 * BlockNeighbours value. The per-block helper takes that value as an optional argument that is
 * default when omitted, and a separate helper takes a whole child list under the same canvas and
 * floor.
 */
namespace Lornetec.Docx.Rendering.Painting;

using Lornetec.Docx.Layout.Engine;
using Lornetec.Docx.Layout.Model;
using SkiaSharp;

/// <summary>
/// Paints a block rectangle's solid background and edge borders.
/// </summary>
internal static class BlockDecorationPainter
{
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static void Paint(
        SKCanvas canvas, IReadOnlyList<BlockFrame> siblings, int index, StrokeFloor floor)
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void PaintBlockDecorations(
        SKCanvas canvas, BlockFrame block, StrokeFloor floor,
        BlockNeighbours siblings = default)
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void PaintChildDecorations(
        SKCanvas canvas, IReadOnlyList<BlockFrame> children, StrokeFloor floor)
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static BlockNeighbours Neighbours(IReadOnlyList<BlockFrame> blocks, int index)
        => default!;
}
