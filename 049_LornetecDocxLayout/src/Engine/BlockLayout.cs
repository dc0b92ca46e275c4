/*
 * Chooses a layout for a document block by its model type. Paragraphs and tables get their own
 * layouts, and only tables receive the flow. Any other block becomes a placeholder.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

internal static class BlockLayout
{
    public static IBlockLayout Create(DocumentBlock block, double defaultTabStop, LayoutOptions options, IBlockFlow flow) =>
        block switch
        {
            ParagraphModel p => new ParagraphBlockLayout(p, defaultTabStop, options),

            TableModel t => new TableBlockLayout(t, defaultTabStop, options, flow),

            _ => new RawBlock(block),
        };

    private sealed class RawBlock(DocumentBlock block) : IBlockLayout
    {
        /// <summary>
        /// Places a zero-size frame with no children at the band's top-left corner, whatever startY
        /// is, and completes at once.
        /// </summary>
        public FragmentResult LayOut(LayoutBand band, double startY, BlockPlacement placement, LayoutContext ctx) =>
            FragmentResult.Complete(new BlockFrame(block, new LayoutRect(band.X, band.Y, 0, 0), []), 0, band.Y);
    }
}
