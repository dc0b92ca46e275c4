/*
 * A single method lays out one band within an available height and returns a fragment.
 */
namespace Lornetec.Docx.Layout.Engine;

internal interface IBlockLayout
{
    FragmentResult LayOut(LayoutBand band, double availableHeight, BlockPlacement placement, LayoutContext ctx);
}
